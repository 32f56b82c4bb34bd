// Stand-in for the data feed server (datafeed.example:1235): the app's binary TCP protocol on loopback.
// Frames both ways: [u16 big-endian body length][type byte][fields]. The layouts are written at the top of each
// class in src/DataSources/DataFeedMessages and DataFeedRequests; the type numbers are copied below.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace POST.Server;

public sealed class FeedServer : IDisposable
{
    enum Msg : byte
    {
        StockInit = 1, StockInitEnd = 2, StockQuote = 3, IndexQuote = 4, Broker = 5, BrokerEnd = 6, BrokerQuote = 7, OrderBook = 8,
        RunningTrade = 10, StockChart = 11, StockChartEnd = 12, IndexChart = 13, RegionalIndex = 15, RegionalIndexEnd = 16,
        Currency = 17, CurrencyEnd = 18, StockSummary = 19, OrderTracking = 20, StockAdvertisement = 21,
    }

    enum Req : byte
    {
        DesktopMode = 1, SubscribeAllIndexQuotes = 2, StockInit = 3, SubscribeStockQuote = 4, UnsubscribeStockQuote = 5,
        SubscribeAllStockQuotes = 6, UnsubscribeAllStockQuotes = 7, BrokerInit = 8, IndexChartInit = 9,
        SubscribeIndexChartQuote = 10, UnsubscribeIndexChartQuote = 11, SubscribeOrderBook = 12,
        SubscribeRunningTrade = 13, CurrencyInit = 14, RegionalIndexInit = 15, SubscribeStockSummary = 16, StockChartInit = 17,
        SubscribeStockAdvertisement = 18, SubscribeOrderTracking = 19,
    }

    /// <summary>What one connection asked for.</summary>
    sealed class Connection
    {
        public TcpClient Client;
        public bool AllIndices, AllStocks, Brokers, RunningTrade;
        public readonly HashSet<string> Stocks = new(), Books = new(), Summaries = new(), IndexCharts = new(), Adverts = new();
        public readonly Dictionary<string, string> Charts = new();   // stock code: time unit of its live bars
        public readonly HashSet<string> Trackings = new(), SentTracking = new();   // tracking codes; the rows sent of them

        public void Send(IEnumerable<byte[]> frames)
        {
            lock (this)
                foreach (var frame in frames) Client.GetStream().Write(frame);
        }
    }

    /// <summary>Builds one frame.</summary>
    sealed class Frame
    {
        readonly List<byte> _bytes;
        public Frame(Msg type) => _bytes = new() { 0, 0, (byte)type };
        public Frame Byte(int v) { _bytes.Add((byte)v); return this; }
        public Frame I32(decimal v) => Big((long)v, 4);
        public Frame I64(decimal v) => Big((long)v, 8);
        public Frame Dec(decimal v) => Big((long)Math.Round(v * 10000), 8);
        public Frame Time(DateTime t) => Str(t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        public Frame Str(string s)
        {
            var b = Encoding.UTF8.GetBytes(s ?? "");
            Big(b.Length, 2);
            _bytes.AddRange(b);
            return this;
        }
        Frame Big(long v, int size)
        {
            for (int i = size - 1; i >= 0; i--) _bytes.Add((byte)(v >> (8 * i)));
            return this;
        }
        public static implicit operator byte[](Frame f)
        {
            var a = f._bytes.ToArray();
            (a[0], a[1]) = ((byte)((a.Length - 2) >> 8), (byte)(a.Length - 2));
            return a;
        }
    }

    readonly Market _market;
    readonly TcpListener _listener;
    readonly List<Connection> _connections = new();
    readonly Dictionary<string, HashSet<(string Side, decimal Price)>> _sentBooks = new();
    public int Port { get; }

    public FeedServer(Market market, int port)
    {
        _market = market;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    public void Start()
    {
        _market.Traded += OnTraded;
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch { return; }
                var connection = new Connection { Client = client };
                client.SendTimeout = 5000;
                lock (_connections) _connections.Add(connection);
                _ = Task.Run(() => Serve(connection));
            }
        });
    }

    public void Dispose()
    {
        _market.Traded -= OnTraded;
        _listener.Stop();
        lock (_connections)
            foreach (var c in _connections) c.Client.Dispose();
    }

    void Serve(Connection connection)
    {
        try
        {
            var stream = connection.Client.GetStream();
            var header = new byte[2];
            while (true)
            {
                stream.ReadExactly(header);
                var body = new byte[header[0] << 8 | header[1]];
                stream.ReadExactly(body);
                var fields = new List<string>();
                for (int i = 1; i + 2 <= body.Length; i += 2 + (body[i] << 8 | body[i + 1]))
                    fields.Add(Encoding.UTF8.GetString(body, i + 2, body[i] << 8 | body[i + 1]));
                lock (_market.Sync) connection.Send(Answer(connection, (Req)body[0], fields));
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { }
        finally
        {
            lock (_connections) _connections.Remove(connection);
            connection.Client.Dispose();
        }
    }

    /// <summary>Records the subscription and returns what is due now. Called under the market's lock.</summary>
    List<byte[]> Answer(Connection c, Req request, List<string> f)
    {
        var frames = new List<byte[]>();
        StockState stock = f.Count >= 2 && _market.Stocks.TryGetValue(f[0], out var s) && s.Board == f[1] ? s : null;
        switch (request)
        {
            case Req.SubscribeAllIndexQuotes:
                c.AllIndices = true;
                frames.AddRange(_market.Indices.Values.Select(IndexQuote));
                break;
            // Like an exchange's list, each stock on every board; quotes and trades are on its own board.
            case Req.StockInit:
                foreach (var board in new[] { "RG", "TN", "NG" })
                    foreach (var st in _market.Stocks.Values)
                        frames.Add(new Frame(Msg.StockInit).Str(st.Code).Str(board).Str(st.Name).I64(st.SharesPerLot).I64(st.TotalShares).Str(st.Remarks).I32(st.Previous));
                frames.Add(new Frame(Msg.StockInitEnd));
                break;
            case Req.SubscribeAllStockQuotes:
                c.AllStocks = true;
                frames.AddRange(_market.Stocks.Values.Select(StockQuote));
                break;
            case Req.UnsubscribeAllStockQuotes:
                c.AllStocks = false;
                break;
            case Req.SubscribeStockQuote when stock != null:
                c.Stocks.Add(stock.Code);
                frames.Add(StockQuote(stock));
                break;
            case Req.UnsubscribeStockQuote when stock != null:
                c.Stocks.Remove(stock.Code);
                break;
            case Req.SubscribeOrderBook when stock != null:
                c.Books.Add(stock.Code);
                frames.AddRange(Book(stock, null));
                break;
            case Req.SubscribeStockSummary when stock != null:
                c.Summaries.Add(stock.Code);
                frames.AddRange(stock.BrokerFlows.Keys.Select(b => Summary(stock, b)));
                break;
            case Req.StockChartInit when stock != null && f.Count == 3:
                c.Charts[stock.Code] = f[2];
                frames.AddRange((f[2] == "Day" ? stock.DayBars : stock.MinuteBars).Select(b => Chart(Msg.StockChart, stock.Code, b)));
                frames.Add(new Frame(Msg.StockChartEnd).Str(stock.Code));
                break;
            case Req.SubscribeStockAdvertisement when stock != null:
                c.Adverts.Add(stock.Code);
                frames.AddRange(Adverts(stock));
                break;
            case Req.SubscribeOrderTracking when f.Count == 1:
                c.Trackings.Add(f[0]);
                frames.AddRange(Tracking(c, f[0]));
                break;
            case Req.BrokerInit:
                c.Brokers = true;
                foreach (var b in _market.Brokers.Values)
                    frames.Add(new Frame(Msg.Broker).Str(b.Code).Str("RG").Str(b.Name).I32(b.Type));
                frames.Add(new Frame(Msg.BrokerEnd));
                break;
            case Req.IndexChartInit when f.Count == 2 && _market.Indices.TryGetValue(f[0], out var index):
                frames.AddRange(Bucket(index.MinuteBars, f[1]).Select(b => Chart(Msg.StockChart, index.Code, b)));
                frames.Add(new Frame(Msg.StockChartEnd).Str(index.Code));
                break;
            case Req.SubscribeIndexChartQuote when f.Count == 1:
                c.IndexCharts.Add(f[0]);
                break;
            case Req.UnsubscribeIndexChartQuote when f.Count == 1:
                c.IndexCharts.Remove(f[0]);
                break;
            case Req.SubscribeRunningTrade:
                c.RunningTrade = true;
                break;
            case Req.CurrencyInit:
                foreach (var x in _market.Currencies.Values)
                    frames.Add(new Frame(Msg.Currency).Str(x.Code).Str(x.Type).Dec(x.Bid).Dec(x.Ask).Dec(x.Last).Time(x.Date));
                frames.Add(new Frame(Msg.CurrencyEnd));
                break;
            case Req.RegionalIndexInit:
                foreach (var r in _market.RegionalIndices.Values)
                    frames.Add(new Frame(Msg.RegionalIndex).Str(r.Code).Str(r.Region).Dec(r.Previous).Dec(r.Open).Dec(r.High).Dec(r.Low).Dec(r.Last).I64(r.Volume));
                frames.Add(new Frame(Msg.RegionalIndexEnd));
                break;
        }
        return frames;
    }

    /// <summary>Pushes what each connection subscribed to after a trade.</summary>
    void OnTraded(TradeRecord trade)
    {
        Connection[] connections;
        lock (_connections) connections = _connections.ToArray();
        lock (_market.Sync)
        {
            var stock = _market.Stocks[trade.StockCode];
            byte[] quote = StockQuote(stock);
            var indices = _market.Indices.Values.Where(i => i.SectorId == 0 || i.SectorId == stock.SectorId).Select(IndexQuote).ToList();
            var book = Book(stock, _sentBooks.GetValueOrDefault(stock.Code));
            _sentBooks[stock.Code] = stock.Bids.Keys.Select(p => ("Bid", p)).Concat(stock.Offers.Keys.Select(p => ("Offer", p))).ToHashSet();
            byte[] running = new Frame(Msg.RunningTrade).Str(trade.StockCode).Byte(0).Str(trade.Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture)).Str(trade.Board).I32(trade.Previous).I32(trade.Price)
                .I64(trade.Lots).Str(trade.BuyerCode).Str(trade.BuyerType).Str(trade.SellerCode).Str(trade.SellerType).Str("");
            var summaries = new[] { Summary(stock, trade.BuyerCode), Summary(stock, trade.SellerCode) };
            var adverts = Adverts(stock);
            var brokerQuotes = new[] { trade.BuyerCode, trade.SellerCode }.Select(b => _market.Brokers[b])
                .SelectMany(b => new[] { "RG", "ALL" }.Select(m => (byte[])new Frame(Msg.BrokerQuote).Str(b.Code).Str(m)
                    .I64(b.Flow.BuyFrequency).I64(b.Flow.BuyVolume).I64(b.Flow.BuyValue).I64(b.Flow.SellFrequency).I64(b.Flow.SellVolume).I64(b.Flow.SellValue))).ToList();
            foreach (var c in connections)
            {
                var frames = new List<byte[]>();
                if (c.AllStocks || c.Stocks.Contains(stock.Code)) frames.Add(quote);
                if (c.AllIndices) frames.AddRange(indices);
                if (c.Books.Contains(stock.Code)) frames.AddRange(book);
                if (c.RunningTrade) frames.Add(running);
                if (c.Summaries.Contains(stock.Code)) frames.AddRange(summaries);
                if (c.Adverts.Contains(stock.Code)) frames.AddRange(adverts);
                if (c.Charts.TryGetValue(stock.Code, out var unit)) frames.Add(Chart(Msg.StockChart, stock.Code, (unit == "Day" ? stock.DayBars : stock.MinuteBars)[^1]));
                if (c.Brokers) frames.AddRange(brokerQuotes);
                foreach (var code in c.Trackings) frames.AddRange(Tracking(c, code));
                foreach (var code in c.IndexCharts)
                    if (_market.Indices.TryGetValue(code, out var index) && index.MinuteBars.Count > 0)
                        frames.Add(Chart(Msg.IndexChart, index.Code, index.MinuteBars[^1]));
                if (frames.Count == 0) continue;
                try { c.Send(frames); }
                catch { c.Client.Dispose(); }
            }
        }
    }

    byte[] StockQuote(StockState s)
    {
        decimal bid = s.Bids.Count > 0 ? s.Bids.Keys.Max() : 0, offer = s.Offers.Count > 0 ? s.Offers.Keys.Min() : 0;
        return new Frame(Msg.StockQuote).Str(s.Code).Str(s.Board).I32(s.Previous).I32(s.Open).I32(s.High).I32(s.Low).I32(s.Last)
            .I64(s.Volume).I64(s.Value).I32(s.Frequency)
            .I64(s.Foreign.SellVolume).I64(s.Foreign.SellValue).I64(s.Foreign.BuyVolume).I64(s.Foreign.BuyValue)
            .I64(s.Foreign.SellFrequency).I64(s.Foreign.BuyFrequency)
            .I32(bid).I64(bid > 0 ? s.Bids[bid].Volume : 0).I32(offer).I64(offer > 0 ? s.Offers[offer].Volume : 0).I64(s.LastLots * s.SharesPerLot)
            .I64(s.Domestic.BuyFrequency).I64(s.Domestic.BuyValue).I64(s.Domestic.BuyVolume)
            .I64(s.Domestic.SellFrequency).I64(s.Domestic.SellValue).I64(s.Domestic.SellVolume);
    }

    static byte[] IndexQuote(IndexState i) =>
        new Frame(Msg.IndexQuote).Str(i.Code).Dec(i.Previous).Dec(i.Open).Dec(i.High).Dec(i.Low).Dec(i.Last).I64(i.Volume).I64(i.Value).I64(i.Frequency);

    /// <summary>Every level of the stock's book, and a zero-volume level for each one sent before that is gone.</summary>
    static IEnumerable<byte[]> Book(StockState s, HashSet<(string Side, decimal Price)> sent)
    {
        var now = s.Bids.Select(l => ("Bid", l.Key, l.Value)).Concat(s.Offers.Select(l => ("Offer", l.Key, l.Value))).ToList();
        var gone = (sent ?? new()).Where(x => !(x.Side == "Bid" ? s.Bids : s.Offers).ContainsKey(x.Price)).Select(x => (x.Side, x.Price, new BookLevel(0, 0)));
        return now.Concat(gone).Select(l => (byte[])new Frame(Msg.OrderBook).Str(s.Code).Str(s.Board).Str(l.Item1).I32(l.Item2).I64(l.Item3.Volume).I32(l.Item3.Frequency).Str("")).ToList();
    }

    static byte[] Summary(StockState s, string broker)
    {
        var (d, f) = s.BrokerFlows[broker];
        var frame = new Frame(Msg.StockSummary).Str(s.Code).Str(broker);
        foreach (var flow in new[] { d, f })
            frame.I64(flow.BuyValue).I64(flow.BuyVolume).I64(flow.BuyFrequency).I64(flow.SellValue).I64(flow.SellVolume).I64(flow.SellFrequency);
        return frame;
    }

    /// <summary>Each broker's advertisement of the stock on the negotiated board; volume 0 once withdrawn.</summary>
    static List<byte[]> Adverts(StockState s) =>
        s.Adverts.Select(a => (byte[])new Frame(Msg.StockAdvertisement).Str(s.Code).Str("NG").Str(a.Value.Side).I32(a.Value.Price).I64(a.Value.Volume).Str(a.Key)).ToList();

    /// <summary>The tracking code's rows (orders of the trading server) that the connection has not been sent as they are now.</summary>
    List<byte[]> Tracking(Connection c, string code) =>
        TradingApi.Tracking(_market, code).Select(r => (byte[])new Frame(Msg.OrderTracking).Str(code).I64(r.OrderNo).Time(r.Time).Str(r.Status).I64(r.Volume).I64(r.Remaining))
            .Where(frame => c.SentTracking.Add(Convert.ToBase64String(frame))).ToList();

    static byte[] Chart(Msg type, string code, Bar b) => new Frame(type).Str(code).Time(b.Time).Dec(b.Open).Dec(b.High).Dec(b.Low).Dec(b.Close).I64(b.Volume);

    /// <summary>One-minute bars merged into bars of the IndexChartTimeUnit named.</summary>
    static IEnumerable<Bar> Bucket(List<Bar> bars, string unit)
    {
        int minutes = unit switch { "FiveMinutes" => 5, "FifteenMinutes" => 15, "HalfHour" => 30, "Hour" => 60, "Day" or "Week" => 1440, _ => 1 };
        return bars.GroupBy(b => unit == "Week" ? b.Time.Date.AddDays(-(((int)b.Time.DayOfWeek + 6) % 7)) : b.Time.AddMinutes(-(b.Time.Hour * 60 + b.Time.Minute) % minutes))
            .Select(g => new Bar { Time = g.Key, Open = g.First().Open, High = g.Max(b => b.High), Low = g.Min(b => b.Low), Close = g.Last().Close, Volume = g.Sum(b => b.Volume) });
    }
}
