// Stand-in for the exchange behind the app's servers: the stocks, indices, brokers and currencies from
// the data files, and a small simulated market that makes trades and moves quotes, books and chart bars.
using System.Globalization;

namespace POST.Server;

public sealed class StockState
{
    public string Code;
    public string Name;
    public string Board = "RG";          // MarketType name: RG, TN or NG
    public long SharesPerLot;
    public long TotalShares;
    public string Remarks;
    public int SectorId;
    public bool IsSyariah;
    public decimal Previous, Open, High, Low, Last;
    public long Volume;                  // shares
    public decimal Value;
    public int Frequency;
    public readonly List<Bar> MinuteBars = new();     // today's one-minute bars, oldest first
    public readonly List<Bar> DayBars = new();        // daily bars, oldest first
    public readonly List<TradeRecord> Trades = new(); // today's trades, oldest first
    public readonly Flow Foreign = new(), Domestic = new();
    public readonly Dictionary<string, (Flow D, Flow F)> BrokerFlows = new();   // per broker code: domestic and foreign
    public SortedDictionary<decimal, BookLevel> Bids = new(), Offers = new();
    public readonly Dictionary<string, (string Side, decimal Price, long Volume)> Adverts = new();   // negotiated board, per broker code
    public long LastLots;
}

public sealed class Flow
{
    public long BuyVolume, SellVolume, BuyFrequency, SellFrequency;
    public decimal BuyValue, SellValue;

    public void Add(bool buy, long shares, decimal value)
    {
        if (buy) { BuyVolume += shares; BuyValue += value; BuyFrequency++; }
        else { SellVolume += shares; SellValue += value; SellFrequency++; }
    }
}

public sealed record BookLevel(long Volume, int Frequency);

public sealed class Bar
{
    public DateTime Time;                // start of the bar, local exchange time
    public decimal Open, High, Low, Close, Volume;
}

public sealed class TradeRecord
{
    public DateTime Time;
    public string StockCode;
    public string Board;
    public decimal Previous;
    public decimal Price;
    public long Lots;
    public string BuyerCode, BuyerType;  // type "D" domestic, "F" foreign
    public string SellerCode, SellerType;
}

public sealed class IndexState
{
    public string Code;
    public decimal Previous, Open, High, Low, Last, Volume, Value, Frequency;
    public readonly List<Bar> MinuteBars = new();
    public int SectorId;                 // 0: every stock
    public decimal BaseCap;              // members' market value at previous prices
}

public sealed class BrokerState
{
    public string Code;
    public string Name;
    public int Type;
    public readonly Flow Flow = new();
}

public sealed class CurrencyState
{
    public string Code, Type;
    public decimal Bid, Ask, Last;
    public DateTime Date;
}

public sealed class RegionalIndexState
{
    public string Code, Region;
    public decimal Previous, Open, High, Low, Last;
    public long Volume;
}

public sealed partial class Market : IDisposable
{
    /// <summary>Everything in the market is read and changed under this lock.</summary>
    public readonly object Sync = new();
    public readonly Dictionary<string, StockState> Stocks = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, IndexState> Indices = new(StringComparer.OrdinalIgnoreCase); // "COMPOSITE" among them
    public readonly Dictionary<string, BrokerState> Brokers = new(StringComparer.OrdinalIgnoreCase);
    public string DataDir { get; }

    public readonly Dictionary<string, CurrencyState> Currencies = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, RegionalIndexState> RegionalIndices = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Raised (outside the lock) after each simulated trade.</summary>
    public event Action<TradeRecord> Traded;

    readonly Random _random = new();
    Timer _timer;

    public Market(string dataDir)
    {
        DataDir = dataDir;
        foreach (var f in Rows("stocks.csv"))
        {
            var stock = new StockState
            {
                Code = f[0], Name = f[1], Board = f[2], SharesPerLot = long.Parse(f[3]), TotalShares = long.Parse(f[4]), Remarks = f[5],
                Previous = Number(f[6]), SectorId = int.Parse(f[7]), IsSyariah = f[8] == "1",
            };
            // Sixty past trading days that end at the previous close.
            var rnd = new Random(stock.Code.Sum(c => c));
            decimal close = stock.Previous;
            for (var day = DateTime.Today.AddDays(-1); stock.DayBars.Count < 60; day = day.AddDays(-1))
            {
                if (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
                decimal open = Round(close * (decimal)(1 + (rnd.NextDouble() - 0.5) * 0.04));
                decimal high = Math.Max(open, close) + Tick(close) * rnd.Next(0, 4), low = Math.Min(open, close) - Tick(close) * rnd.Next(0, 4);
                stock.DayBars.Insert(0, new Bar { Time = day, Open = open, High = high, Low = low, Close = close, Volume = stock.SharesPerLot * rnd.Next(1000, 50000) });
                close = open;
            }
            Stocks[stock.Code] = stock;
            Rebook(stock, stock.Previous);
        }
        foreach (var f in Rows("indices.csv"))
        {
            var index = new IndexState { Code = f[0], Previous = Number(f[1]), SectorId = int.Parse(f[2]) };
            index.Last = index.Previous;
            index.BaseCap = Members(index).Sum(s => s.Previous * s.TotalShares);
            Indices[index.Code] = index;
        }
        foreach (var f in Rows("brokers.csv"))
            Brokers[f[0]] = new BrokerState { Code = f[0], Name = f[1], Type = int.Parse(f[2]) };
        foreach (var f in Rows("currencies.csv"))
        {
            var last = Number(f[2]);
            Currencies[f[0]] = new CurrencyState { Code = f[0], Type = f[1], Last = last, Bid = last * 0.999M, Ask = last * 1.001M, Date = DateTime.Now };
        }
        foreach (var f in Rows("regional-indices.csv"))
        {
            var previous = Number(f[2]);
            RegionalIndices[f[0]] = new RegionalIndexState { Code = f[0], Region = f[1], Previous = previous, Open = previous, High = previous, Low = previous, Last = previous };
        }
    }

    IEnumerable<string[]> Rows(string file) =>
        File.ReadAllLines(Path.Combine(DataDir, file)).Skip(1).Where(l => l.Trim() != "").Select(l => l.Split(',').Select(x => x.Trim()).ToArray());

    static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

    public IEnumerable<StockState> Members(IndexState index) => Stocks.Values.Where(s => index.SectorId == 0 || s.SectorId == index.SectorId);

    /// <summary>The exchange's price step for a price.</summary>
    public static decimal Tick(decimal price) => price < 200 ? 1 : price < 500 ? 2 : price < 2000 ? 5 : price < 5000 ? 10 : 25;

    static decimal Round(decimal price) => Math.Max(50, Math.Round(price / Tick(price)) * Tick(price));

    public void Start() => _timer = new Timer(_ => Step(), null, 500, 500);

    public void Dispose() => _timer?.Dispose();

    /// <summary>One market step: a few random trades, and small moves of currencies and regional indices.</summary>
    void Step()
    {
        if (!Monitor.TryEnter(_random)) return;
        try
        {
            var trades = new List<TradeRecord>();
            lock (Sync)
            {
                var stocks = Stocks.Values.ToArray();
                var brokers = Brokers.Values.ToArray();
                for (int n = _random.Next(1, 4); n > 0; n--)
                    trades.Add(Trade(stocks[_random.Next(stocks.Length)], brokers[_random.Next(brokers.Length)], brokers[_random.Next(brokers.Length)]));
                var currency = Currencies.Values.ElementAt(_random.Next(Currencies.Count));
                currency.Last = Math.Round(currency.Last * (1 + (decimal)(_random.NextDouble() - 0.5) / 500), 4);
                (currency.Bid, currency.Ask, currency.Date) = (currency.Last * 0.999M, currency.Last * 1.001M, DateTime.Now);
                var regional = RegionalIndices.Values.ElementAt(_random.Next(RegionalIndices.Count));
                regional.Last = Math.Round(regional.Last * (1 + (decimal)(_random.NextDouble() - 0.5) / 500), 2);
                (regional.High, regional.Low, regional.Volume) = (Math.Max(regional.High, regional.Last), Math.Min(regional.Low, regional.Last), regional.Volume + _random.Next(1000, 100000));
            }
            foreach (var trade in trades) Traded?.Invoke(trade);
        }
        finally { Monitor.Exit(_random); }
    }

    /// <summary>A trade at most two ticks from the last price, within 25% of the previous close. Call under Sync.</summary>
    TradeRecord Trade(StockState stock, BrokerState buyer, BrokerState seller)
    {
        decimal reference = stock.Last == 0 ? stock.Previous : stock.Last;
        decimal price = Math.Clamp(Round(reference + Tick(reference) * _random.Next(-2, 3)), Round(stock.Previous * 0.75M), Round(stock.Previous * 1.25M));
        long lots = _random.Next(1, 10) * _random.Next(1, 50), shares = lots * stock.SharesPerLot;
        decimal value = price * shares;
        var now = DateTime.Now;
        var trade = new TradeRecord
        {
            Time = now, StockCode = stock.Code, Board = stock.Board, Previous = stock.Previous, Price = price, Lots = lots,
            BuyerCode = buyer.Code, BuyerType = _random.Next(4) == 0 ? "F" : "D", SellerCode = seller.Code, SellerType = _random.Next(4) == 0 ? "F" : "D",
        };
        if (stock.Open == 0) stock.Open = stock.High = stock.Low = price;
        (stock.High, stock.Low, stock.Last, stock.LastLots) = (Math.Max(stock.High, price), Math.Min(stock.Low, price), price, lots);
        stock.Volume += shares;
        stock.Value += value;
        stock.Frequency++;
        stock.Trades.Add(trade);
        AddToBars(stock.MinuteBars, now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute)), price, shares);
        AddToBars(stock.DayBars, now.Date, price, shares);
        (trade.BuyerType == "F" ? stock.Foreign : stock.Domestic).Add(true, shares, value);
        (trade.SellerType == "F" ? stock.Foreign : stock.Domestic).Add(false, shares, value);
        foreach (var (code, buy, type) in new[] { (buyer.Code, true, trade.BuyerType), (seller.Code, false, trade.SellerType) })
        {
            if (!stock.BrokerFlows.TryGetValue(code, out var flows)) stock.BrokerFlows[code] = flows = (new Flow(), new Flow());
            (type == "F" ? flows.F : flows.D).Add(buy, shares, value);
        }
        buyer.Flow.Add(true, shares, value);
        seller.Flow.Add(false, shares, value);
        Rebook(stock, price);
        Advertise(stock, brokers: new[] { buyer.Code, seller.Code }, price);
        foreach (var index in Indices.Values.Where(i => i.SectorId == 0 || i.SectorId == stock.SectorId))
        {
            decimal last = Math.Round(index.Previous * Members(index).Sum(s => (s.Last == 0 ? s.Previous : s.Last) * s.TotalShares) / index.BaseCap, 4);
            if (index.Open == 0) index.Open = index.High = index.Low = last;
            (index.High, index.Low, index.Last) = (Math.Max(index.High, last), Math.Min(index.Low, last), last);
            index.Volume += shares;
            index.Value += value;
            index.Frequency++;
            AddToBars(index.MinuteBars, now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute)), last, shares);
        }
        return trade;
    }

    /// <summary>Now and then one of the trade's brokers advertises the stock near the price, or withdraws its advertisement (volume 0).</summary>
    void Advertise(StockState stock, string[] brokers, decimal price)
    {
        var broker = brokers[_random.Next(2)];
        if (stock.Adverts.TryGetValue(broker, out var old) && old.Volume > 0)
            stock.Adverts[broker] = _random.Next(3) == 0 ? (old.Side, old.Price, 0) : old;
        else if (_random.Next(2) == 0)
        {
            var bid = _random.Next(2) == 0;
            stock.Adverts[broker] = (bid ? "Bid" : "Offer", price + (bid ? -1 : 1) * Tick(price) * _random.Next(0, 5), stock.SharesPerLot * _random.Next(100, 5000));
        }
    }

    static void AddToBars(List<Bar> bars, DateTime time, decimal price, decimal volume)
    {
        if (bars.Count == 0 || bars[^1].Time != time) bars.Add(new Bar { Time = time, Open = price, High = price, Low = price, Close = price });
        var bar = bars[^1];
        (bar.High, bar.Low, bar.Close) = (Math.Max(bar.High, price), Math.Min(bar.Low, price), price);
        bar.Volume += volume;
    }

    /// <summary>Ten bid levels from the price down and ten offer levels above it; levels already queued keep most of their volume.</summary>
    void Rebook(StockState stock, decimal price)
    {
        var bids = new SortedDictionary<decimal, BookLevel>();
        var offers = new SortedDictionary<decimal, BookLevel>();
        for (int i = 0; i < 10; i++)
        {
            decimal bid = price - i * Tick(price), offer = price + (i + 1) * Tick(price);
            if (bid > 0) bids[bid] = Level(stock.Bids, bid, stock.SharesPerLot);
            offers[offer] = Level(stock.Offers, offer, stock.SharesPerLot);
        }
        (stock.Bids, stock.Offers) = (bids, offers);
    }

    BookLevel Level(SortedDictionary<decimal, BookLevel> old, decimal price, long sharesPerLot) =>
        old.TryGetValue(price, out var level) && _random.Next(3) > 0 ? level
            : new BookLevel(sharesPerLot * _random.Next(1, 2000), _random.Next(1, 60));
}
