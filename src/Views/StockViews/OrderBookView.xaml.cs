/*
 * Shows a live order book for one stock and opens order dialogs from its rows. OnAppearing binds
 * the view to the order book store, keeps the stock's Previous value in that store, resets the
 * store when it holds another stock, and starts a feed client. Each connect sends an order book
 * subscription and marks it as renewed. Incoming order book messages go through a throttled
 * dispatcher whose callback applies them to the store. OnDisappearing stops the client, discards
 * the dispatcher and drops the store subscriptions.
 */
using POST.DataSources;
using POST.DataSources.DataFeedRequests;
using POST.DataSources.DataFeedMessages;
using POST.Models;
using POST.Models.Primitives;
using POST.ViewCells;
using POST.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using POST.Dialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace POST.Views.StockViews
{
    public partial class OrderBookView : ContentView, IContentView_Stock
    {
        /// <summary>
        /// Starts and stops the feed client; CreateClient is its factory and gets the ClientState
        /// built in the constructor.
        /// </summary>
        private readonly DataFeedClientStateManager<ClientState> _clientStateManager;

        public static readonly BindableProperty StockIdProperty
            = BindableProperty.Create(nameof(StockId), typeof(StockId?), typeof(OrderBookView));

        public StockId? StockId
        {
            get => (StockId?)GetValue(StockIdProperty);
            set => SetValue(StockIdProperty, value);
        }

        private readonly ICollection<IDisposable> _observers
            = new List<IDisposable>();

        /// <summary>
        /// Set on each connect that subscribes and cleared by the next batch, so only that first
        /// batch drops the levels kept from before.
        /// </summary>
        private bool _subscriptionRenewed;

        public OrderBookView()
        {
            InitializeComponent();


            _clientStateManager = new DataFeedClientStateManager<ClientState>(
               new ClientState
               {
                   ThrottledDispatcher = new ThrottledDispatcher<OrderBook, OrderBookMessage>(
                       Store.OrderBook,
                       messages =>
                       {
                           // Emptiness is checked before BatchUpdate below, so the scroll runs
                           // only for the batch that first fills an empty book.
                           if (!Store.OrderBook.GetState().Any())
                           {
                               Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Task.Delay(500);
                                    // The state is read again after the delay rather than captured
                                    // before it.
                                    var orderBook = Store.OrderBook.GetState();
                                    if (orderBook.BestBid != null)
                                    {
                                        // Single needs exactly one level priced at the best bid;
                                        // the best ask is the fallback when there is no bid.
                                        OrderBookListView.ScrollTo(
                                            orderBook.Single(level => level.Price == orderBook.BestBid),
                                            ScrollToPosition.Center,
                                            true);
                                    }
                                    else if (orderBook.BestAsk != null)
                                    {
                                        OrderBookListView.ScrollTo(
                                            orderBook.Single(level => level.Price == orderBook.BestAsk),
                                            ScrollToPosition.Center,
                                            true);
                                    }
                                });  
                               
                           }

                           // Ends the refreshing indicator that the Connected handler turned on.
                           OrderBookListView.IsRefreshing = false;

                           // A renewed subscription answers with the levels there are now, so the
                           // levels kept while it reconnected go.
                           if (_subscriptionRenewed)
                           {
                               _subscriptionRenewed = false;
                               var kept = Store.OrderBook.GetState();
                               // Clearing with the kept StockId empties the levels, and Previous
                               // and LastPrice are set again so the reset keeps them.
                               Store.OrderBook.Clear(kept.StockId);
                               if (kept.Previous is decimal previous) Store.OrderBook.SetPrevious(previous);
                               if (kept.LastPrice is decimal lastPrice) Store.OrderBook.SetLastPrice(lastPrice);
                           }
                           return Store.OrderBook.BatchUpdate(messages);
                       },
                       TimeSpan.FromSeconds(1),
                       TimeSpan.FromSeconds(2))
               },
               CreateClient);
        }

        /// <summary>
        /// Subscriptions still held when the view is collected are released here.
        /// </summary>
        ~OrderBookView()
        {
            // Runs when the view is collected, for subscriptions that OnDisappearing did not
            // dispose.
            foreach (var observer in _observers)
            {
                observer.Dispose();
            }
        }

        public void OnAppearing()
        {
            // The store state is itself the list's items source, bound through "{Binding .}" in
            // the XAML. Both subscriptions last while the view shows.
            _observers.Add(
               Store.OrderBook
                   .Subscribe(orderBook =>
                   {
                       BindingContext = orderBook;
                   }));

            // Maps the stock map to this stock's Previous, or null if StockId is unset or the
            // stock is absent. DistinctUntilChanged passes only changes, and null is skipped, so a
            // missing stock never clears a value already set.
            _observers.Add(
                Store.StockById
                    .Select(stockById =>
                    {
                        if (StockId != null && stockById.TryGetValue(StockId.Value, out var stock))
                        {
                            return stock.Previous;
                        }

                        return default;
                    })
                    .DistinctUntilChanged()
                    .Subscribe(previous =>
                    {
                        if (previous != null)
                        {
                            Store.OrderBook.SetPrevious(previous.Value);
                        }
                    }));

            // Resets only when the store holds another stock, so returning to the same stock keeps
            // its levels until the renewed subscription replaces them. Previous is set again after
            // Clear from the current stock map.
            if (StockId != null &&
                Store.OrderBook.GetState().StockId != StockId)
            {
                Store.OrderBook.Clear(StockId.Value);

                if (Store.StockById.GetState().TryGetValue(StockId.Value, out var stock))
                {
                    if (stock.Previous != null)
                    {
                        Store.OrderBook.SetPrevious(stock.Previous.Value);
                    }
                }
            }

            // Started last, once the store already holds this stock.
            _clientStateManager.StartClient();
        }

        public void OnDisappearing()
        {
            _clientStateManager.StopClient();
            // Called after the client stops, so the dispatcher gets no new messages while it is
            // discarded.
            _clientStateManager.State.ThrottledDispatcher.Discard();

            foreach (var observer in _observers)
            {
                observer.Dispose();
            }
            // Emptied so the next OnAppearing adds fresh subscriptions and the finalizer does not
            // dispose these again.
            _observers.Clear();
        }

        public void SetStock(StockId? stockId)
        {
            // Only sets the property; the store reset and the subscription use it at the next
            // OnAppearing or connect.
            StockId = stockId;
        }

        private DataFeedClient CreateClient(ClientState state)
        {
            var client = new DataFeedClient();
            // The subscription is sent on every connect, so a reconnect subscribes again; with no
            // StockId nothing is requested.
            client.Connected += async (DataFeedClient sender) =>
            {
                if (StockId != null)
                {
                    OrderBookListView.IsRefreshing = true;
                    _subscriptionRenewed = true;
                    await sender.SendAsync(new SubscribeOrderBookRequest(StockId.Value));
                }
            };
            client.DataReceived += (sender, arg) =>
            {
                if (arg.Message is OrderBookMessage m)
                {
                    state.ThrottledDispatcher.Dispatch(m);
                }
            };

            // The connect is queued on the main thread, so the client is returned before it
            // connects.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await client.ConnectAsync();
            });

            return client;
        }

        private void OrderBookLevelCell_BuyClicked(object sender, OrderButtonEventArgs e) => OpenOrderDialog(Navigation, OrderAction.Buy, StockId, e.Price);

        private void OrderBookLevelCell_SellClicked(object sender, OrderButtonEventArgs e) => OpenOrderDialog(Navigation, OrderAction.Sell, StockId, e.Price);

        /// <summary>
        /// BUY and SELL of the stock views. Without a price the order starts at the last price,
        /// marked unsure so the first quote sets it.
        /// </summary>
        public static async void OpenOrderDialog(INavigation navigation, OrderAction action, StockId? stockId, Price price)
        {
            // Without a broker account a selector popup opens. The account is checked again after
            // the push, and if there is still none no dialog opens.
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                await PopupNavigation.Instance.PushAsync(new TradingAccountSelector());
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                return;

            var stockById = Store.StockById.GetState();
            if (stockById is object)
            {
                if (stockId != null && stockById.TryGetValue(stockId.Value, out var stock))
                {
                    // A price of 101.5 starts the order at 101.5 with the unsure flag false. With
                    // no price it starts at LastOrPrevious and the flag is true.
                    var orderDialog = new OrderDialog(action, stockId.Value, stock.OpenOrPrevious.Value, price != null ? (decimal)price : stock.LastOrPrevious.Value, price == null, stock.SharesPerLot.Value);
                    await navigation.PushPopupAsync(orderDialog);
                }
                else
                {
                    // Shown when StockId is null or the stock is not in the map.
                    DependencyService.Get<Services.IToastMessage>().Show("Can't place order right now.");
                }
            }
            else
            {
                DependencyService.Get<Services.IToastMessage>().Show("Can't place order right now.");
            }
        }

        /// <summary>
        /// Holds the one dispatcher that every client made by CreateClient feeds, so messages from
        /// any connection reach the same store callback.
        /// </summary>
        private class ClientState
        {
            public ThrottledDispatcher<OrderBook, OrderBookMessage> ThrottledDispatcher { get; set; }
        }
    }
}
