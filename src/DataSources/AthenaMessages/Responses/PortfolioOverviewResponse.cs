namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// An account's totals; CashOnT0..T2 is its cash on each settlement day, as today's trades settle on T+2.
    /// </summary>
    public class PortfolioOverviewResponse
    {
        public string AccountName { get; set; }
        public string RDN { get; set; }
        public decimal StockValue { get; set; }
        public decimal TradingLimit { get; set; }
        public decimal PreviousBalance { get; set; }
        public decimal NetToday { get; set; }
        public decimal EndBalance { get; set; }
        public decimal IssuedPoin { get; set; }
        public decimal CallRatio { get; set; }
        public decimal CashOnT0 { get; set; }
        public decimal CashOnT1 { get; set; }
        public decimal CashOnT2 { get; set; }
        public decimal AssetValue { get; set; }
        public decimal GainLossTotal { get; set; }
    }
}
