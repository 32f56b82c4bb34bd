/*
 * Names the three connection states of a data feed client.
 */
namespace POST.DataSources
{
    public enum DataFeedStatus
    {
        Unconnected,
        Connecting,
        Connected
    }
}
