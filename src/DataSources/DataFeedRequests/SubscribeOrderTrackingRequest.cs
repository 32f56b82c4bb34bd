namespace POST.DataSources.DataFeedRequests
{
    /// <summary>OrderTracking per order of the tracking code now, then per change.</summary>
    public class SubscribeOrderTrackingRequest : DataFeedRequestBase
    {
        public string OrderTrackingCode { get; }
        public SubscribeOrderTrackingRequest(string orderTrackingCode) => OrderTrackingCode = orderTrackingCode;
        public override RequestType RequestType => RequestType.SubscribeOrderTracking;
        protected override string[] Fields => new[] { OrderTrackingCode };
    }
}
