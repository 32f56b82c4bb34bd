using POST.Models;

namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// One fill of an order of the account: TradeTime "HH:mm:ss", Volume in lots.
    /// </summary>
    public class TradeDone
    {
        public string TradeId { get; set; }
        public long OrderId { get; set; }
        public string TradeTime { get; set; }
        public string StockCode { get; set; }
        public OrderAction OrderAction { get; set; }
        public string Action => OrderAction.ToString().ToUpper();
        public decimal Price { get; set; }
        public long Volume { get; set; }
    }
}
