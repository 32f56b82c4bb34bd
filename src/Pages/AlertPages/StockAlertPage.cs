/*
 * Lists price alerts fetched from the alert server for the logged-in user. It keeps only the
 * notices whose triggered flag equals the page's own flag, so one class serves both the active and
 * the triggered lists. The list reloads each time the page appears, and tapping a row pushes the
 * edit page for that notice. The bottom bar exists only on the active list; it checks a typed
 * stock code against the stock store before pushing an edit page with no notice.
 */
using POST.DataSources;
using POST.DataSources.AlertMessages.Responses;
using POST.Models;
using POST.Services;
using POST.ViewCells;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace POST.Pages.AlertPages
{
    /// <summary>
    /// The user's active price alerts (AlertNotificationPage: the triggered ones). Tapping one opens
    /// it for editing; NEW ALERT opens a new one for the stock code typed.
    /// </summary>
    public class StockAlertPage : ContentPage
    {
        /// <summary>
        /// Fixed at construction; it selects which notices RefreshPageAsync keeps and whether the
        /// new-alert bar is built.
        /// </summary>
        readonly bool triggered;
        readonly ListView AlertListView;
        readonly Entry entryStockCode = new Entry { Placeholder = "Stock code", HorizontalOptions = LayoutOptions.FillAndExpand };

        public StockAlertPage() : this(false) { }

        protected StockAlertPage(bool triggered)
        {
            this.triggered = triggered;
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            AlertListView = new ListView { ItemTemplate = new DataTemplate(() =>
            {
                var cell = new AlertStockViewCell();
                cell.alertCellSingleTap += async (sender, e) => await MainPage.NavigationPage.PushAsync(new EditStokAlertPage(e.notice.stockid, e.notice));
                return cell;
            }) };
            var btnNew = new Button { Text = "NEW ALERT", BackgroundColor = (Color)Application.Current.Resources["AccentColor"] };
            btnNew.Clicked += BtnNew_Clicked;
            var layout = new StackLayout { Children = { AlertListView } };
            if (!triggered)
                layout.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 4, Children = { entryStockCode, btnNew } });
            Content = layout;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RefreshPageAsync(false);
        }

        /// <summary>
        /// Reloads the alerts from the server; showRefreshing shows the list's refresh indicator meanwhile.
        /// </summary>
        public async Task RefreshPageAsync(bool showRefreshing)
        {
            AlertListView.IsRefreshing = showRefreshing;
            try
            {
                // The request is cancelled after 10 seconds; a timeout or any failed call lands in
                // the catch, which leaves the previous list in place.
                var response = await AlertClient.Default.GetNoticeListAsync(Store.AthenaSession.GetState()?.UserId, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                AlertListView.ItemsSource = response.notices.Where(notice => notice.triggered == triggered).ToList();
            }
            catch
            {
                DependencyService.Get<IToastMessage>().Show("Alerts can not be loaded.");
            }
            // This runs after both success and failure, so the refresh indicator is always turned
            // off.
            AlertListView.IsRefreshing = false;
        }

        async void BtnNew_Clicked(object sender, EventArgs e)
        {
            // The code is trimmed and upper-cased, so " abc " is looked up as ABC; only the
            // regular-market (RG) entry counts as found.
            var code = entryStockCode.Text?.Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(code) || !Store.StockById.GetState().ContainsKey(new StockId(code, MarketType.RG)))
            {
                DependencyService.Get<IToastMessage>().Show("Stock not found.");
                return;
            }
            entryStockCode.Text = "";
            await MainPage.NavigationPage.PushAsync(new EditStokAlertPage(code, null));
        }
    }
}
