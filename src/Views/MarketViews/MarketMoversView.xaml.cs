using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using POST.DataSources;
using POST.Dialogs;
using POST.Models;
using POST.Pages;
using POST.ViewCells;
using Redux;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;

namespace POST.Views.MarketViews
{
    public partial class MarketMoversView : ContentView

    {
        // The categories of grdPicker and the figure each ranks its movers by, highest first.
        static readonly (string Name, Func<Stock, decimal?> Figure)[] Categories =
        {
            ("Top Gainers", stock => stock.ChangePercent),
            ("Top Losers", stock => -stock.ChangePercent),
            ("Most Active by Value", stock => stock.Magnitudes?.Value),
            ("Most Active by Volume", stock => stock.Magnitudes?.Volume.Value),
            ("Most Active by Frequency", stock => stock.Magnitudes?.Frequency),
        };
        const int MOVERS = 20;

        readonly Picker pickerCategory = new Picker { Title = "Category", ItemsSource = Categories.Select(c => c.Name).ToList(), SelectedIndex = 0 };
        readonly DataTemplate compactTemplate;
        readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        public MarketMoversView()
        {
            InitializeComponent();
            compactTemplate = MarketMoversListView.ItemTemplate;
            pickerCategory.SelectedIndexChanged += (sender, e) => ShowMovers();
            grdPicker.Children.Add(pickerCategory);
            layoutHelp.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(HideHelp) });
        }

        public void OnAppearing()
        {
            // Both stores push their state at once; StockById again on each batch of quotes.
            _observers.Add(Store.MarketMoversViewMode.Subscribe(SetViewMode));
            _observers.Add(Store.StockById.Subscribe(stockById => ShowMovers()));
            LoadMarktMover();
        }

        public void OnDisappearing()
        {
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
        }

        /// <summary>
        /// The movers of the chosen category: the stocks with a figure above zero, by that figure.
        /// </summary>
        void ShowMovers()
        {
            var figure = Categories[pickerCategory.SelectedIndex].Figure;
            var chosen = MarketMoversListView.SelectedItem;
            var movers = Store.StockById.GetState().Values.Where(stock => figure(stock) > 0).OrderByDescending(figure).Take(MOVERS).ToList();
            // The cells fill their labels when they appear, so new rows show the new prices.
            MarketMoversListView.ItemsSource = movers;
            MarketMoversListView.SelectedItem = movers.Contains(chosen) ? chosen : null;
        }

        /// <summary>
        /// Simple (List) rows are CompactStockCells under the column header; detailed (Grid) rows
        /// are StockCells.
        /// </summary>
        void SetViewMode(ViewMode viewMode)
        {
            bool detailed = viewMode == ViewMode.Grid;
            MarketMoversListView.ItemTemplate = detailed ? new DataTemplate(() => new StockCell(StockCell_SingleTap, StockCell_LongPress)) : compactTemplate;
            MarketMoversListView.RowHeight = detailed ? 62 : 35;
            RowHeader.Height = detailed ? 0 : 25;
            GridRowHeader.IsVisible = !detailed;
            ShowMovers();
        }

        async void StockCell_SingleTap(object sender, StockCellEventArgs e)
        {
            // The stock page shows the most recent stock.
            Store.RecentStockIds.AddStock(e.Stock.Id);
            await MainPage.NavigationPage.PushAsync(new StockPage());
        }

        // A long press chooses the stock for BUY and SELL.
        void StockCell_LongPress(object sender, StockCellEventArgs e) => MarketMoversListView.SelectedItem = e.Stock;

        void BuyButton_Clicked(object sender, EventArgs e) => OpenOrderDialog(OrderAction.Buy);

        void SellButton_Clicked(object sender, EventArgs e) => OpenOrderDialog(OrderAction.Sell);

        async void OpenOrderDialog(OrderAction action)
        {
            if (!(MarketMoversListView.SelectedItem is Stock stock))
            {
                DependencyService.Get<Services.IToastMessage>().Show("Hold a stock to choose it.");
                return;
            }
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                await PopupNavigation.Instance.PushAsync(new TradingAccountSelector());
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                return;
            if (stock.OpenOrPrevious.HasValue && stock.SharesPerLot.HasValue)
                await PopupNavigation.Instance.PushAsync(new OrderDialog(action, stock.Id, stock.OpenOrPrevious.Value, stock.LastOrPrevious.Value, false, stock.SharesPerLot.Value));
            else
                DependencyService.Get<Services.IToastMessage>().Show("Can't place order right now.");
        }

        void HideHelp()
        {
            layoutHelp.IsVisible = false;
            if (switchNeverShowAgain.IsToggled)
                CrossSettings.Current.AddOrUpdateValue("FirstShowMarketMoversView", true);
        }

        /// <summary>
        /// Asks the feed for the stock list (when due) and for every stock's quotes, which keep
        /// Store.StockById and so the movers live.
        /// </summary>
        public async Task GetMarket()
        {
            await DataFeedClient.StateManager.Current.RequestStockInitAsync();
            await DataFeedClient.StateManager.Current.SubscribeToAllStocksAsync(true);
        }

        private async void MarketMoversListView_Refreshing(object sender, EventArgs e)
        {
            await GetMarket();
            MarketMoversListView.IsRefreshing = false;
        }

        public async Task LoadMarktMover()
        {
            await GetMarket();

            // The help shows until it is dismissed with "never show again" on (HideHelp).
            if (!CrossSettings.Current.Contains("FirstShowMarketMoversView"))
            {
                layoutHelp.IsVisible = true;
                grdFrameStockSimple.IsVisible = true;
                imgTapToSeeDetailsSimple.IsVisible = true;
                // The hint on the simple row shows for 9222 ms.
                await Task.Delay(9222);
                if (grdFrameStockSimple.IsVisible)
                    grdFrameStockSimple.IsVisible = false;
                if (imgTapToSeeDetailsSimple.IsVisible)
                    imgTapToSeeDetailsSimple.IsVisible = false;
            }
        }


    }
}
