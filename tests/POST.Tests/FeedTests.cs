using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Host;
using POST.Models;
using POST.Server;
using POST.Stores;
using Xamarin.Forms;
using Xunit;

namespace POST.Tests;

/// <summary>The app's DataFeedClient against the feed server stand-in (or a test-played feed) on loopback ports.</summary>
public sealed class FeedTests : IDisposable
{
    readonly PostServer _server = PostServer.Start(0, 0);
    static DataFeedClient.StateManager Global => DataFeedClient.StateManager.Current;

    public FeedTests() => Headless.Init();

    public void Dispose()
    {
        // The global client is shared by all tests, so it is stopped before this test's server
        // goes away.
        Global.StopClient();
        Environment.SetEnvironmentVariable("POST_DATAFEED", null);
        _server.Dispose();
    }

    /// <summary>Waits until the condition, read on the main thread where the feed's handlers run, holds.</summary>
    static async Task Until(Func<bool> condition, int seconds = 30)
    {
        // The condition is checked before the deadline, so a condition that already holds returns
        // at once; after that it is polled every 50 ms, about 600 times over the default 30 s.
        for (var end = DateTime.Now.AddSeconds(seconds); !Headless.Run(condition); await Task.Delay(50))
            if (DateTime.Now > end) throw new TimeoutException();
    }

    /// <summary>A feed frame: strings as u16-length UTF-8, int as i32, long as i64, decimal as i64 times 10000.</summary>
    static byte[] Frame(MessageType type, params object[] fields)
    {
        // Writes v big-endian in size bytes and keeps only the low 8 bits of each shift: for
        // 0x0102 with size 2, it writes 0x01 and then 0x02.
        static IEnumerable<byte> Big(long v, int size) => Enumerable.Range(0, size).Select(i => (byte)(v >> 8 * (size - 1 - i)));
        // The type byte comes first. Any field that is not a string, decimal or long is cast to
        // int, so any other type throws InvalidCastException.
        var body = new List<byte> { (byte)type };
        foreach (var field in fields)
            body.AddRange(field switch
            {
                string s => Big(Encoding.UTF8.GetByteCount(s), 2).Concat(Encoding.UTF8.GetBytes(s)),
                decimal d => Big((long)(d * 10000), 8),
                long l => Big(l, 8),
                _ => Big((int)field, 4),
            });
        // The 2-byte prefix counts the type byte and the fields but not itself: type plus "BBCA"
        // is 1+2+4 = 7, which gives a 9-byte frame that starts 00 07.
        return Big(body.Count, 2).Concat(body).ToArray();
    }

    [Fact]
    public async Task GlobalClientSendsDesktopModeThenIndexSubscriptionAndStoresIndexQuotes()
    {
        // The test stands between the app and the server, reads the app's first requests, then joins the two.
        var tap = new TcpListener(IPAddress.Loopback, 0);
        tap.Start();
        // The global client is pointed at the tap, not at the server, so the test sees the
        // client's requests first.
        Environment.SetEnvironmentVariable("POST_DATAFEED", $"127.0.0.1:{((IPEndPoint)tap.LocalEndpoint).Port}");
        Global.StartClient();
        using var app = await tap.AcceptTcpClientAsync();
        tap.Stop();
        // Each request is framed as a length of 1 and a type byte. The six bytes must be
        // DesktopMode and then SubscribeAllIndexQuotes, in that order.
        var first = new byte[6];
        await app.GetStream().ReadExactlyAsync(first);
        Assert.Equal(new byte[] { 0, 1, (byte)RequestType.DesktopMode, 0, 1, (byte)RequestType.SubscribeAllIndexQuotes }, first);
        using var feed = new TcpClient("127.0.0.1", _server.Feed.Port);
        // The captured requests are replayed to the real feed, and only the feed-to-app direction
        // is copied from then on.
        await feed.GetStream().WriteAsync(first);
        _ = feed.GetStream().CopyToAsync(app.GetStream());

        // Waiting for every index and then for COMPOSITE's close to change shows that quotes keep
        // flowing, not just a first snapshot.
        await Until(() => Store.IndexByCode.GetState().Count == _server.Market.Indices.Count);
        var close = Headless.Run(() => Store.IndexByCode.GetState()["COMPOSITE"].OHLC.Close);
        await Until(() => Store.IndexByCode.GetState()["COMPOSITE"].OHLC.Close != close);
    }

    [Fact]
    public async Task StockInitFillsTheStockTableAndALaterOneKeepsIt()
    {
        Environment.SetEnvironmentVariable("POST_DATAFEED", _server.FeedEndpoint);
        Global.StartClient();
        await Until(() => Global.IsConnected);
        // The stock table is emptied so the counts below come from this server's init alone.
        Store.StockById.Init(new List<StockInitMessage>());
        async Task RequestInit()
        {
            // Backdating the last load lets a new request through at once, as after the 60 s wait.
            Global.State.StockInitRequestedOrReceived = DateTime.Now.AddMinutes(-2);
            // True means the request went out rather than being held back by the wait.
            Assert.True(await Headless.RunAsync(() => Global.RequestStockInitAsync()));
        }

        await RequestInit();
        await Until(() => Store.StockById.GetState().Count == 3 * 17); // on the RG, TN and NG boards
        Assert.Equal("Bank Central Asia Tbk", Store.StockById.GetState()[new StockId("BBCA", MarketType.RG)].Name);

        // The market's stock table is shared with the running simulation, so the new stock is
        // added under its lock.
        lock (_server.Market.Sync)
            _server.Market.Stocks["BBTN"] = new StockState { Code = "BBTN", Name = "Bank Tabungan Negara (Persero) Tbk", SharesPerLot = 100, TotalShares = 14034000000, Remarks = new string('-', 23), Previous = 1250 };
        await RequestInit();
        await Until(() => Store.StockById.GetState().ContainsKey(new StockId("BBTN", MarketType.RG)));
        // Exactly 54 (18 on each of the 3 boards) shows that the later init keeps the earlier 51
        // entries without counting them twice.
        Assert.Equal(3 * 18, Store.StockById.GetState().Count);
    }

    [Fact]
    public async Task PageClientSeesItsStockAndOrderBookMove()
    {
        var id = new StockId("BBCA", MarketType.RG);
        var init = Frame(MessageType.StockInit, "BBCA", "RG", "Bank Central Asia Tbk", 100L, 123275050000L, new string('-', 23), 9850);
        // Offset 2 and length minus 2 skip the frame's length prefix, so the message is parsed
        // from its type byte.
        Store.StockById.Init(new[] { new StockInitMessage(init, 2, init.Length - 2) });
        Store.OrderBook.Clear(id);
        // The factory builds a page-style client that subscribes to one stock's quote and order
        // book once connected, and feeds each message it receives into the stores.
        var page = new DataFeedClientStateManager<object>(new object(), _ =>
        {
            var client = new DataFeedClient("127.0.0.1", _server.Feed.Port);
            client.Connected += async sender =>
            {
                await sender.SendAsync(new SubscribeStockQuoteRequest(id));
                await sender.SendAsync(new SubscribeOrderBookRequest(id));
            };
            client.DataReceived += (sender, arg) =>
            {
                if (arg.Message is StockQuoteMessage quote) Store.StockById.UpdateQuotes(new[] { quote });
                if (arg.Message is OrderBookMessage level) Store.OrderBook.BatchUpdate(new[] { level });
            };
            Device.BeginInvokeOnMainThread(async () => await client.ConnectAsync());
            return client;
        });
        page.StartClient();
        var stock = Store.StockById.GetState()[id];
        string Book() => string.Join(" ", Store.OrderBook.GetState().Select(l => $"{l.Price.Value}:{l.BidVolume.Value}/{l.AskVolume.Value}"));

        // Waits for a first quote and a book of 20 levels.
        await Until(() => stock.Magnitudes != null && Store.OrderBook.GetState().Count == 20);
        // The frequency and the book text are captured, and then both must change; this shows live
        // updates, not only the first message.
        var (frequency, book) = Headless.Run(() => (stock.Magnitudes.Frequency, Book()));
        await Until(() => stock.Magnitudes.Frequency > frequency && stock.OHLC != null && Book() != book);
        page.StopClient();
    }

    /// <summary>A feed played by the test: a page-style client connects to it and the test writes raw bytes.</summary>
    sealed class FakeFeed : IDisposable
    {
        readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        /// <summary>
        /// Handlers add events on the client's side and the test takes them in order, so a late
        /// event is waited for rather than missed.
        /// </summary>
        readonly BlockingCollection<object> _events = new();
        DataFeedClient _client;
        public NetworkStream Stream;

        public static async Task<FakeFeed> Start()
        {
            var feed = new FakeFeed();
            feed._listener.Start();
            feed._client = new DataFeedClient("127.0.0.1", ((IPEndPoint)feed._listener.LocalEndpoint).Port);
            feed._client.DataReceived += (_, e) => feed._events.Add(e.Message);
            feed._client.ParseFailed += (_, e) => feed._events.Add(e);
            feed._client.Disconnected += (_, e) => feed._events.Add(e);
            Device.BeginInvokeOnMainThread(async () => await feed._client.ConnectAsync());
            // Stream is the server side of the accepted socket, so writes to it are what the
            // client parses.
            feed.Stream = (await feed._listener.AcceptTcpClientAsync()).GetStream();
            return feed;
        }

        /// <summary>
        /// Gives up after 10 s with TimeoutException when no event arrived.
        /// </summary>
        public object Next() => _events.TryTake(out var e, 10000) ? e : throw new TimeoutException();

        public void Dispose()
        {
            // The client is disposed on the main thread, where its connect was started.
            Device.BeginInvokeOnMainThread(_client.Dispose);
            Stream.Dispose();
            _listener.Stop();
        }
    }

    [Fact]
    public async Task AFrameSplitOverTwoWritesParses()
    {
        using var feed = await FakeFeed.Start();
        // The body is 1 + (2+9) + 5×8 + 3×8 = 76 bytes, so the frame is 78 bytes.
        var frame = Frame(MessageType.IndexQuote, "COMPOSITE", 7000M, 7010M, 7050M, 6990M, 7020.5M, 100L, 2000L, 30L);
        // The first 10 bytes are the prefix, the type and "COMP", cut off in the middle of the
        // code. The 200 ms pause lets the client read this part on its own, so it must buffer
        // until the rest arrives.
        await feed.Stream.WriteAsync(frame[..10]);
        await Task.Delay(200);
        await feed.Stream.WriteAsync(frame[10..]);

        var quote = Assert.IsType<IndexQuoteMessage>(feed.Next());
        Assert.Equal(7020.5M, quote.Last);
        // The long 30 comes back as decimal 30.
        Assert.Equal(30M, quote.Frequency);
    }

    [Fact]
    public async Task UnknownOrShortFramesRaiseParseFailedAndTheClientGoesOn()
    {
        using var feed = await FakeFeed.Start();
        // The frames sent are one with length 1 and type byte 200, a StockQuote that carries only
        // its code, and a valid IndexChartEnd. The first two must fail one by one and the third
        // must still parse, so the length prefix keeps the client in step.
        await feed.Stream.WriteAsync(new byte[] { 0, 1, 200 }.Concat(Frame(MessageType.StockQuote, "BBCA")).Concat(Frame(MessageType.IndexChartEnd, "COMPOSITE")).ToArray());

        Assert.IsType<ParseFailedEventArgs>(feed.Next());
        Assert.IsType<ParseFailedEventArgs>(feed.Next());
        Assert.Equal("COMPOSITE", Assert.IsType<IndexChartEndMessage>(feed.Next()).IndexCode);
    }

    [Fact]
    public async Task AFailedConnectEndsTheClientAndItsSendsReturnFalse()
    {
        // The listener is started only to get a free port and is stopped at once, so the connect
        // that follows finds nothing there.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = new DataFeedClient("127.0.0.1", port);
        await client.ConnectAsync();

        var send = client.SendAsync(new DesktopModeRequest());
        // The send must finish within 5 s, not hang on the failed connection.
        Assert.Same(send, await Task.WhenAny(send, Task.Delay(5000)));
        Assert.False(await send);
    }

    [Fact]
    public async Task TheServerClosingTheSocketRaisesDisconnected()
    {
        using var feed = await FakeFeed.Start();
        // Closing the server side of the socket must reach the client as a Disconnected event.
        feed.Stream.Socket.Close();

        Assert.IsType<ClientDisconnectedEventArgs>(feed.Next());
    }
}
