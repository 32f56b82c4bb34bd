namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// An account's holdings.
    /// </summary>
    public class PortfolioAI1Response
    {
        public PortfStock[] portfStock { get; set; }
    }
}
