/*
 * Holds a named category with its keyword array and a visibility flag that the constructor starts
 * as true.
 */
using Xamarin.Forms;

namespace POEMate
{
    public class AttributeCategory
    {

        public AttributeCategory(string Name,string[] KeyWords){
            this.Name = Name;
            this.KeyWords = KeyWords;
            IsVisible = true;
        }

        public string Name { get; set; }
        public bool IsVisible { get; set; }
        public string[] KeyWords { get; set; }
    }
}
