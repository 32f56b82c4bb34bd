namespace POST.Models
{
    /// <summary>
    /// Board a stock trades on: regular, cash (tunai) or negotiated.
    /// </summary>
    public enum MarketType
    {
        RG,
        TN,
        NG
    }

    /// <summary>
    /// Board of a broker's quote; ALL sums the other three.
    /// </summary>
    public enum BrokerQuoteMarketType
    {
        RG,
        NG,
        TN,
        ALL
    }

    /// <summary>
    /// Side of an order book entry.
    /// </summary>
    public enum OrderType
    {
        Bid,
        Offer
    }

    public enum OrderAction
    {
        Buy,
        Sell
    }

    /// <summary>
    /// The numeric value is what the trading server receives.
    /// </summary>
    public enum OrderExpiry
    {
        DAY = 0,
        SESSION = 1
    }

    public enum OrderStatus
    {
        Open,
        Partial,
        Matched,
        Amended,
        Withdrawn,
        Rejected
    }

    public enum StockChartTimeUnit
    {
        Minute,
        Day
    }

    public enum IndexChartTimeUnit
    {
        Minute,
        FiveMinutes,
        FifteenMinutes,
        HalfHour,
        Hour,
        Day,
        Week
    }

    public enum ChartMode
    {
        Candlestick,
        Line
    }

    /// <summary>
    /// Sort order of the index and watch lists.
    /// </summary>
    public enum SortKey
    {
        Code,
        Last,
        Change,
        ChangePercent
    }

    /// <summary>
    /// Layout of the market movers list.
    /// </summary>
    public enum ViewMode
    {
        List,
        Grid
    }
}
