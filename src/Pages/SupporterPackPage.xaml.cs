/*
 * Modal page for the supporter pack that starts restoring a purchase and reacts to price, restore
 * and purchase results sent as MessagingCenter string messages from Application.Current. Each
 * handler switches to the Android UI thread before it touches controls or shared App state. A
 * successful purchase sets the shared purchased flag, enables the supporter UI, closes the page
 * and records the purchase. Every other outcome resets the restore button label and spinner that
 * RestoreButton_OnClicked turned on.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class SupporterPackPage : ContentPage
    {
        double MaxImageHeight = 1;

        public SupporterPackPage()
        {
            InitializeComponent();

            // On iOS the main text is replaced with a notice that only restoring an earlier
            // purchase remains available.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MainText.Text = "Supporter Pack was discontinued by GGG request. If you purchased the Supporter Pack before you can still use" +
                " 'Restore purchase' button to disable ads.";
            }

            MessagingCenter.Subscribe<Application, string>(Application.Current, "SupporterPackPriceUpdate", (Application sender, string price) =>
            {
                ((Android.App.Activity)Droid.MainActivity.Current).RunOnUiThread(() =>
                {
                    // The price string goes into the shared product entry keyed by the pack's
                    // product id.
                    App.InAppProducts["POEMateSupporterPack"].Price = price;
                });
            });

            MessagingCenter.Subscribe<Application, string>(Application.Current, "SupporterPackRestoreResults", (Application sender, string Result) =>
            {
                ((Android.App.Activity)Droid.MainActivity.Current).RunOnUiThread(() =>
                {
                    // Any restore result that arrives here is shown as a failure. The label and
                    // spinner that RestoreButton_OnClicked set are then undone.
                    DisplayAlert("Restore Faild", Result, "OK");
                    RestoreButton.Text = "Restore";

                    RestoringIndicator.IsRunning = false;
                    RestoringIndicator.IsVisible = false;
                });
            });

            MessagingCenter.Subscribe<Application, string>(Application.Current, "SupporterPackPurchaseResults", (Application sender, string Result) =>
            {
                ((Android.App.Activity)Droid.MainActivity.Current).RunOnUiThread(() =>
                {
                    // Results are compared as exact strings: "Success" completes the purchase,
                    // "Canceled" resets the UI silently, and any other text is shown as an error
                    // before the reset.
                    if (Result == "Success")
                    {
                        App.UISwitch.SupporterPackPurchased = true;
                        App.UI.EnableSupporterPackUI();

                        // The close is not awaited, and only exceptions thrown synchronously are
                        // swallowed, so the purchase is still recorded below.
                        try
                        {
                            Navigation.PopModalAsync();
                        }
                        catch(Exception)
                        { }

                        InAppPurchaseManager.SetPurchased("POEMateSupporterPack");
                        // Returning here skips the reset below because the page is being closed.
                        return;
                    }
                    else if (Result != "Canceled")
                    {
                        DisplayAlert("Purchase Faild", Result, "OK");
                    }

                    RestoreButton.Text = "Restore";

                    RestoringIndicator.IsRunning = false;
                    RestoringIndicator.IsVisible = false;
                });
            });
        }

        private void RestoreButton_OnClicked(object sender, EventArgs e)
        {
            // When the shared flag already shows a purchase, no restore request is sent.
            if (App.UISwitch.SupporterPackPurchased)
            {
                DisplayAlert("Nothing to restore", "Ads already disabled", "OK");
                return;
            }

            // The spinner and label show progress until a restore or purchase result message
            // resets them.
            RestoringIndicator.IsRunning = true;
            RestoringIndicator.IsVisible = true;
            RestoreButton.Text = "Restoring ";
            InAppPurchaseManager.Restore("POEMateSupporterPack");
        }

        private void PolicyButton_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new FAQPage("PrivacyPolicy.html", "Privacy Policy"));
        }

        private void BackButton_OnClicked(object sender, EventArgs e)
        {
            // Progress indicators are cleared before closing, so the page looks idle if it is
            // shown again.
            RestoreButton.Text = "Restore";
            RestoringIndicator.IsRunning = false;
            RestoringIndicator.IsVisible = false;

            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception)
            { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
