namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// One holding: volumes in lots, availVolume what open sell orders leave of it.
    /// </summary>
    public class PortfStock
    {
        public string id { get; set; }
        public string stockCode { get; set; }
        public decimal lastPrice { get; set; }
        public decimal volume { get; set; }
        public decimal avg { get; set; }
        public decimal availVolume { get; set; }
        public decimal gainLoss { get; set; }
        public decimal haircutVal { get; set; }
    }
}
