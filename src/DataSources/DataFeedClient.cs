/*
 * Keeps a TCP connection to the market data feed, splits the byte stream into length-prefixed
 * packets, turns each packet into a typed message and raises it through DataReceived. The nested
 * StateManager is one shared instance that builds the client, sends the opening requests once
 * Connected fires, and routes received messages into the stores. Stock init chunks are gathered
 * until their end marker, quotes go through a throttled dispatcher, and the composite chart is
 * assembled from its chunks and then updated by live bars. Sends wait on a completion source that
 * connecting sets to true and disposing sets to false, so a request made before the link is up
 * waits instead of failing. A client serves one connection, because every end of the receive loop
 * disposes it and a new one must be created.
 */
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Models;
using POST.Stores;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace POST.DataSources
{
    public class DataFeedClient : IDisposable
    {
        #region State Managers

        /// <summary>
        /// Holds the progress of each multi-message load and the subscription choices. The static
        /// message handler reaches it through StateManager.Current, not through the client that
        /// raised the event.
        /// </summary>
        public class State
        {
            #region Stock Initialization

            /// <summary>
            /// Moves to Requested on a successful send, to Receiving on each chunk and to Received
            /// on the end marker. RequestStockInitAsync reads it together with the timestamp below
            /// to decide whether to ask again.
            /// </summary>
            public StockInitState StockInitState { get; set; }

            /// <summary>
            /// Time of the last state change. A null value counts as expired in every timed case of
            /// RequestStockInitAsync, so it leads to a fresh request.
            /// </summary>
            public DateTime? StockInitRequestedOrReceived { get; set; }

            /// <summary>
            /// Chunks gathered between the first StockInitMessage and the StockInitEndMessage. The
            /// list is cleared after it is handed to Store.StockById.Init.
            /// </summary>
            public List<StockInitMessage> StockInitMessages { get; } = new List<StockInitMessage>();

            #endregion



            #region Subscriptions

            /// <summary>
            /// When true, quote messages are passed on to the store, and SetSubscribedStocksAsync
            /// only records codes without sending requests.
            /// </summary>
            public bool SubscribedToAllStocks { get; set; }

            /// <summary>
            /// Codes subscribed one by one. SetSubscribedStocksAsync compares this set with the new
            /// one to find what to unsubscribe.
            /// </summary>
            public HashSet<string> SubscribedStocks { get; } = new HashSet<string>();

            #endregion



            #region Stock Quotes

            /// <summary>
            /// The lambda receives a sequence of quote messages and applies all of them to
            /// Store.StockById in a single UpdateQuotes call. The two intervals are the
            /// dispatcher's timing settings.
            /// </summary>
            public ThrottledDispatcher<IReadOnlyDictionary<StockId, Stock>, StockQuoteMessage> StockQuotesThrottledDispatcher { get; }
                = new ThrottledDispatcher<IReadOnlyDictionary<StockId, Stock>, StockQuoteMessage>(
                    Store.StockById,
                    (messages) => Store.StockById.UpdateQuotes(messages.ToList()),
                    TimeSpan.FromMilliseconds(250),
                    TimeSpan.FromMilliseconds(500));

            #endregion



            #region Broker Quotes

            public List<BrokerInitMessage> BrokerInitMessages { get; } = new List<BrokerInitMessage>();

            #endregion

            #region Composite Chart
            public CompositeChartInitState CompositeChartInitState { get; set; }

            /// <summary>
            /// Composite chart bars held until a StockChartEndMessage for COMPOSITE arrives.
            /// </summary>
            public List<StockChartMessage> CompositeChartMessages { get; } = new List<StockChartMessage>();
            #endregion
        }

        /// <summary>
        /// Single instance (see Current) that owns the State and the factory used to build each new
        /// client. Its request methods go through the base SendAsync, which returns false when no
        /// connected client exists.
        /// </summary>
        public class StateManager : DataFeedClientStateManager<State>
        {
            #region State

            private StateManager() : base(new State(), CreateClient)
            {
            }

            /// <summary>
            /// Builds a client, wires its handlers and starts connecting on the main thread. It
            /// returns at once, before the connection exists, so StartClient reports success even
            /// if the connect fails later.
            /// </summary>
            private static DataFeedClient CreateClient(State state)
            {
                DataFeedClient client = new DataFeedClient();

                client.Connected += async (sender) =>
                {
                    #region Subscribe to all index quotes

                    // This handler runs after ConnectAsync has marked the connection ready, so
                    // these sends do not wait. The second send starts only after the first has
                    // been written.
                    await sender.SendAsync(new DesktopModeRequest());
                    await sender.SendAsync(new SubscribeAllIndexQuotesRequest());

                    #endregion
                };

                #region Handle received messages

                client.DataReceived += Client_DataReceived;

                #endregion

                // ConnectAsync goes on to run the receive loop for the life of the connection, so
                // the awaited task ends only when the client disconnects.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await client.ConnectAsync();
                });

                return client;
            }

            #endregion



            #region File-Specific Method

            /// <summary>
            /// Runs inside the receive loop while the shared packet buffer is held, so slow work
            /// here delays the next read. Exceptions thrown here are caught in HandlePacket and
            /// reported as ParseFailed. Message types without a case are ignored.
            /// </summary>
            private static void Client_DataReceived(DataFeedClient client, DataReceivedEventArgs arg)
            {
                switch (arg.Message)
                {
                    #region Stock Initialization & Quotes

                    // Every init message is collected, because Init replaces the whole table. Each
                    // message refreshes the timestamp, and the Receiving timeout is measured from
                    // the last chunk.
                    case StockInitMessage message:
                        Current.State.StockInitState = StockInitState.Receiving;
                        Current.State.StockInitRequestedOrReceived = DateTime.Now;

                        Current.State.StockInitMessages.Add(message);

                        break;
                    // With no collected chunks, an end marker matches no case and is ignored, so
                    // Init is never called with an empty list.
                    case StockInitEndMessage _ when Current.State.StockInitMessages.Any():

                        Current.State.StockInitState = StockInitState.Received;
                        Current.State.StockInitRequestedOrReceived = DateTime.Now;

                        Store.StockById.Init(Current.State.StockInitMessages);

                        Current.State.StockInitMessages.Clear();

                        break;
                    // Quote messages reach the dispatcher only while subscribed to all stocks;
                    // with that flag off they match no case.
                    case StockQuoteMessage message when Current.State.SubscribedToAllStocks:
                        Current.State.StockQuotesThrottledDispatcher.Dispatch(message);
                        break;

                    #endregion



                    #region Index Quotes

                    case IndexQuoteMessage message:
                        Store.IndexByCode.Dispatch(message);

                        break;

                    #endregion



                    #region Composite

                    case StockChartMessage stkchart:
                        // Chart messages for other codes are dropped; only COMPOSITE chunks are
                        // kept.
                        if (stkchart.StockCode == "COMPOSITE")
                        {
                            Current.State.CompositeChartMessages.Add(stkchart);
                        }
                        break;
                    case StockChartEndMessage stkchartEnd:
                        if (stkchartEnd.StockCode == "COMPOSITE")
                        {
                            var chart = new IndexChart("COMPOSITE", IndexChartTimeUnit.Minute);

                            // Keeps only bars on the same calendar day as the last chunk received.
                            // With chunks from yesterday 15:59 and today 09:00 and 09:01, the
                            // chart gets the two from today. On an empty list the predicate never
                            // runs and an empty chart is set.
                            foreach (StockChartMessage msg in Current.State.CompositeChartMessages.Where(message => message.Time.Date == Current.State.CompositeChartMessages.Last().Time.Date))
                            {
                                chart.Add(new IndexChartTuple(msg.Time, msg.Open, msg.High, msg.Low, msg.Close, msg.Volume));
                            }
                            Store.CompositeChart.Set(chart);
                            // Cleared so that the next load of the chart starts from nothing.
                            Current.State.CompositeChartMessages.Clear();
                        }
                        break;
                    // After the initial chart is set, live bars for COMPOSITE update it one tuple
                    // at a time.
                    case IndexChartMessage indexChart when indexChart.IndexCode == "COMPOSITE":
                        Store.CompositeChart.UpdateWithChartTuple(new IndexChartTuple(indexChart.Time, indexChart.Open, indexChart.High, indexChart.Low, indexChart.Close, indexChart.Volume));
                        break;
                    #endregion

                    #region Broker Info

                    // Broker records go straight to the store; BrokerInitEndMessage has no case
                    // here.
                    case BrokerInitMessage message:
                        Store.BrokerById.Dispatch(message);

                        break;

                    #endregion
                }
            }

            #endregion

            #region Initialization

            /// <summary>
            /// Sends a StockInitRequest unless one is already in flight or recent, and returns true
            /// only when a request was written. A stalled state expires: Requested after 5 s,
            /// Receiving 10 s after the last chunk, Received after 60 s. Example: Received at
            /// 10:00:00, a call at 10:00:30 returns false, and a call at 10:01:01 sends again.
            /// </summary>
            public async Task<bool> RequestStockInitAsync()
            {
                switch (State.StockInitState)
                {
                    case StockInitState.NotRequested:
                        if (await SendAsync(new StockInitRequest()))
                        {
                            // The state moves to Requested only when the send succeeded. A failed
                            // send leaves the old state and timestamp in place, so a later call
                            // tries again.
                            State.StockInitState = StockInitState.Requested;
                            State.StockInitRequestedOrReceived = DateTime.Now;

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    // goto case re-enters the NotRequested branch to send a new request.
                    case StockInitState.Requested when !(State.StockInitRequestedOrReceived is DateTime) || (DateTime.Now - State.StockInitRequestedOrReceived.Value).TotalSeconds > 5:
                        goto case StockInitState.NotRequested;
                    case StockInitState.Requested:
                        return false;
                    case StockInitState.Receiving when !(State.StockInitRequestedOrReceived is DateTime) || (DateTime.Now - State.StockInitRequestedOrReceived.Value).TotalSeconds > 10:
                        goto case StockInitState.NotRequested;
                    case StockInitState.Receiving:
                        return false;
                    case StockInitState.Received when !(State.StockInitRequestedOrReceived is DateTime) || (DateTime.Now - State.StockInitRequestedOrReceived.Value).TotalSeconds > 60:
                        goto case StockInitState.NotRequested;
                    case StockInitState.Received:
                        return false;
                    default:
                        return false;
                }
            }

            #endregion

            #region Subscribe

            /// <summary>
            /// Makes the per-stock subscriptions match stockCodes, always on the RG market.
            /// Example: with current {A, B} and new {B, C}, subscribe requests go for B and C (B is
            /// sent again), an unsubscribe goes for A, and the set ends as {B, C}. The set is
            /// updated even when a send fails; the result is false if any send failed.
            /// </summary>
            public async Task<bool> SetSubscribedStocksAsync(ISet<string> stockCodes)
            {
                // With all stocks already streaming, no requests are sent. Only the local set is
                // replaced, and the result is true.
                if (State.SubscribedToAllStocks)
                {
                    State.SubscribedStocks.Clear();

                    foreach (string stockCode in stockCodes)
                    {
                        State.SubscribedStocks.Add(stockCode);
                    }

                    return true;
                }
                else
                {
                    bool failed = false;

                    foreach (string stockCode in stockCodes)
                    {
                        State.SubscribedStocks.Add(stockCode);

                        if (!await SendAsync(new SubscribeStockQuoteRequest(new StockId(stockCode, MarketType.RG))))
                        {
                            failed = true;
                        }
                    }

                    // ToList takes a snapshot, because the loop removes items from the same set
                    // that Except is reading.
                    foreach (string stockCode in State.SubscribedStocks.Except(stockCodes).ToList())
                    {
                        State.SubscribedStocks.Remove(stockCode);

                        if (!await SendAsync(new UnsubscribeStockQuoteRequest(new StockId(stockCode, MarketType.RG))))
                        {
                            failed = true;
                        }
                    }

                    return !failed;
                }
            }

            /// <summary>
            /// The flag changes before the send and stays changed even if the send returns false.
            /// </summary>
            public Task<bool> SubscribeToAllStocksAsync(bool subscribeToAllStocks)
            {
                if (subscribeToAllStocks)
                {
                    State.SubscribedToAllStocks = true;

                    return SendAsync(new SubscribeAllStockQuotesRequest());
                }
                else
                {
                    State.SubscribedToAllStocks = false;

                    return SendAsync(new UnsubscribeAllStockQuotesRequest());
                }
            }

            /// <summary>
            /// Asks for the broker list only while the broker store is empty. It returns void, so
            /// callers cannot wait for the send or see its result.
            /// </summary>
            public async void BrokerInitRequestAsync()
            {
                if (!Store.BrokerById.GetState().Any())
                {
                    await SendAsync(new BrokerInitRequest());
                }
            }

            /// <summary>
            /// The live subscription is sent only after the chart init request was written. The
            /// result is false if either send fails.
            /// </summary>
            public async Task<bool> SubscribeCompositeChartAsync()
            {
                bool success = await SendAsync(new IndexChartInitRequest("COMPOSITE", IndexChartTimeUnit.Minute));
                if (success)
                {
                    success = await SendAsync(new SubscribeIndexChartQuoteRequest("COMPOSITE"));
                }
                return success;
            }

            public async Task<bool> UnsubscribeCompositeChartAsync()
            {
                return await SendAsync(new UnsubscribeIndexChartQuoteRequest("COMPOSITE"));
            }

            #endregion

            /// <summary>
            /// The private constructor keeps this the only instance, used both by the static
            /// message handler and by callers.
            /// </summary>
            public static readonly StateManager Current = new StateManager();
        }

        public enum CompositeChartInitState
        {
            NotRequested = 0,
            Requested = 1,
            Received = 2,
        }

        public enum StockInitState
        {
            NotRequested = 0,
            Requested = 1,
            Receiving = 2,
            Received = 3,
        }

        #endregion



        /// <summary>
        /// Fallback values passed to ServerAddress by the parameterless constructor.
        /// </summary>
        public const string DEFAULT_HOST = "datafeed.example";

        public const int DEFAULT_PORT = 1235;



        public string Host { get; }

        public int Port { get; }



        /// <summary>
        /// Raised on the receive loop, once for each parsed packet, while the shared buffer is
        /// held.
        /// </summary>
        public event DataReceivedEventHandler DataReceived;

        /// <summary>
        /// Raised with the packet size and a text when the type is unknown, or when parsing or a
        /// DataReceived handler throws.
        /// </summary>
        public event ParseFailedEventHandler ParseFailed;



        /// <summary>
        /// Raised after the connection is marked ready, so handlers may send at once.
        /// </summary>
        public event ClientConnectedEventHandler Connected;

        /// <summary>
        /// Raised for socket errors, a stream closed by the server and cancellation. It is not
        /// raised for ObjectDisposedException or other exceptions, which end the loop without an
        /// event.
        /// </summary>
        public event ClientDisconnectedEventHandler Disconnected;



        /// <summary>
        /// False before ConnectAsync has created the TcpClient and after Dispose has set it to
        /// null.
        /// </summary>
        public bool IsConnected => _tcpClient?.Connected ?? false;



        public DataFeedClient()
        {
            Host = ServerAddress.DataFeedHost(DEFAULT_HOST);
            Port = ServerAddress.DataFeedPort(DEFAULT_PORT);
        }

        public DataFeedClient(string host, int port)
        {
            Host = host ?? throw new ArgumentNullException(nameof(host));
            Port = port;
        }



        #region Send Methods

        /// <summary>
        /// Awaits the connection source first, so a send issued while connecting waits until
        /// ConnectAsync sets true or Dispose sets false. Returns false when disposed, not
        /// connected, or when the write throws; a null request throws instead.
        /// </summary>
        public async Task<bool> SendAsync<TRequest>(TRequest request)
            where TRequest : DataFeedRequestBase
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!_disposedValue && _clientConnectedSource is TaskCompletionSource<bool> source && await source.Task && _tcpClient is TcpClient client && client.Connected)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    // The request turns itself into bytes, and they are written as they are, with
                    // no length prefix added here.
                    byte[] messageBytes = request.ToBinary();
                    await stream.WriteAsync(messageBytes, 0, messageBytes.Length);

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Connect Methods

        /// <summary>
        /// Connects and then stays in the receive loop until the connection ends, so the returned
        /// task completes only on disconnect. Each packet is a two-byte big-endian length followed
        /// by that many bytes. Every way out ends in Dispose.
        /// </summary>
        public async Task ConnectAsync()
        {
            // A fresh source for each attempt; SendAsync waits on it until it is completed.
            _clientConnectedSource = new TaskCompletionSource<bool>();

            try
            {
                // The lookup and connect are awaited, so the calling (UI) thread is not held. A
                // failure throws SocketException, which the outer catch turns into Disconnected.
                _tcpClient = new TcpClient();
                await _tcpClient.ConnectAsync(Host, Port);

                _tcpClient.ReceiveBufferSize = BUFFER_SIZE;

                // The length prefix is read into this per-connection array before the shared
                // buffer is taken.
                byte[] packetSizeBuffer = new byte[2];

                if (_tcpClient != null && _tcpClient.Connected)
                {
                    // Set before Connected fires, so sends from Connected handlers pass the wait
                    // in SendAsync at once.
                    _clientConnectedSource.SetResult(true);

                    Connected?.Invoke(this);

                    try
                    {
                        using (NetworkStream networkStream = _tcpClient.GetStream())
                        {
                            while (!_disposedValue && _tcpClient is TcpClient tcpClient && tcpClient.Connected)
                            {
                                await ReadExactlyAsync(networkStream, packetSizeBuffer, 2);

                                // BUFFER is static and shared by every client. The semaphore lets
                                // only one loop fill and parse it at a time, and HandlePacket with
                                // its DataReceived handlers runs before the release.
                                await BUFFER_SEMAPHORE.WaitAsync();

                                try
                                {
                                    // Big-endian length: the bytes 0x01 and 0x2C give 256 + 44 =
                                    // 300. The largest value, 65,535, fits within BUFFER_SIZE.
                                    int packetSize = ((int)packetSizeBuffer[0] << 8) | packetSizeBuffer[1];

                                    await ReadExactlyAsync(networkStream, BUFFER, packetSize);

                                    // The packet always starts at offset 0 of the shared buffer.
                                    HandlePacket(0, packetSize);
                                }
                                finally
                                {
                                    BUFFER_SEMAPHORE.Release();
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        Disconnected?.Invoke(this, new ClientDisconnectedEventArgs(SocketError.Disconnecting));
                    }
                    catch (ObjectDisposedException)
                    {

                    }
                    catch (SocketException exception)
                    {
                        Disconnected?.Invoke(this, new ClientDisconnectedEventArgs(exception.SocketErrorCode));
                    }
                    catch (IOException)
                    {
                        // ReadExactlyAsync throws IOException when the server closes the stream,
                        // so a normal close is reported as ConnectionReset.
                        Disconnected?.Invoke(this, new ClientDisconnectedEventArgs(SocketError.ConnectionReset));
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        // Runs on every exit from the loop, including the catches that raise no
                        // event.
                        Dispose();
                    }
                }
                else
                {
                    // The connection did not come up, so the source is failed with NotConnected
                    // instead of completed with false.
                    _clientConnectedSource.SetException(new SocketException((int)SocketError.NotConnected));
                }
            }
            catch (SocketException exception)
            {
                // Failures while connecting land here and are reported with the socket's error
                // code.
                Disconnected?.Invoke(this, new ClientDisconnectedEventArgs(exception.SocketErrorCode));
                Dispose();
            }
            catch (Exception)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Reads until count bytes have come, however the stream splits them. A stream closed by
        /// the server throws IOException, which ends the receive loop with Disconnected.
        /// </summary>
        private static async Task ReadExactlyAsync(NetworkStream stream, byte[] buffer, int count)
        {
            for (int read = 0; read < count;)
            {
                int n = await stream.ReadAsync(buffer, read, count - read);
                if (n == 0) throw new IOException("Connection closed by the server.");
                read += n;
            }
        }
        #endregion

        /// <summary>
        /// The first byte of the packet is the message type. Each message constructor gets the
        /// whole buffer with offset and size, so it sees the type byte too. Handlers run inside the
        /// try, so an exception from a subscriber is reported as ParseFailed and the loop keeps
        /// reading.
        /// </summary>
        private void HandlePacket(int offset, int size)
        {
            MessageType messageType = (MessageType)BUFFER[offset];

            try
            {
                switch (messageType)
                {
                    case MessageType.StockInit:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockInitMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.StockInitEnd:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockInitEndMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.StockChart:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockChartMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.StockChartEnd:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockChartEndMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.RegionalIndex:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new RegionalIndexMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.RegionalIndexEnd:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new RegionalIndexEndMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.Currency:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new CurrencyMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.CurrencyEnd:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new CurrencyEndMessage(BUFFER, offset, size)));
                        break;
                    // These types are read off the wire and dropped without an event.
                    case MessageType.NewsList:
                    case MessageType.NewsListEnd:
                    case MessageType.NewsDetails:
                    case MessageType.Fundamental:
                    case MessageType.String:
                    case MessageType.Transaction:
                    case MessageType.BrokerSummary:
                    case MessageType.BrokerDetail:
                        break;
                    case MessageType.RunningTrade:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new RunningTradeMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.Broker:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new BrokerInitMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.BrokerEnd:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new BrokerInitEndMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.BrokerQuote:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new BrokerQuoteMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.StockQuote:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockQuoteMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.IndexQuote:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new IndexQuoteMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.OrderBook:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new OrderBookMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.TradeBook:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new TradeBookMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.ServerRequestPing:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new ServerRequestPingMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.ServerResponsePing:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new ServerResponsePingMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.StockSummary:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockSummaryMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.StockAdvertisement:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new StockAdvertisementMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.OrderTracking:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new OrderTrackingMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.IndexChart:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new IndexChartMessage(BUFFER, offset, size)));
                        break;
                    case MessageType.IndexChartEnd:
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(new IndexChartEndMessage(BUFFER, offset, size)));
                        break;
                    default:
                        // Unknown types are reported but do not stop the loop.
                        ParseFailed?.Invoke(this, new ParseFailedEventArgs(size, $"Unknown message type: {messageType}"));

                        break;
                }
            }
            catch (Exception exception)
            {
                ParseFailed?.Invoke(this, new ParseFailedEventArgs(size, exception.Message));
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Closes the socket, which makes a pending read in the receive loop throw. It then
        /// completes the current connection source with false, so waiting sends return false. Only
        /// the first call does anything.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    #region Dispose TCP Client

                    if (_tcpClient is TcpClient tcpClient)
                    {
                        tcpClient.Close();

                        _tcpClient = null;
                    }

                    #endregion



                    #region Cancel Source(s)

                    var source = _clientConnectedSource;
                    // The old source is completed after it has been replaced. TrySetResult is used
                    // because ConnectAsync may already have completed it.
                    _clientConnectedSource = new TaskCompletionSource<bool>();

                    source?.TrySetResult(false);

                    #endregion



                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Also used as the socket's receive buffer size.
        /// </summary>
        private const int BUFFER_SIZE = 100_000;

        /// <summary>
        /// One buffer for all instances, guarded by BUFFER_SEMAPHORE.
        /// </summary>
        private static readonly byte[] BUFFER = new byte[BUFFER_SIZE];

        private static readonly SemaphoreSlim BUFFER_SEMAPHORE = new SemaphoreSlim(1, 1);

        #region Private Fields

        private TcpClient _tcpClient;

        /// <summary>
        /// Completed with true when connected and with false by Dispose. It is replaced on each
        /// ConnectAsync and each Dispose.
        /// </summary>
        private TaskCompletionSource<bool> _clientConnectedSource;

        private bool _disposedValue = false; // To detect redundant calls

        #endregion
    }
}
