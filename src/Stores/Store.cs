/*
 * Creates one instance of each store as a static readonly field when the Store class is first
 * used, so every page and view that reads or dispatches through, say, Store.StockById shares the
 * same state. No constructor takes an argument except the custom running trade filter's, whose
 * first ids come from app settings.
 */
using POST.Models;

namespace POST.Stores
{
    /// <summary>
    /// The app's stores, one instance each. Nothing here touches DataFeedClient.
    /// </summary>
    public static class Store
    {
        /// <summary>
        /// Static field initializers run in the order written, top to bottom, the first time Store
        /// is touched.
        /// </summary>
        public static readonly StockByIdStore StockById = new StockByIdStore();
        public static readonly BrokerByIdStore BrokerById = new BrokerByIdStore();
        public static readonly IndexByCodeStore IndexByCode = new IndexByCodeStore();
        public static readonly RegionalIndexByCodeStore RegionalIndexByCode = new RegionalIndexByCodeStore();
        public static readonly CurrencyByCodeStore CurrencyByCode = new CurrencyByCodeStore();
        public static readonly CompositeChartStore CompositeChart = new CompositeChartStore();
        public static readonly StockChartStore StockChart = new StockChartStore();
        public static readonly StockSummaryStore StockSummary = new StockSummaryStore();
        /// <summary>
        /// OrderBook and OrderBookTwoColumn are separate instances of the same store type, so
        /// dispatching to one leaves the other's state as it was.
        /// </summary>
        public static readonly OrderBookStore OrderBook = new OrderBookStore();
        public static readonly OrderBookStore OrderBookTwoColumn = new OrderBookStore();
        public static readonly OrderTrackingStore OrderTrackingStore = new OrderTrackingStore();
        public static readonly DataFeedStatusStore DataFeedStatus = new DataFeedStatusStore();
        public static readonly AthenaSessionStore AthenaSession = new AthenaSessionStore();
        public static readonly TradingAccountsStore TradingAccounts = new TradingAccountsStore();
        public static readonly LoginFormStore LoginForm = new LoginFormStore();
        public static readonly PinLoginFormStore PinLoginForm = new PinLoginFormStore();
        public static readonly SavedNewsCollectionStore SavedNewsCollection = new SavedNewsCollectionStore();
        public static readonly InternalNewsFeedStore InternalNewsFeed = new InternalNewsFeedStore();
        public static readonly ExternalNewsFeedStore ExternalNewsFeed = new ExternalNewsFeedStore();
        public static readonly ChartModeStore ChartMode = new ChartModeStore();
        public static readonly IndicesSortKeyStore IndicesSortKey = new IndicesSortKeyStore();
        public static readonly RegionalIndicesSortKeyStore RegionalIndicesSortKey = new RegionalIndicesSortKeyStore();
        public static readonly MarketMoversViewModeStore MarketMoversViewMode = new MarketMoversViewModeStore();
        public static readonly RecentStockIdsStore RecentStockIds = new RecentStockIdsStore();
        public static readonly CurrentDisplayStockStore CurrentDisplayStockStore = new CurrentDisplayStockStore();
        public static readonly RunningTradeStore RunningTrade = new RunningTradeStore();
        public static readonly RunningTradeFilterGroupSelectedStore RunningTradeFilterGroupSelectedStore = new RunningTradeFilterGroupSelectedStore();
        /// <summary>
        /// AppSettings.CustomRunningTradeFilterStockIds is read once, while Store's static fields
        /// are initialized; what happens on later changes to that setting depends on
        /// RunningTradeFilterStockIdsStore.
        /// </summary>
        public static readonly RunningTradeFilterStockIdsStore CustomRunningTradeFilterStockIdsStore =
            new RunningTradeFilterStockIdsStore(AppSettings.CustomRunningTradeFilterStockIds);
    }
}
