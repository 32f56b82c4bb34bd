namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// The trading server's answer to an operation: whether it succeeded and, if not, why.
    /// </summary>
    public class OperationResponse
    {
        public bool IsSuccessStatusMessage { get; set; }
        public string Message { get; set; }
    }
}
