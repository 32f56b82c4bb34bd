/*
 * Holds one state object and at most one feed client. It creates the client through a supplied
 * factory when started, and disposes it when stopped or when found disconnected. Sends are
 * forwarded only while a connected client exists.
 */
using POST.DataSources.DataFeedRequests;
using System;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class DataFeedClientStateManager<TState>
        where TState : class
    {
        public TState State { get; }

        

        public bool IsConnected => _client?.IsConnected ?? false;

        

        public DataFeedClientStateManager(TState initialState, Func<TState, DataFeedClient> clientFactory)
        {
            State = initialState;

            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        }

        

        /// <summary>
        /// Returns true when a client exists after the call, and false if the factory threw. A
        /// client still connecting reports not connected, so a call in that window disposes it and
        /// builds another.
        /// </summary>
        public bool StartClient()
        {
            // Dispose lagged client if the client is already disconnected;
            if (_client is DataFeedClient client && !client.IsConnected)
            {
                client.Dispose();

                _client = null;
            }

            // Try to start new client
            if (_client == null)
            {
                try
                {
                    _client = _clientFactory(State);

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                // Do nothing if there are an existing and connected client
                return true;
            }
        }

        public void StopClient()
        {
            if (_client is DataFeedClient client)
            {
                client.Dispose();

                _client = null;
            }
        }

        

        /// <summary>
        /// Checks the connection first, so a send here returns false instead of waiting for a
        /// connect in progress.
        /// </summary>
        public async Task<bool> SendAsync<TRequest>(TRequest request)
            where TRequest : DataFeedRequestBase
        {
            return _client != null && _client.IsConnected && await _client.SendAsync(request);
        }

        

        private readonly Func<TState, DataFeedClient> _clientFactory;

        private DataFeedClient _client;
    }
}
