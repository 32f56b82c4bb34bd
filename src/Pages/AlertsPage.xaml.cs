/*
 * A tabbed page of alert tabs: the refresh button forwards a refresh request to whichever tab is
 * showing, and a public method switches to the notification tab. When the page disappears, it
 * disposes every item held in its observer collection and empties it.
 */
#pragma warning disable 1591

namespace POST.Pages {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AlertsPage : global::Xamarin.Forms.TabbedPage {
        
        //this is to dispose all disposables from each alert page and itself
        readonly System.Collections.Generic.ICollection<IDisposable> _observers = new System.Collections.Generic.List<IDisposable>();

        public AlertsPage()
        {
            // Builds the page and its tabs from the compiled XAML; it must run before any tab is
            // used.
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing() 
        {
            //dispose observables
            foreach (var item in _observers)
            {
                item.Dispose();
            }
            // Emptying the list stops a later disappearance from disposing the same items again.
            _observers.Clear();
            base.OnDisappearing ();
        }

        void BtnRefresh_Clicked (object sender, EventArgs e)
        {
            var stockAlertPage = this.CurrentPage as Pages.AlertPages.StockAlertPage;
            if (stockAlertPage != null) {
                stockAlertPage.RefreshPageAsync (true);
                // Returning here skips the notification check once the stock tab has been
                // refreshed.
                return;
            }
            
            var alertNotificationPage = this.CurrentPage as Pages.AlertPages.AlertNotificationPage;
            // If the current tab is neither type, the button does nothing.
            if (alertNotificationPage != null) {
                alertNotificationPage.RefreshPageAsync (true);
            }
        }

        public void GotoAlertNotificationPage() //redirect to alert notification page
        {
            // Changing CurrentPage selects that tab, just as tapping it would.
            this.CurrentPage = this.AlertNotification_Page;
        }
    }
}

#pragma warning restore 1591
