using POST.Models;

namespace POST.DataSources.DataFeedRequests
{
    // Each request and what the server answers (see DataFeedRequestBase for the frame).

    /// <summary>Sent first on each connection; no answer.</summary>
    public class DesktopModeRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.DesktopMode; }

    /// <summary>IndexQuote of every index now and on each change.</summary>
    public class SubscribeAllIndexQuotesRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.SubscribeAllIndexQuotes; }

    /// <summary>One StockInit per stock, then StockInitEnd.</summary>
    public class StockInitRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.StockInit; }

    /// <summary>BrokerInit (market RG) per broker, then BrokerEnd; BrokerQuote (RG and ALL) on each trade afterwards.</summary>
    public class BrokerInitRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.BrokerInit; }

    /// <summary>StockQuote of every stock now and on each trade.</summary>
    public class SubscribeAllStockQuotesRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.SubscribeAllStockQuotes; }

    public class UnsubscribeAllStockQuotesRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.UnsubscribeAllStockQuotes; }

    /// <summary>RunningTrade per trade from now on.</summary>
    public class SubscribeRunningTradeRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.SubscribeRunningTrade; }

    /// <summary>Currency per currency, then CurrencyEnd.</summary>
    public class CurrencyInitRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.CurrencyInit; }

    /// <summary>RegionalIndex per regional index, then RegionalIndexEnd.</summary>
    public class RegionalIndexInitRequest : DataFeedRequestBase { public override RequestType RequestType => RequestType.RegionalIndexInit; }

    public abstract class StockRequestBase : DataFeedRequestBase
    {
        public StockId StockId { get; }

        protected StockRequestBase(StockId stockId) => StockId = stockId;

        protected override string[] Fields => new[] { StockId.Code, StockId.MarketType.ToString() };
    }

    /// <summary>StockQuote of the stock now and on each of its trades.</summary>
    public class SubscribeStockQuoteRequest : StockRequestBase
    {
        public SubscribeStockQuoteRequest(StockId stockId) : base(stockId) { }
        public override RequestType RequestType => RequestType.SubscribeStockQuote;
    }

    public class UnsubscribeStockQuoteRequest : StockRequestBase
    {
        public UnsubscribeStockQuoteRequest(StockId stockId) : base(stockId) { }
        public override RequestType RequestType => RequestType.UnsubscribeStockQuote;
    }

    /// <summary>OrderBook frame per price level now, then per changed level.</summary>
    public class SubscribeOrderBookRequest : StockRequestBase
    {
        public SubscribeOrderBookRequest(StockId stockId) : base(stockId) { }
        public override RequestType RequestType => RequestType.SubscribeOrderBook;
    }

    /// <summary>StockSummary per broker that traded the stock now, then per trade.</summary>
    public class SubscribeStockSummaryRequest : StockRequestBase
    {
        public SubscribeStockSummaryRequest(StockId stockId) : base(stockId) { }
        public override RequestType RequestType => RequestType.SubscribeStockSummary;
    }

    /// <summary>StockChart per bar (oldest first), then StockChartEnd.</summary>
    public class StockChartInitRequest : StockRequestBase
    {
        public StockChartTimeUnit TimeUnit { get; }
        public StockChartInitRequest(StockId stockId, StockChartTimeUnit timeUnit) : base(stockId) => TimeUnit = timeUnit;
        public override RequestType RequestType => RequestType.StockChartInit;
        protected override string[] Fields => new[] { StockId.Code, StockId.MarketType.ToString(), TimeUnit.ToString() };
    }

    /// <summary>The index's bars in the time unit as StockChart frames (StockCode = index code), then StockChartEnd.</summary>
    public class IndexChartInitRequest : DataFeedRequestBase
    {
        public string IndexCode { get; }
        public IndexChartTimeUnit TimeUnit { get; }
        public IndexChartInitRequest(string indexCode, IndexChartTimeUnit timeUnit) { IndexCode = indexCode; TimeUnit = timeUnit; }
        public override RequestType RequestType => RequestType.IndexChartInit;
        protected override string[] Fields => new[] { IndexCode, TimeUnit.ToString() };
    }

    /// <summary>IndexChart with the index's current one-minute bar on each change.</summary>
    public class SubscribeIndexChartQuoteRequest : DataFeedRequestBase
    {
        public string IndexCode { get; }
        public SubscribeIndexChartQuoteRequest(string indexCode) => IndexCode = indexCode;
        public override RequestType RequestType => RequestType.SubscribeIndexChartQuote;
        protected override string[] Fields => new[] { IndexCode };
    }

    public class UnsubscribeIndexChartQuoteRequest : DataFeedRequestBase
    {
        public string IndexCode { get; }
        public UnsubscribeIndexChartQuoteRequest(string indexCode) => IndexCode = indexCode;
        public override RequestType RequestType => RequestType.UnsubscribeIndexChartQuote;
        protected override string[] Fields => new[] { IndexCode };
    }
}
