/*
 * Event callback signatures: each gets the sending DataFeedClient, and all but the connected
 * callback also get an argument object.
 */
namespace POST.DataSources
{
    public delegate void DataReceivedEventHandler(DataFeedClient sender, DataReceivedEventArgs arg);

    public delegate void ParseFailedEventHandler(DataFeedClient sender, ParseFailedEventArgs arg);

    public delegate void ClientConnectedEventHandler(DataFeedClient sender);

    public delegate void ClientDisconnectedEventHandler(DataFeedClient sender, ClientDisconnectedEventArgs arg);
}
