/*
 * A bindable model for one jewel entry. Its settable display properties raise PropertyChanged only
 * when the value really changes, so bound Xamarin.Forms views refresh just on real edits. The
 * computed properties (RadiusLabel and the three colors) have no setters, so the setters they
 * depend on raise their notifications. The plain public fields, such as Base, Limit and the key
 * and bonus arrays, raise nothing, so a view sees later changes to them only when some other
 * notification makes it read them again.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace POEMate
{
    public class Jewel : INotifyPropertyChanged
    {
        /// <summary>
        /// A single shared instance. It is a mutable static field, so any change made through it is
        /// seen by every reference to Empty.
        /// </summary>
        public static Jewel Empty = new Jewel();

        public Jewel()
        {
            Name = "Empty";
            Radius = JewelRadius.None;
        }

        /// <summary>
        /// Puts NonSerialized on the event's backing delegate field, so subscribers are not
        /// serialized along with the jewel.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public String Base;

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // Uses an ordinal, case-sensitive comparison. Equal strings, including two nulls,
                // return early without an event.
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

		private string subName = "Keystone Not Selected";
        public string SubName
        {
            get { return subName; }
            set
            {
                if (string.Equals(subName, value, StringComparison.Ordinal)) return;
                subName = value;
                OnPropertyChanged(nameof(SubName));
            }
        }

        private bool hasSubName;
        public bool HasSubName
        {
            get { return hasSubName; }
            set
            {
                if (hasSubName == value) return;
                hasSubName = value;
                OnPropertyChanged(nameof(HasSubName));
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private bool isLeap;
        public bool IsLeap
        {
            get { return isLeap; }
            set
            {
                if (isLeap == value) return;
                isLeap = value;
                OnPropertyChanged(nameof(IsLeap));
            }
        }

        private JewelRadius radius;
        public JewelRadius Radius
        {
            get { return radius; }
            set
            {
                if (radius == value) return;
                radius = value;
                // RadiusLabel is derived from Radius, so without this notification a bound radius
                // label would stay stale.
                OnPropertyChanged(nameof(RadiusLabel));
                OnPropertyChanged(nameof(Radius));
            }
        }

        private JewelRadius2 radius2;
        public JewelRadius2 Radius2
        {
            get { return radius2; }
            set
            {
                if (radius2 == value) return;
                radius2 = value;
                // RadiusLabel also depends on Radius2, which overrides Radius when it is set.
                OnPropertyChanged(nameof(RadiusLabel));
                OnPropertyChanged(nameof(Radius2));
            }
        }

        public string RadiusLabel
        {
            get
            {
                // If Radius2 is non-zero, its enum name is shown; otherwise Radius's name is. For
                // example, a default Radius2 of 0 falls through to Radius, and a new jewel shows
                // "None".
                if (Radius2 > 0)
                    return Radius2.ToString();
                else
                    return Radius.ToString();
            }
        }

        private String icon;
        public String Icon
        {
            get { return icon; }
            set
            {
                if (string.Equals(icon, value, StringComparison.Ordinal)) return;
                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }


        public string[] AffectedKeys;
        public byte[] AffectedKeysState;
        public string[] AffectedKeysExclude;
        public string[] RestrictionKeys;
        public string TransformedKey;
        public bool TransformJewel;

        public double ConditionValue;
        public int Limit;
        public bool AtLeast;
        public bool Per;
        public bool Special;

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected == value) return;
                selected = value;
                // All three colors depend on Selected, so each is re-announced when the selection
                // flips.
                OnPropertyChanged(nameof(BackgroundColor));
                OnPropertyChanged(nameof(DescriptionColor));
                OnPropertyChanged(nameof(TitleColor));
                OnPropertyChanged(nameof(Selected));
            }
        }

        public Color BackgroundColor
        {
            // Selected rows get a solid background and unselected rows are transparent.
            get { return Selected ? Color.FromHex("#20786A") : Color.Transparent; }
        }
        public Color DescriptionColor
        {
            get { return Selected ? Color.FromHex("#A5FFFFFF") : Color.FromHex("#939496"); }
        }
        public Color TitleColor
        {
            get
            {
                var clr = Color.FromHex("#BFBFC1");
                // Base tints the title only while the jewel is unselected; a selected jewel always
                // uses the neutral color. Changing Base raises no notification, so the tint is
                // re-read only after Selected changes.
                if (!Selected)
                {
                    // The match is exact and case-sensitive. A null Base or any other name falls
                    // to the default.
                    switch (Base)
                    {
                        case "Viridian":
						{
							clr = Color.FromHex("#52A85C");
							break;
						}
						case "Cobalt":
						{
							clr = Color.FromHex("#0066CC");
							break;
						}
						case "Crimson":
						{
							clr = Color.FromHex("#CC3F3F");
							break;
						}
						default:
						{
							clr = Color.FromHex("#BFBFC1");
							break;
						}
                    }
                }
                return clr;
            }
        }

        public string[] BonusText;
        public double[] BonusValue;

        public String LimitText
        {
            // Zero or a negative Limit gives an empty string. For example, Limit 3 gives "Limit
            // 3".
            get { return Limit > 0 ? "Limit " + Limit : ""; }
        }
    }
}
