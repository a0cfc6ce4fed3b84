/*
 * Represents one selectable list entry whose SelectedColor tracks its Selected flag, light when
 * selected and grey otherwise; woven change notification lets bound views refresh on each set.
 */
using Xamarin.Forms;
using PropertyChanged;

namespace POEMate
{
    [AddINotifyPropertyChangedInterface]
    public class CharListItem
    {
        bool _selected;
        public CharListItem(int id, string text, string image)
        {
            ID = id;
            // Every "Raider" in the given text is shown as "Warden"; a null text throws here.
            Text = text.Replace("Raider", "Warden");
            Image = image;
            SelectedColor = Color.FromHex("#78797A");
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                // Returning on an unchanged value skips a redundant color set.
                if (_selected == value)
                    return;

                _selected = value;

                if (_selected)
                    SelectedColor = Color.FromHex("#EAEAEA");
                else
                    SelectedColor = Color.FromHex("#78797A");
            }
        }

        public string Text { get; set; }

        public string Image { get; set; }

        public int ID { get; set; }

        public Color SelectedColor { get; set; }
    }
}
