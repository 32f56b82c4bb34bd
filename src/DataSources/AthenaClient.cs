namespace POST.DataSources
{
    /// <summary>
    /// The signed-in user's client for the trading server.
    /// </summary>
    public class AthenaClient
    {
        public string UserId { get; }

        public AthenaClient(string userId)
        {
            UserId = userId;
        }
    }
}
