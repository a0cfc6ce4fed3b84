/*
 * Each test launches the app through AppHost, presses buttons by their caption and inspects the
 * page on top of the modal stack to follow the supporter-pack flow. BillingClient's purchase list
 * is cleared or marked beforehand, which decides what a restore or buy finds. The tests check that
 * the price label follows the "SupporterPackPriceUpdate" message, that a purchase stored through
 * InAppPurchaseManager counts only under the device id it was set for, and that the tips page
 * hands only web links to Device.
 */
using System;
using System.Linq;
using ActivityHost = Android.App.ActivityHost;
using Android.BillingClient.Api;
using POEMate.Droid;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class SupporterPackTests
    {
        /// <summary>
        /// Product id passed to InAppPurchaseManager and BillingClient, and also written raw as a
        /// key into Application.Current.Properties.
        /// </summary>
        const string Pack = "POEMateSupporterPack";

        // Pages of earlier launches stay subscribed to the billing messages (statics survive in one process).
        static MainActivity Launch(string home = null)
        {
            MessagingCenter.ClearSubscribers();
            // Passing an earlier launch's AppHost.Home lets the new launch read what that one
            // stored.
            return AppHost.Launch(home);
        }

        static Button Press(Element root, string text)
        {
            // First throws if no button has exactly this caption, so a renamed button fails here
            // rather than at an assert.
            var button = root.Descendants().OfType<Button>().First(b => b.Text == text);
            button.SendClicked();
            return button;
        }

        /// <summary>
        /// LastOrDefault gives the latest modal page, or null once every modal has been popped,
        /// which the tests read as "back at the main screen".
        /// </summary>
        static Page Top => App.UI.Navigation.ModalStack.LastOrDefault();

        [Fact]
        public void RestoreFindsNothingAndShowsTheFailure()
        {
            BillingClient.ClearPurchases();
            var activity = Launch();
            Press(App.UI, "Supporter Pack");
            var page = Assert.IsType<SupporterPackPage>(Top);
            Assert.Equal("Supporter Pack", page.FindByName<Label>("ProductName").Text);
            // The price comes from a message sent from Application.Current, so it must be sent
            // after the page has been pushed and subscribed.
            MessagingCenter.Send<Application, string>(Application.Current, "SupporterPackPriceUpdate", "4,99 €");
            Assert.Equal("4,99 €", page.FindByName<Label>("ProductPrice").Text);

            var restore = Press(page, "Restore");
            // With the purchase list cleared, restore must raise exactly one alert; the button
            // caption and indicator then return to idle.
            var alert = Assert.Single(activity.PendingAlerts);
            Assert.Equal("Restore Faild", alert.Title);
            Assert.Contains("No previous purchase", alert.Message);
            Assert.Equal("Restore", restore.Text);
            Assert.False(page.FindByName<ActivityIndicator>("RestoringIndicator").IsRunning);
            activity.Answer(true);

            Press(page, "Privacy Policy");
            // Privacy Policy pushes a second modal with inline HTML; the first Back pops it and
            // the second closes the supporter page.
            Assert.Contains("<title>Privacy Policy</title>", ((HtmlWebViewSource)Top.FindByName<WebView>("FAQWebView").Source).Html);
            Press(Top, "Back");
            Press(page, "Back");
            Assert.Null(Top);
            Assert.False(App.UISwitch.SupporterPackPurchased);
        }

        [Fact]
        public void PurchaseHoldsOnlyForThisDevice()
        {
            BillingClient.ClearPurchases();
            string id = ActivityHost.DeviceId;
            Launch();
            Assert.False(InAppPurchaseManager.IsPurchased(Pack));
            // A raw value under the product key is not enough; only the value SetPurchased writes
            // is accepted.
            Application.Current.Properties[Pack] = Pack;
            Assert.False(InAppPurchaseManager.IsPurchased(Pack));
            InAppPurchaseManager.SetPurchased(Pack);
            Assert.True(InAppPurchaseManager.IsPurchased(Pack));
            try
            {
                // The same stored value stops counting under another device id, so the stored mark
                // is tied to DeviceId.
                ActivityHost.DeviceId = "0000000000000001";
                Assert.False(InAppPurchaseManager.IsPurchased(Pack));
            }
            finally
            {
                // The id is restored even when an assert fails, so later tests and the relaunch
                // below see the id the purchase was set under.
                ActivityHost.DeviceId = id;
            }

            var activity = Launch(AppHost.Home);
            Assert.True(App.UISwitch.SupporterPackPurchased);
            Press(App.UI, "Supporter Pack");
            Press(Top, "Restore");
            // Restoring while already purchased raises a different alert title than a failed
            // restore.
            Assert.Equal("Nothing to restore", Assert.Single(activity.PendingAlerts).Title);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(true, false)]
        [InlineData(false, false)]
        public void PurchaseResultSetsTheSwitchOnlyOnSuccess(bool paid, bool viaRestore)
        {
            BillingClient.ClearPurchases();
            if (paid) BillingClient.MarkPurchased(Pack);
            var activity = Launch();
            Press(App.UI, "Supporter Pack");
            if (viaRestore) Press(Top, "Restore");
            else InAppPurchaseManager.Buy(Pack);
            // Clearing right after the call shows the outcome was recorded during it, not read
            // back from billing later.
            BillingClient.ClearPurchases();

            Assert.Empty(activity.PendingAlerts);
            Assert.Equal(paid, App.UISwitch.SupporterPackPurchased);
            Assert.Equal(paid, InAppPurchaseManager.IsPurchased(Pack));
            // Success closes the supporter page and raises no alert; a failed buy leaves the page
            // open, also without an alert.
            Assert.Equal(paid, Top == null);
        }

        [Theory]
        [InlineData("https://www.pathofexile.com/forum", true)]
        [InlineData("about:blank#skills", false)]
        public void BeginnerTipsOpenOnlyWebLinksOutside(string url, bool outside)
        {
            Launch();
            Press(App.UI, "Beginner's tips");
            var web = Top.FindByName<WebView>("FAQWebView");
            Assert.Equal("Beginner's tips to play your own build", Top.FindByName<Label>("TitleLabel").Text);
            Assert.Contains("href=\"#skills\"", ((HtmlWebViewSource)web.Source).Html);
            // Counts earlier openings so only a URI opened by this navigation is compared.
            int opened = Device.OpenedUris.Count;
            // The returned flag is true for the https link and false for the in-page "#skills"
            // anchor, which opens nothing.
            Assert.Equal(outside, web.SendNavigating(url));
            Assert.Equal(outside ? new Uri(url) : null, Device.OpenedUris.Skip(opened).SingleOrDefault());
        }
    }
}
