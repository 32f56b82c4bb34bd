using POST.Models;

namespace POST.DataSources.DataFeedRequests
{
    /// <summary>StockAdvertisement per broker advertisement of the stock now, then per change (volume 0: withdrawn).</summary>
    public class SubscribeStockAdvertisementRequest : StockRequestBase
    {
        public SubscribeStockAdvertisementRequest(StockId stockId) : base(stockId) { }
        public override RequestType RequestType => RequestType.SubscribeStockAdvertisement;
    }
}
