namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// A successful login carries the session the client sends with each later call.
    /// </summary>
    public class LoginResponse : OperationResponse
    {
        public string SessionId { get; set; }
    }
}
