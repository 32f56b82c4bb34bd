/*
 * Shows one stock in a tabbed page: a header with code, price and change, plus tabs that each host
 * a stock view created on demand. Setting StockId restarts the data feed client. On connect, the
 * client subscribes to quotes for the current id, and incoming quotes go into Store.StockById. A
 * subscription on that store then refreshes the header. OnAppearing takes the last recent stock id
 * and listens to the current display stock store for later switches; OnDisappearing stops the
 * client and disposes both subscription lists. Tab changes go through LoadContentView, which keeps
 * the single active view in PreviousView.
 */
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Models;
using POST.Pages.StockPages;
using POST.Views;
using POST.Views.StockViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockPage : TabbedPage
    {
        //1. Initializations
        private readonly DataFeedClientStateManager<ClientState> _clientStateManager;
        private int iPosPriceChange = 0;
        /// <summary>
        /// The view in the selected tab; it receives the stock id and the page's appearing and
        /// disappearing calls until LoadContentView replaces it.
        /// </summary>
        private IContentView_Stock PreviousView;

        /// <summary>
        /// Filled in OnAppearing and disposed in OnDisappearing, so each visit holds one display
        /// stock subscription.
        /// </summary>
        private readonly ICollection<IDisposable> _observersDisplayStock = new List<IDisposable>();
        /// <summary>
        /// Holds the Store.StockById subscription; the StockId setter disposes and replaces it on
        /// every assignment.
        /// </summary>
        private readonly ICollection<IDisposable> _observersStockQuote = new List<IDisposable>();

        //#2.Constructor
        public StockPage()
        {
            InitializeComponent();

            // Clearing the selection lets a later assignment of a tab count as a change and raise
            // CurrentPageChanged, which loads that tab's view.
            this.CurrentPage = null;
            this.CurrentPageChanged += TabbedPage_CurrentPageChanged;

            // The factory runs each time the manager starts a client and returns a new
            // DataFeedClient wired to this page.
            _clientStateManager = new DataFeedClientStateManager<ClientState>(
                new ClientState(),
                (state) =>
                {
                    // Create client instance
                    var client = new DataFeedClient();

                    // Subscribe to Connected event
                    client.Connected += async (sender) =>
                    {
                        // StockId is read when the connection completes, not when the client is
                        // built, so the subscription request targets the newest id; with no id,
                        // nothing is requested.
                        if (this.StockId != null)
                        {
                            await sender.SendAsync(new SubscribeStockQuoteRequest(this.StockId.Value));
                        }
                    };

                    // Subscribe to DataReceived event,
                    // NOTE: all message will be propagated to Redux store
                    // assume we only receive stock quote message here, just ignore the rest
                    client.DataReceived += (sender, arg) =>
                    {
                        // accept only StockQuoteMessage
                        var stockQuoteMsg = arg.Message as StockQuoteMessage;
                        // Other message types are dropped; the quote is wrapped in a one-item list
                        // to pass it to UpdateQuotes.
                        if (stockQuoteMsg != null)
                        {
                            Store.StockById.UpdateQuotes(new List<StockQuoteMessage>() { stockQuoteMsg });
                        }
                    };

                    // Connect to DataFeed on xamarin forms mainThread
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The connection is started on the main thread and not awaited by the
                        // factory, so the client is returned before Connected fires.
                        await client.ConnectAsync();
                    });

                    return client;
                }
            );
        }

        //3. Override Methods
        //3.1. StockId Property
        public static BindableProperty StockIdProperty = BindableProperty.Create(nameof(StockId), typeof(StockId?), typeof(StockPage), null,
            propertyChanged: OnStockIdChanged);

        public StockId? StockId
        {
            // Returns null until an id is first assigned, because the property's default is null.
            get { return (StockId?)GetValue(StockIdProperty); }
            set
            {
                // Callers must pass a non-null id, since value.Value throws on null; the bindable
                // property calls OnStockIdChanged only when the value differs, but the steps below
                // run on every assignment.
                SetValue(StockIdProperty, value.Value);

                // Stopping and then starting the client makes the new connection's Connected
                // handler subscribe to the id just set.
                _clientStateManager.StopClient();

                // clean up then resubscribe
                foreach (var observer in _observersStockQuote)
                {
                    observer.Dispose();
                }
                _observersStockQuote.Clear();

                _clientStateManager.StartClient();

                // The projection yields the stock for the current id, or null when it is not yet
                // in the store, so UpdateTitleView blanks the header until a quote arrives.
                _observersStockQuote.Add(Store.StockById
                    .Select(stockById =>
                    {
                        Stock stock;
                        if (this.StockId == null ||
                           !stockById.TryGetValue(this.StockId.Value, out stock))
                            return null;

                        return stock;
                    })
                    .Subscribe(
                        (Stock stock) =>
                        {
                            this.UpdateTitleView(stock);
                        }));
            }
        }

        /// <summary>
        /// Sets the code label at once from the store's current snapshot, before any quote arrives;
        /// any value that is not a StockId clears the label.
        /// </summary>
        private static void OnStockIdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stockPage = bindable as StockPage;
            if (stockPage != null)
            {
                if (newValue is StockId)
                {
                    var stockId = (StockId)newValue;
                    stockPage.StockCodeLabel.Text = stockId.Code;

                    Stock stock;
                    if (Store.StockById.GetState().TryGetValue(stockId, out stock))
                    {
                        stockPage.StockCodeLabel.TextDecorations = stock.TextDecoration;
                    }
                    else
                    {
                        stockPage.StockCodeLabel.TextDecorations = TextDecorations.None;
                    }
                }
                else
                {
                    stockPage.StockCodeLabel.Text = string.Empty;
                    stockPage.StockCodeLabel.TextDecorations = TextDecorations.None;
                }
            }
        }

        //3.2. UpdateTitleView
        private void UpdateTitleView(Stock stock)
        {
            if (stock != null)
            {
                StockCodeLabel.TextColor = stock.StockCodeForeground;

                // N0 rounds to whole units with group separators, e.g. 12345.6 shows as 12,346
                // under an en-US culture.
                StockPriceLabel.Text = String.Format("{0:N0}", stock.LastOrPrevious);
                StockPriceLabel.TextColor = stock.ChangeForeground;

                StockChangeGlyphLabel.Text = stock.ChangeGlyph;
                StockChangeGlyphLabel.TextColor = stock.ChangeForeground;

                if (stock.ChangePercent != null)
                {
                    // N2 keeps the sign, e.g. -1.234 becomes -1.23%.
                    StockChangePercentLabel.Text = String.Format("{0:N2}%", stock.ChangePercent.Value);
                    StockChangePercentLabel.TextColor = stock.ChangeForeground;
                }
                else
                {
                    StockChangePercentLabel.Text = string.Empty;
                }

                if (stock.Change != null)
                {
                    // The negative section repeats the positive pattern, so the sign is dropped:
                    // -1500 shows as 1,500, and direction comes from the glyph and colour.
                    StockChangePointLabel.Text = stock.Change.Value.ToString("#,##0;#,##0");
                    StockChangePointLabel.TextColor = stock.ChangeForeground;
                }
                else
                {
                    StockChangePointLabel.Text = string.Empty;
                }
            }
            else
            {
                // The code label is not cleared here, since OnStockIdChanged sets its text.
                StockPriceLabel.Text = string.Empty;
                StockChangeGlyphLabel.Text = string.Empty;
                StockChangePercentLabel.Text = string.Empty;
                StockChangePointLabel.Text = string.Empty;
            }
        }

        //3.3. OnAppearing
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // RecentStockIds must hold at least one id, because Last() throws on an empty
            // sequence.
            Store.CurrentDisplayStockStore.SetStock(Store.RecentStockIds.GetState().ToList().Last());
            this.StockId = Store.CurrentDisplayStockStore.GetState();

            // When the page returns, the view that was active is reused; on first appearance,
            // selecting the overview tab raises CurrentPageChanged, which loads it.
            if (this.PreviousView != null)
            {
                PreviousView.SetStock(this.StockId);
                PreviousView.OnAppearing();
            }
            else
            {
                base.CurrentPage = this.StockOverview;
            }

            this._observersDisplayStock.Add(Store.CurrentDisplayStockStore
                .Subscribe(
                    (StockId stockId) =>
                    {
                        // Skipping equal ids stops the store's echo of the id just set from
                        // restarting the client again.
                        if (this.StockId != stockId)
                            this.StockId = stockId;
                    }));
        }

        //3.4. OnDisappearing
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The client is stopped before the subscriptions are disposed, so no quote updates
            // reach the store while the page is hidden.
            this._clientStateManager.StopClient();

            // clean up when page is disappeared
            foreach (var observer in _observersDisplayStock)
                observer.Dispose();
            _observersDisplayStock.Clear();

            foreach (var observer in _observersStockQuote)
                observer.Dispose();
            _observersStockQuote.Clear();

            if (PreviousView != null)
                PreviousView.OnDisappearing();
        }

        //#4 StockToolBar Handler
        //4.1 Current Page Changed
        private void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Each tab page maps to one view type; a tab that is not listed loads nothing.
            if (base.CurrentPage == this.StockOverview)
            {
                this.LoadContentView<StockOverviewView>(this.StockOverview);
            }
            else if (base.CurrentPage == this.OrderBook)
            {
                this.LoadContentView<OrderBookViewType2>(this.OrderBook);
            }
            else if (base.CurrentPage == this.CompleteBook)
            {
                this.LoadContentView<CompleteBookView>(this.CompleteBook);
            }
            else if (base.CurrentPage == this.StockFinancials)
            {
                this.LoadContentView<StockFinancialsView>(this.StockFinancials);
            }
            else if (base.CurrentPage == this.CompanyProfile)
            {
                this.LoadContentView<CompanyProfileView>(this.CompanyProfile);
            }
            else if (base.CurrentPage == this.CorporateAction)
            {
                this.LoadContentView<CorporateActionView>(this.CorporateAction);
            }
        }

        //4.2 LoadContentView by page
        private void LoadContentView<TView>(ContentPage contentPage)
            where TView : ContentView, IContentView_Stock
        {
            // Acts only while the given page is still the selected tab.
            if (base.CurrentPage == contentPage)
            {
                if (this.PreviousView != null)
                {
                    this.PreviousView.OnDisappearing();
                    this.PreviousView = null;
                }

                // A tab whose content already has the right type keeps its instance; otherwise a
                // new view is built with its parameterless constructor.
                if (!(contentPage.Content is TView))
                {
                    contentPage.Content = (TView)Activator.CreateInstance(typeof(TView));
                }

                // Recording the view here lets the next tab switch or OnDisappearing tell it to
                // disappear.
                this.PreviousView = contentPage.Content as IContentView_Stock;
                this.PreviousView.SetStock(this.StockId);
                this.PreviousView.OnAppearing();
            }
        }

        private void StockOverviewChartModeButton_Clicked(object sender, EventArgs e)
        {
            // The toolbar click is forwarded only if the overview view has been created; otherwise
            // it does nothing.
            var stockOverview = StockOverview.Content as StockOverviewView;
            if (stockOverview != null)
            {
                stockOverview.ChartModeButton_Clicked(sender, e);
            }
        }

        private void StockOverviewTechnicalChartButton_Clicked(object sender, EventArgs e)
        {
            var stockOverview = StockOverview.Content as StockOverviewView;
            if (stockOverview != null)
            {
                stockOverview.TechnicalChartButton_Clicked(sender, e);
            }
        }

        private void StockFinancialsQuarterSelectorItem_Clicked(object sender, EventArgs e)
        {
            // Does nothing until the financials tab has loaded its view.
            var stockFinancials = StockFinancials.Content as StockFinancialsView;
            if (stockFinancials != null)
            {
                stockFinancials.QuarterSelectorItem_Clicked(sender, e);
            }
        }

        private async void StockSearchButton_Clicked(object sender, EventArgs e)
        {
            // Pushes the search page onto the app's shared navigation stack rather than this
            // page's own.
            await MainPage.NavigationPage.PushAsync(new StockSearchPage("StockPage"));
        }

        private void ChangeStock(StockId stockId)
        {
            // Equal ids are ignored, because assigning StockId always restarts the client and
            // resubscribes.
            if (this.StockId != stockId)
                this.StockId = stockId;
        }

        /// <summary>
        /// Serves as the state type given to the client state manager; it holds no data.
        /// </summary>
        private class ClientState
        {
        }
    }
}
