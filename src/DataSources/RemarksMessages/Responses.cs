namespace POST.DataSources.RemarksMessages.Responses
{
    /// <summary>The stock's notes; nothing reads them yet.</summary>
    public class RemarksResponse
    {
    }
}
