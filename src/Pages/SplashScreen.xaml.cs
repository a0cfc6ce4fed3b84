/*
 * Splash page whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class SplashScreen : ContentPage
    {
        public SplashScreen ()
        {
            InitializeComponent ();
        }
    }
}
