namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// Cash an account can still spend; FeeBuy is the buy fee as a fraction (0.0015 is 0.15%).
    /// </summary>
    public class TradingLimitResponse
    {
        public decimal CashT1 { get; set; }
        public decimal CashT3 { get; set; }
        public decimal FeeBuy { get; set; }
    }
}
