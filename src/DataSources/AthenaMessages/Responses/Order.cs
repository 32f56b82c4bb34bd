using POST.Models;
using System;

namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// One order of the account as the trading server lists it; volumes in lots. Amending closes the order as
    /// Amended and opens a new one under the same OrderTrackingCode. Queue: lots ahead of an open order at its price.
    /// </summary>
    public class Order
    {
        public long OrderId { get; set; }
        public string OrderTrackingCode { get; set; }
        public string StockCode { get; set; }
        public MarketType MarketType { get; set; }
        public OrderAction Action { get; set; }
        public decimal Price { get; set; }
        public long Volume { get; set; }
        public long RemainingVolume { get; set; }
        public long TradedVolume { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public DateTime Placed { get; set; }
        public long Queue { get; set; }
    }
}
