namespace POST.DataSources.TaxReportMessages
{
    /// <summary>
    /// A request to e-mail a year's tax report: ReportType 0 lists transactions of OrderType 'S', 'B' or 'A'
    /// (sell, buy, all), 1 lists dividends. CustomerNo is the account id as a number.
    /// </summary>
    public class TaxReportMessageReq
    {
        public int CustomerNo { get; set; }
        public int ReportYear { get; set; }
        public int ReportType { get; set; }
        public char OrderType { get; set; }
    }
}
