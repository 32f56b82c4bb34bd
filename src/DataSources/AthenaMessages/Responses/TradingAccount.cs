namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// One of the user's broker accounts; CustomerType "S" or "K" is a syariah account.
    /// </summary>
    public class TradingAccount
    {
        public string BrokerAccountId { get; set; }
        public string CustomerType { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }
    }
}
