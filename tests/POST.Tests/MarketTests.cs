/*
 * Drives the market pages in the headless host against the server's simulated market and checks
 * that what they show matches the server's own figures. Each test opens a page through Show, then
 * acts on the screen with text commands and waits on app stores or rendered text until they agree
 * with the server. Tests that compare exact figures first stop the market with Dispose, so values
 * cannot change between reading and comparing. TradedStock does this after waiting for a stock
 * with at least three trades, so there are bars and brokers to check.
 */
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using POST.Host;
using POST.Models;
using POST.Pages;
using POST.Pages.StockPages;
using POST.Server;
using POST.Stores;
using SkiaSharp;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace POST.Tests;

/// <summary>The market screens (movers, indices and currencies, technical chart, acc/dist) through the host's screen against the server.</summary>
public sealed class MarketTests : AppTests
{
    /// <summary>
    /// Puts an empty ContentPage in place and renders it before the base class tears down, so the
    /// next test does not start on this test's market page.
    /// </summary>
    public override void Dispose()
    {
        Headless.Run(() => Application.Current.MainPage = new ContentPage());
        Screen.Render();
        base.Dispose();
    }

    void Show(Page page)
    {
        // A new MainPage each time gives the pushed page a navigation stack of its own. PushAsync
        // is waited on so the page is on the stack before Settle and the first Render.
        Headless.Run(() => Application.Current.MainPage = new MainPage());
        Headless.RunAsync(() => MainPage.NavigationPage.PushAsync(page)).Wait();
        Headless.Settle();
        Screen.Render();
    }

    /// <summary>Lets the market trade the given stock a few times, then holds it still; returns that stock.</summary>
    StockState TradedStock()
    {
        // Picks the stock with the most trades under the market's lock, because the simulated
        // market adds trades while this runs. Until repeats this until that stock has at least
        // three trades.
        var stock = Until(() => { lock (_server.Market.Sync) return _server.Market.Stocks.Values.MaxBy(s => s.Trades.Count); }, s => s.Trades.Count >= 3);
        // Disposing the market holds it still. The 600 ms pause gives the last update time to
        // reach the app before the caller compares against this stock.
        _server.Market.Dispose();
        Thread.Sleep(600);
        return stock;
    }

    [Fact]
    public void MoversOfEachCategoryAreOrderedByItsFigureAndFollowTheMarket()
    {
        var page = new MarketPage();
        Show(page);
        var list = Find<ListView>(page);
        // Each category is paired with the figure it ranks by. Top Losers negates ChangePercent,
        // so its rows are also expected in descending order with every figure above zero: a loser
        // at -3.2% maps to 3.2.
        var categories = new (string Name, Func<Stock, decimal?> Figure)[]
        {
            ("Top Gainers", s => s.ChangePercent), ("Top Losers", s => -s.ChangePercent), ("Most Active by Value", s => s.Magnitudes?.Value),
            ("Most Active by Volume", s => s.Magnitudes?.Volume.Value), ("Most Active by Frequency", s => s.Magnitudes?.Frequency),
        };
        foreach (var (name, figure) in categories)
        {
            Screen.Do("pick Category " + name);
            // Waits for the picked category's rows and maps them through its figure. A null figure
            // fails the positive check, because a lifted comparison with null is false.
            var rows = Until(() => ((IEnumerable<Stock>)list.ItemsSource).Select(figure).ToList(), r => r.Count > 0);
            Assert.All(rows, f => Assert.True(f > 0));
            Assert.Equal(rows.OrderByDescending(f => f), rows);
            // The first row must carry the largest figure across every stock in the store, not
            // only among the rows listed.
            var top = Headless.Run(() => Store.StockById.GetState().Values.Max(figure));
            Assert.Equal(top, rows[0]);
        }

        // Keeps only list rows, the lines that start with "- " after indentation, so changes
        // elsewhere on the screen do not count as the list moving.
        string Rows(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.TrimStart().StartsWith("- ")));
        var before = Rows(Screen.Render());
        // The market is still trading in this test, so the rows must change on a later render.
        Until(() => Rows(Screen.Render()), rows => rows != before);
    }

    [Fact]
    public void TheCompositeChartFollowsTheFeedsLiveBar()
    {
        Show(new MarketPage());
        var composite = _server.Market.Indices["COMPOSITE"];
        // Reads the newest minute bar of the server's composite index under the market lock.
        Bar Last() { lock (_server.Market.Sync) return composite.MinuteBars[^1]; }
        var shown = Until(() => Store.CompositeChart.GetState()?.LastOrDefault(), bar => bar != null);
        // Waits until the server's last close differs from the one first shown, so the feed is
        // known to have moved on before the market is stopped.
        Until(() => Last().Close != shown.Close, 60);
        _server.Market.Dispose();
        Thread.Sleep(600);
        var last = Last();
        // After stopping, the chart's last bar must match the server's final bar by both time and
        // close, so the chart caught up with the very last bar and not one before it.
        Until(() => Store.CompositeChart.GetState().Last() is var bar && bar.Time == last.Time && bar.Close == last.Close);

        // A view too short for the price band draws nothing instead of holding the screen.
        var chart = Headless.Run(() => Find<Controls.CompositeChart>(Application.Current.MainPage));
        // Runs off the UI thread with a ten-second bound, so a call that never returns fails the
        // test instead of hanging it.
        Assert.True(Task.Run(() => chart.SetCanvasSize(360, 80)).Wait(10000));
    }

    [Fact]
    public void TheViewModeSwitchShowsTheOtherRow()
    {
        // Starts in List mode, so the first screen shows the STOCK VOL FRQ PREV header and no
        // "Open: " text.
        Headless.Run(() => Store.MarketMoversViewMode.SetViewMode(ViewMode.List));
        Show(new MarketPage());
        Assert.DoesNotContain("Open: ", Screen.WaitFor("STOCK  VOL  FRQ  PREV"));
        Screen.Do("tap View");
        Assert.DoesNotContain("STOCK  VOL", Screen.WaitFor("Open: "));
        // Tapping View switches the rows and also stores the new mode in AppSettings.
        Assert.Equal(ViewMode.Grid, AppSettings.MarketMoversViewMode);
        // A row's spark line shows its change and draws today's closes.
        Until(() => Screen.Render(), s => Regex.IsMatch(s, @"- [A-Z]{4}  [+-]?\d+\.\d\d%  Open: "));
        // Saves the spark line as a PNG under a unique temp name. At least one pixel with non-zero
        // alpha shows that something was drawn.
        var file = Path.Combine(Path.GetTempPath(), $"spark-{Guid.NewGuid():N}.png");
        Screen.Do("save ChartIntradaySparkLine " + file);
        using (var png = SKBitmap.Decode(file)) Assert.Contains(png.Pixels, p => p.Alpha > 0);
        // A second tap switches back to the list rows.
        Screen.Do("tap View");
        Assert.DoesNotContain("Open: ", Screen.WaitFor("STOCK  VOL  FRQ  PREV"));
    }

    [Fact]
    public void IndicesRegionalIndicesAndCurrenciesListTheServersValues()
    {
        // Stopping first keeps the server's Last and Previous values fixed while the stores catch
        // up.
        _server.Market.Dispose();
        Show(new IndicesAndCurrenciesPage());
        var market = _server.Market;
        // Waits until every server index is in the store with its close equal to the server's Last
        // and the same Previous.
        Until(() => Store.IndexByCode.GetState(), s => market.Indices.Values.All(i => s.TryGetValue(i.Code, out var x) && x.OHLC.Close == i.Last && x.Previous == i.Previous));
        Screen.Do("tap Sort");
        var screen = Screen.Do("tap Code");
        var codes = market.Indices.Keys.OrderBy(c => c).ToList();
        // Ordering the codes by where each row appears on screen must give alphabetical order. A
        // missing code has IndexOf -1 and would sort first, so the next assertion checks
        // separately that every code is present.
        Assert.Equal(codes, codes.OrderBy(c => screen.IndexOf("- " + c + "  ", StringComparison.Ordinal)).ToList());
        Assert.DoesNotContain(codes, c => !screen.Contains("- " + c + "  "));

        Screen.Do("tap Regional");
        Until(() => Store.RegionalIndexByCode.GetState(), s => market.RegionalIndices.Values.All(r => s.TryGetValue(r.Code, out var x) && x.OHLC.Close == r.Last && x.Previous == r.Previous));
        screen = Screen.Render();
        Assert.All(market.RegionalIndices.Keys, c => Assert.Contains("- " + c + "  ", screen));

        Screen.Do("tap Currencies");
        Until(() => Store.CurrencyByCode.GetState(), s => market.Currencies.Values.All(c => s.TryGetValue(c.Code, out var x) && x.Last == c.Last));
        screen = Screen.Render();
        // Currency codes are six letters, shown as the first three and the last three around a
        // slash: USDIDR appears as "USD  /  IDR".
        Assert.All(market.Currencies.Keys, c => Assert.Contains($"- {c[..3]}  /  {c[3..]}", screen));
    }

    [Fact]
    public void TheCalculatorConvertsOneDollarToRupiahByTheServersRateAndBackAfterASwap()
    {
        _server.Market.Dispose();
        // The rate is read after stopping, so it is the value the calculator must use.
        var rate = _server.Market.Currencies["USDIDR"].Last;
        Show(new IndicesAndCurrenciesPage());
        Screen.Do("tap Currencies");
        Until(() => Store.CurrencyByCode.GetState(), s => s.TryGetValue("USDIDR", out var x) && x.Last == rate);
        // Formats with four decimals, then trims trailing zeros and a trailing point: 15,750.5000
        // becomes 15,750.5 and 15,750.0000 becomes 15,750.
        var rupiah = rate.ToString("N4").TrimEnd('0').TrimEnd('.');
        Assert.Contains($"[TxtBase: 1]  (Base: USD v)  <>  {rupiah}  (Target: IDR v)", Screen.Do("tap USD  /  IDR"));
        Screen.Do("tap BtnChange");
        // After BtnChange swaps base and target, typing the rate as IDR must convert back to
        // exactly 1 USD.
        Assert.Contains($"[TxtBase: {rate}]  (Base: IDR v)  <>  1  (Target: USD v)", Screen.Do("type TxtBase " + rate));
    }

    [Fact]
    public void TheTechnicalChartHoldsTheBarsOfEachTimeUnit()
    {
        // A traded and stopped stock has both minute and day bars, and they no longer change.
        var stock = TradedStock();
        var page = new TechnicalChartPage { StockId = new StockId(stock.Code, MarketType.RG) };
        Show(page);
        foreach (var (unit, bars) in new[] { ("Minute", stock.MinuteBars), ("Day", stock.DayBars) })
        {
            Screen.Do("pick Time unit " + unit);
            // Waits for the store's chart to match the picked unit, this stock and the server's
            // bar count, rather than accepting whichever chart the store holds first.
            var chart = Until(() => Store.StockChart.GetState().Item2, c => c?.TimeUnit.ToString() == unit && c.StockCode == stock.Code && c.Count == bars.Count);
            Assert.Equal(bars.Select(b => (b.Time, b.Open, b.High, b.Low, b.Close, b.Volume)), chart.Select(b => (b.Time, b.Open, b.High, b.Low, b.Close, b.Volume)));
            // The candlestick control must hold the very same chart instance as the store.
            Assert.Same(chart, Headless.Run(() => Find<Controls.CandlestickChart>(page).StockChart));
        }
        var file = Path.Combine(Path.GetTempPath(), $"chart-{Guid.NewGuid():N}.png");
        Screen.Do("save chart " + file);
        // A PNG over 1000 bytes is taken as a drawn chart rather than an empty image.
        Assert.True(new FileInfo(file).Length > 1000);
    }

    [Fact]
    public void AccDistFillsFourModelsWhoseBarsMatchTheServersFiguresForTheRange()
    {
        var stock = TradedStock();
        var page = new BrokerAccDistPage();
        Show(page);
        Screen.Do("type Stock " + stock.Code);
        Screen.Do("enter");

        // Works out each broker's bought and sold shares from the server's trades: lots times
        // shares per lot, summed by buyer code and by seller code, over the union of both sets of
        // codes in code order. A broker buying 3 lots and selling 1 at 100 shares per lot gets Buy
        // 300 and Sell 100.
        var brokers = stock.Trades.Select(t => t.BuyerCode).Union(stock.Trades.Select(t => t.SellerCode)).OrderBy(c => c)
            .Select(c => (Code: c, Buy: (double)stock.Trades.Where(t => t.BuyerCode == c).Sum(t => t.Lots * stock.SharesPerLot), Sell: (double)stock.Trades.Where(t => t.SellerCode == c).Sum(t => t.Lots * stock.SharesPerLot)))
            .ToList();
        // These are the four expected charts in page order. The top buyer and top seller charts
        // carry buy and sell series. The net charts carry one difference series and include only
        // brokers on that side. OrderByDescending is stable, so ties keep code order.
        var expected = new[]
        {
            ("Top Buyers", brokers.Where(b => b.Buy > 0).OrderByDescending(b => b.Buy).Select(b => (b.Code, new[] { b.Buy, b.Sell }))),
            ("Top Sellers", brokers.Where(b => b.Sell > 0).OrderByDescending(b => b.Sell).Select(b => (b.Code, new[] { b.Buy, b.Sell }))),
            ("Top Net Buyers", brokers.Where(b => b.Buy > b.Sell).OrderByDescending(b => b.Buy - b.Sell).Select(b => (b.Code, new[] { b.Buy - b.Sell }))),
            ("Top Net Sellers", brokers.Where(b => b.Buy < b.Sell).OrderByDescending(b => b.Sell - b.Buy).Select(b => (b.Code, new[] { b.Sell - b.Buy }))),
        };
        // The four PlotViews are taken, in order, from the StackLayout's logical children.
        var plots = Headless.Run(() => ((IElementController)Find<StackLayout>(page)).LogicalChildren.OfType<PlotView>().ToList());
        Assert.Equal(4, plots.Count);
        for (int i = 0; i < 4; i++)
        {
            // Each chart shows at most ten brokers.
            var (title, bars) = (expected[i].Item1, expected[i].Item2.Take(10).ToList());
            // Waits until the category axis has a non-empty label, meaning the page has filled the
            // chart for the entered stock.
            var model = Until(() => plots[i].Model, m => ((CategoryAxis)m.Axes[0]).Labels.Any(l => l != ""));
            Assert.Equal(title, model.Title);
            // Fewer than ten brokers leave the remaining categories as empty labels with zero
            // bars: 7 brokers give 7 codes and 3 blanks.
            Assert.Equal(bars.Select(b => b.Code).Concat(Enumerable.Repeat("", 10 - bars.Count)), ((CategoryAxis)model.Axes[0]).Labels);
            var series = model.Series.Cast<BarSeries>().ToList();
            // Series s is compared with the s-th figure of each expected bar: buy then sell for
            // the top charts, and the single net figure for the net charts.
            for (int s = 0; s < series.Count; s++)
                Assert.Equal(bars.Select(b => b.Item2[s]).Concat(Enumerable.Repeat(0.0, 10 - bars.Count)), series[s].Items.Select(item => item.Value));
        }
        var file = Path.Combine(Path.GetTempPath(), $"accdist-{Guid.NewGuid():N}.png");
        Screen.Do("save plotTopBuyers " + file);
        Assert.True(new FileInfo(file).Length > 1000);
    }
}
