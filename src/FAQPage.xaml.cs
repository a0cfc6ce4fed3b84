/*
 * Shows a bundled HTML asset in a modal page: the constructor reads the named asset into a held
 * HTML source, which OnAppearing assigns to the web view, and links starting with "http" open in
 * the system browser instead.
 */
using Xamarin.Forms;

namespace POEMate
{
    public partial class FAQPage
    {
        readonly HtmlWebViewSource FAQHtmlSource = new HtmlWebViewSource();

        public FAQPage(string PageToShow, string Title)
        {
            InitializeComponent();

            var accessAssets = DependencyService.Get<IAccessAssets>();

            FAQHtmlSource.Html = accessAssets.ReadAsText(PageToShow);

            TitleLabel.Text = Title;
        }

        void BackButton_OnClicked(object sender, System.EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            FAQWebView.Source = FAQHtmlSource;
        }

        void FAQWebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;

            if (!url.StartsWith("http"))
                return;
            
            try
            {
                Device.OpenUri(new System.Uri(url));
            }
            catch (System.Exception)
            {
            }

            // Cancelling keeps the external page out of the web view even when opening the browser
            // failed.
            e.Cancel = true;
        }
    }
}
