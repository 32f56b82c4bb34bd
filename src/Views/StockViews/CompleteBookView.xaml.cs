/*
 * Shows three lists for the current stock, all fed by one feed client that
 * DataFeedClientStateManager starts in OnAppearing and stops in OnDisappearing. On each connect
 * the client subscribes to the stock's order book, summary and advertisements. Order book messages
 * pass through a ThrottledDispatcher into Store.OrderBook, and summaries go straight to
 * Store.StockSummary. Advertisements are kept in two local lists and rebuilt into StockAdvListView
 * on every message. OnAppearing resets all three sources and subscribes the list views, and
 * OnDisappearing undoes that, so the two calls must alternate, appearing first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Models;
using POST.Models.Primitives;
using POST.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Views.StockViews
{
    /// <summary>
    /// The stock's full book, its broker book (the advertisements, one row per broker and price) and the
    /// brokers' buy and sell totals, all from the feed.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompleteBookView : ContentView, IContentView_Stock
    {
        private readonly DataFeedClientStateManager<ThrottledDispatcher<OrderBook, OrderBookMessage>> _clientStateManager;
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();
        /// <summary>
        /// These hold the advertisements now standing, at most one per side, broker and price; both
        /// are emptied on each OnAppearing.
        /// </summary>
        private readonly List<OrderBookLevel> _bidAdvertisements = new List<OrderBookLevel>(), _askAdvertisements = new List<OrderBookLevel>();

        public StockId? StockId { get; private set; }

        public CompleteBookView()
        {
            InitializeComponent();
            // The request list is built anew on each connect from the StockId of that moment, so
            // with no stock set the client connects but subscribes to nothing.
            _clientStateManager = new DataFeedClientStateManager<ThrottledDispatcher<OrderBook, OrderBookMessage>>(
                new ThrottledDispatcher<OrderBook, OrderBookMessage>(Store.OrderBook, Store.OrderBook.BatchUpdate, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)),
                dispatcher => StockViewClient.Create(
                    () => StockId == null ? new DataFeedRequestBase[0] : new DataFeedRequestBase[]
                    {
                        new SubscribeOrderBookRequest(StockId.Value),
                        new SubscribeStockSummaryRequest(StockId.Value),
                        new SubscribeStockAdvertisementRequest(StockId.Value)
                    },
                    message =>
                    {
                        switch (message)
                        {
                            case OrderBookMessage m:
                                dispatcher.Dispatch(m);
                                break;
                            case StockSummaryMessage m:
                                Store.StockSummary.Dispatch(m);
                                break;
                            // The when clause drops advertisements for any other stock code, such
                            // as ones still arriving for a stock shown before SetStock changed it.
                            case StockAdvertisementMessage m when m.StockCode == StockId?.Code:
                                // One row per broker and price; a volume of 0 withdraws that broker's.
                                bool bid = m.OrderType == OrderType.Bid;
                                var side = bid ? _bidAdvertisements : _askAdvertisements;
                                // Removing first makes a later message for the same broker and
                                // price replace the earlier row. For example, a bid for broker XX
                                // at 1000 with volume 500, then one with volume 0, leaves no XX
                                // row at 1000.
                                side.RemoveAll(level => level.Price.Value == m.Price && (bid ? level.BidBroker : level.AskBroker) == m.BrokerCode);
                                if (m.Volume > 0)
                                {
                                    var level = new OrderBookLevel(new Price(m.Price));
                                    if (bid) level.SetBid((Volume)m.Volume, 0, m.BrokerCode); else level.SetAsk((Volume)m.Volume, 0, m.BrokerCode);
                                    side.Add(level);
                                }
                                // Bids are sorted highest price first and asks lowest first before
                                // OrderBook.Pair joins them, so bids at 995 and 1000 list as 1000
                                // then 995.
                                StockAdvListView.ItemsSource = OrderBook.Pair(_bidAdvertisements.OrderByDescending(level => level.Price.Value).ToList(),
                                    _askAdvertisements.OrderBy(level => level.Price.Value).ToList());
                                break;
                        }
                    }));
        }

        public void SetStock(StockId? stockId)
        {
            StockId = stockId;
        }

        public void OnAppearing()
        {
            if (StockId == null) return;
            // The stores and local lists are emptied before any subscription, so the views start
            // blank rather than showing the previously viewed stock.
            Store.OrderBook.Clear(StockId.Value);
            Store.StockSummary.Clear(StockId.Value);
            _bidAdvertisements.Clear();
            _askAdvertisements.Clear();
            StockAdvListView.ItemsSource = null;
            // Passes the previous and last-or-previous prices to the order book store, skipping a
            // stock missing from StockById or without a previous price, and only when either price
            // has changed.
            _observers.Add(Store.StockById
                .Select(stockById => stockById.TryGetValue(StockId.Value, out var stock) ? stock : null)
                .Where(stock => stock?.Previous != null)
                .DistinctUntilChanged(stock => (stock.Previous, stock.LastOrPrevious))
                .Subscribe(stock =>
                {
                    Store.OrderBook.SetPrevious(stock.Previous.Value);
                    Store.OrderBook.SetLastPrice(stock.LastOrPrevious.Value);
                }));
            // The rows are made anew on each change, as the cells fill themselves when they appear.
            _observers.Add(Store.OrderBook.Subscribe(orderBook => CompleteBookListView.ItemsSource = orderBook.GetLevelsType2()));
            _observers.Add(Store.StockSummary.Subscribe(summary => StockSummaryListView.ItemsSource = summary.ToList()));
            _clientStateManager.StartClient();
        }

        public void OnDisappearing()
        {
            _clientStateManager.StopClient();
            _clientStateManager.State.Discard();
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
        }

        /// <summary>
        /// A tapped bid price opens a buy order at that price, and an ask price opens a sell order.
        /// StockId is passed on as it is, null or not.
        /// </summary>
        private void CompleteBookViewCell_BidPriceClicked(object sender, OrderButtonEventArgs e) =>
            OrderBookView.OpenOrderDialog(Navigation, OrderAction.Buy, StockId, e.Price);

        private void CompleteBookViewCell_AskPriceClicked(object sender, OrderButtonEventArgs e) =>
            OrderBookView.OpenOrderDialog(Navigation, OrderAction.Sell, StockId, e.Price);
    }
}
