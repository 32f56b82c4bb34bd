/*
 * Hosts an order list tab and a trades-done tab. While visible, the trades-done tab subscribes to
 * Store.AthenaSession and reloads on each session emission, reading the broker account from the
 * latest state. Tapping a trade fetches the account's orders, finds the trade's order, and opens
 * its information dialog when the stock is known.
 */
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.Dialogs;
using POST.Models;
using POST.Pages.OrdersPages;
using POST.Services;
using POST.ViewCells;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Orders" page: the account's order list and its trades done, one tab each.
    /// </summary>
    public class OrdersPage : TabbedPage
    {
        private readonly ListView TradeDoneListView = new ListView { ItemTemplate = new DataTemplate(typeof(TradeDoneViewCell)), RowHeight = 30 };
        private IDisposable sessionObserver;

        public OrdersPage()
        {
            Title = "Orders";
            BarBackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            var header = new Grid { Padding = new Thickness(5, 0, 10, 0) };
            var captions = new[] { "Time", "Trade ID", "Code", "Action", "Price", "Lot" };
            // There are six header columns: Trade ID has a fixed width of 80 and the rest share
            // the remaining space equally; the first four captions are centred, and Price and Lot
            // are aligned to the end.
            for (int i = 0; i < captions.Length; i++)
            {
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = i == 1 ? new GridLength(80) : GridLength.Star });
                header.Children.Add(new Label { Text = captions[i], FontSize = 12, TextColor = (Color)Application.Current.Resources["AccentColor"], HorizontalOptions = i < 4 ? LayoutOptions.Center : LayoutOptions.End }, i, 0);
            }
            TradeDoneListView.Header = header;
            TradeDoneListView.ItemTapped += TradeDoneListView_ItemTapped;
            var tradeDonePage = new ContentPage { Title = "Trade Done", BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"], Content = TradeDoneListView };
            // While the tab shows, the trades follow the chosen account.
            tradeDonePage.Appearing += (sender, e) => sessionObserver = Store.AthenaSession.Subscribe(session => LoadTradesDone());
            // Disposing on disappearing stops reloads while the tab is hidden; each appearance
            // makes a fresh subscription.
            tradeDonePage.Disappearing += (sender, e) => sessionObserver?.Dispose();
            Children.Add(new OrderListPage { Title = "Order List" });
            Children.Add(tradeDonePage);
        }

        /// <summary>
        /// Shows the trades-done tab (App.GotoTradeDonePage).
        /// </summary>
        public void GotoTradeDonePage() => CurrentPage = Children[1];

        private async void LoadTradesDone()
        {
            var account = Store.AthenaSession.GetState()?.BrokerAccountId;
            try
            {
                // With no account the list is cleared; otherwise the request is cancelled after 10
                // seconds, and a failure keeps the old rows and shows a toast.
                TradeDoneListView.ItemsSource = account == null ? null : await AthenaClient.Current.GetTradesDoneAsync(account, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().Show("Can't load the trades done right now.");
            }
        }

        /// <summary>
        /// A trade opens the information of its order.
        /// </summary>
        private async void TradeDoneListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var orders = await AthenaClient.Current.GetOrdersAsync(Store.AthenaSession.GetState().BrokerAccountId, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                // First throws when no order carries the trade's OrderId, which ends in the toast
                // below; a trade whose stock is not in the store opens nothing.
                var order = orders.First(o => o.OrderId == ((TradeDone)e.Item).OrderId);
                if (Store.StockById.GetState().TryGetValue(new StockId(order.StockCode, order.MarketType), out var stock))
                    await PopupNavigation.Instance.PushAsync(new OrderInformationDialog(order, stock.SharesPerLot.Value));
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().Show("Can't load the order right now.");
            }
        }
    }
}
