/*
 * Carries the SocketError that came with a client disconnection to event handlers.
 */
using System.Net.Sockets;

namespace POST.DataSources
{
    public class ClientDisconnectedEventArgs
    {
        public SocketError SocketError { get; }

        public ClientDisconnectedEventArgs(SocketError socketError)
        {
            SocketError = socketError;
        }
    }
}
