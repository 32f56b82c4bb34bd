/*
 * Exercises the stock page against the server's simulated market. Each test opens the page from
 * the menu, picks stocks through the search and switches tabs. It then compares the bound list
 * sources, the chart and the rendered screen with the server's live state, or with data files in
 * the market's data directory. ForTwoStocks runs each tab check for AALI and then for a second
 * stock, so the tab must replace the first stock's data when the stock changes. TradeThenHold
 * stops the market before the book comparisons so that neither side keeps moving; while the market
 * still runs, reads take its Sync lock.
 */
using Newtonsoft.Json.Linq;
using POST.Controls;
using POST.Dialogs;
using POST.Host;
using POST.Models;
using POST.Pages;
using POST.Pages.StockPages;
using POST.Server;
using POST.Stores;
using POST.Views.StockViews;
using Rg.Plugins.Popup.Services;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace POST.Tests;

/// <summary>The stock page, its tabs and the stock search through the host's screen against the server.</summary>
public sealed class StockPageTests : AppTests
{
    readonly StockPage _page;

    public StockPageTests()
    {
        LogIn();
        Do("menu", "tap Stock");
        // Until returns the root page once it is a StockPage; the field is used by every helper
        // below.
        _page = Until(() => MainPage.NavigationPage.RootPage as StockPage, page => page != null);
    }

    /// <summary>Chooses the stock through the search, as a user does.</summary>
    void Search(string text, string code)
    {
        Do("tap StockSearchButton", "type Stock code or name " + text, "tap " + code);
        // Waits for the page's StockId to change, so the next step sees the chosen stock and not
        // the one before.
        Until(() => _page.StockId?.Code, c => c == code);
    }

    /// <summary>Shows the tab for AALI, checks it, and again after the search switched to the other stock.</summary>
    void ForTwoStocks(string tab, string other, Action<string> check)
    {
        Search("astra agro", "AALI");
        Do("tap " + tab);
        check("AALI");
        // The search text follows the other stock: "telkom" for TLKM, otherwise "central asia",
        // which the callers use with BBCA.
        Search(other == "TLKM" ? "telkom" : "central asia", other);
        check(other);
    }

    /// <summary>Lets the market trade the stocks, then holds it still.</summary>
    void TradeThenHold(params string[] codes)
    {
        // Waits up to 60 s until every given stock has traded at least once. The trade lists are
        // read under the market's lock because the market is still running.
        Until(() => { lock (_server.Market.Sync) return codes.All(c => _server.Market.Stocks[c].Trades.Count > 0); }, ok => ok, 60);
        // Disposing the market stops it, so the server's book and bars stay fixed while the screen
        // is compared with them. The sleep gives updates already sent time to reach the app.
        _server.Market.Dispose();
        Thread.Sleep(600);
    }

    StockState Server(string code) => _server.Market.Stocks[code];

    /// <summary>
    /// Loads the stock's entry from a JSON file in the market's data directory; its values are the
    /// expected financials, profile or actions.
    /// </summary>
    JToken Data(string file, string code) => JObject.Parse(File.ReadAllText(Path.Combine(_server.Market.DataDir, file)))[code];

    /// <summary>
    /// Joins the non-empty label texts of the page's navigation title view with spaces; the price
    /// test matches the result by prefix.
    /// </summary>
    string Title() => Headless.Run(() => string.Join(" ", FindAll<Label>(NavigationPage.GetTitleView(_page)).Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t))));

    [Fact]
    public void SearchOpensTheStockAndTheTitleShowsTheServersPriceAsTheMarketMoves()
    {
        Search("telkom", "TLKM");
        // Before the stock trades, its Last is 0, so the title is expected to show the previous
        // price. The trailing space stops a shorter price from matching the start of a longer one,
        // such as "TLKM 34" against "TLKM 345".
        string Expected() { lock (_server.Market.Sync) return "TLKM " + (Server("TLKM").Last == 0 ? Server("TLKM").Previous : Server("TLKM").Last).ToString("N0") + " "; }
        var first = Until(Title, title => title.StartsWith(Expected()));
        // The second wait needs a different title that again matches the server, which shows that
        // the title follows the market instead of being set once.
        Until(Title, title => title.StartsWith(Expected()) && title != first, 60);
    }

    [Fact]
    public void OverviewShowsTheQuoteAndTheChartBarsAndRedrawsAsTheyChange()
    {
        var chart = Headless.Run(() => Find<CandlestickChart>(_page.CurrentPage));
        // The chart is given a canvas size so it draws on the headless host; the snapshot bytes
        // compared below come from that surface.
        Headless.Run(() => chart.SetCanvasSize(360, 240));
        byte[] Picture() => Headless.Run(() => chart.Snapshot.Encode().ToArray());
        // The first picture is taken once the chart holds bars; the next wait needs the encoded
        // image to change within 60 s as the market moves.
        var first = Until(Picture, _ => chart.StockChart?.Count > 0);
        Until(Picture, picture => !picture.SequenceEqual(first), 60);

        TradeThenHold("AALI", "TLKM");
        ForTwoStocks("Overview", "TLKM", code =>
        {
            var chart = Headless.Run(() => Find<CandlestickChart>(_page.CurrentPage));
            // The bars must belong to the new stock and be as many as the server's minute bars;
            // the last close must match too.
            Until(() => chart.StockChart, c => c?.StockCode == code && c.Count == Server(code).MinuteBars.Count);
            Assert.Equal(Server(code).MinuteBars.Last().Close, Headless.Run(() => chart.StockChart.Last().Close));
            // The quote shows the previous price between "Prev" and "Vol".
            Screen.WaitFor("Prev  " + Server(code).Previous.ToString("N0") + "  Vol");
        });

        // A view too short for the price band draws nothing instead of holding the screen.
        chart = Headless.Run(() => Find<CandlestickChart>(_page.CurrentPage));
        // The resize runs on a worker with a 10 s limit, so a hang fails the assertion instead of
        // blocking the test run.
        Assert.True(Task.Run(() => chart.SetCanvasSize(360, 80)).Wait(10000));
    }

    [Fact]
    public void OrderBookTabShowsTheServersBookSideBySide()
    {
        TradeThenHold("AALI", "TLKM");
        ForTwoStocks("Order Book", "TLKM", code =>
        {
            var list = Headless.Run(() => Find<ListView>(_page.CurrentPage));
            // Each row pairs a bid and an offer at the same depth: bids highest first and offers
            // lowest first, as the server's keys are ordered here. The prices are decimal? because
            // the shorter side leaves its cells empty.
            Until(() => ((IEnumerable<OrderBookLevelType2>)list.ItemsSource)?.ToList(), rows => rows != null &&
                rows.Select(r => r.BidPrice).SequenceEqual(Server(code).Bids.Keys.OrderByDescending(p => p).Cast<decimal?>()) &&
                rows.Select(r => r.AskPrice).SequenceEqual(Server(code).Offers.Keys.OrderBy(p => p).Cast<decimal?>()));
            // The sum of the bid volume over all levels appears on screen with thousands
            // separators.
            Screen.WaitFor(Server(code).Bids.Values.Sum(l => l.Volume).ToString("N0"));
        });
    }

    [Fact]
    public void TheOverviewsBookDropsTheLevelsThatWentAwayWhileItWasAway()
    {
        TradeThenHold("AALI");
        Search("astra agro", "AALI");
        decimal[] OnServer() { lock (_server.Market.Sync) return Server("AALI").Bids.Keys.OrderByDescending(p => p).ToArray(); }
        // Levels with a positive bid volume form the bid side of the store's book; their prices
        // must equal the server's bids in the same order.
        Func<decimal[]> shown = () => Store.OrderBook.GetState().Where(l => l.BidVolume.Value > 0).Select(l => l.Price.Value).ToArray();
        Until(shown, bids => bids.SequenceEqual(OnServer()));
        // With nothing held, the Overview goes to the Order Book tab and back, and goes again while the book that
        // came back is held for up to 2 s; the best bid goes before the Overview is back.
        Thread.Sleep(2500);
        Do("tap Order Book", "tap Overview");
        // 300 ms keeps the second visit inside the 2 s during which the returned book is held.
        Thread.Sleep(300);
        Do("tap Order Book");
        // The best bid is removed on the server while the Order Book tab is showing, so the
        // Overview can only drop it when it fetches the book again.
        lock (_server.Market.Sync) Server("AALI").Bids.Remove(OnServer()[0]);
        Do("tap Overview");
        Until(shown, bids => bids.SequenceEqual(OnServer()));
    }

    [Fact]
    public void CompleteBookShowsTheBookAndTheBrokersTotals()
    {
        TradeThenHold("AALI", "TLKM");
        // Two brokers advertise at the same price.
        foreach (var stock in new[] { Server("AALI"), Server("TLKM") })
            (stock.Adverts["BK"], stock.Adverts["KK"]) = (("Bid", stock.Previous, 500), ("Bid", stock.Previous, 700));
        ForTwoStocks("Complete Book", "TLKM", code =>
        {
            var book = Headless.Run(() => Find<ListView>(_page.CurrentPage));
            // Waiting for the offers first ties the checks that follow to the new stock's book.
            Until(() => ((IEnumerable<OrderBookLevelType2>)book.ItemsSource)?.Select(r => r.AskPrice).ToList(),
                asks => asks != null && asks.SequenceEqual(Server(code).Offers.Keys.OrderBy(p => p).Cast<decimal?>()));
            // Adverts with volume 0 are left out, and the (side, broker, price) tuples are sorted
            // so the order on screen does not matter.
            var adverts = Server(code).Adverts.Where(a => a.Value.Volume > 0).Select(a => (a.Value.Side, a.Key, a.Value.Price)).OrderBy(a => a).ToList();
            // The second ListView on the tab is the broker book, and the last one is the broker
            // summary.
            var brokerBook = Headless.Run(() => FindAll<ListView>(_page.CurrentPage).ElementAt(1));
            // A row may carry a bid broker, an ask broker or both; both sides are flattened into
            // the same tuples as the adverts and sorted the same way.
            Until(() => ((IEnumerable<OrderBookLevelType2>)brokerBook.ItemsSource)?.ToList(), rows => rows != null && adverts.SequenceEqual(
                rows.Where(r => r.BidPrice != null).Select(r => ("Bid", r.BidBroker, r.BidPrice.Value))
                    .Concat(rows.Where(r => r.AskPrice != null).Select(r => ("Offer", r.AskBroker, r.AskPrice.Value))).OrderBy(a => a)));
            var summary = Headless.Run(() => FindAll<ListView>(_page.CurrentPage).Last());
            // Each broker with a flow on the server must appear in the summary, in any order.
            Until(() => ((IEnumerable<StockSummaryLevel>)summary.ItemsSource)?.Select(l => l.BrokerCode).OrderBy(b => b).ToList(),
                brokers => brokers != null && brokers.SequenceEqual(Server(code).BrokerFlows.Keys.OrderBy(b => b)));
            Screen.WaitFor(Server(code).Bids.Keys.Max().ToString("N0"));
        });
    }

    [Fact]
    public void FinancialsShowEveryQuarterAndThePickedQuarter()
    {
        ForTwoStocks("Financial", "BBCA", code =>
        {
            // Period is split at "|" into a four-digit first part and a month. The label divides
            // the month by 3, so month 6 gives "Q2" followed by the first part.
            var quarters = Data("financials.json", code)["Reports"].Select(r => ((string)r["Period"]).Split('|'))
                .Select(p => (Month: int.Parse(p[1]), Text: $"Q{int.Parse(p[1]) / 3} {p[0]}")).ToList();
            // Every quarter of this stock and none of the stock before: its own reports have come.
            Until(() => Screen.Render(), s => Regex.Matches(s, @"Q\d \d{4}").Select(m => m.Value).ToHashSet().SetEquals(quarters.Select(q => q.Text)));
            Do("tap QuarterSelectorItem", "pick Compare Q1");
            // With Compare Q1 chosen, only labels of month 3 may appear, and every other quarter
            // must be gone.
            Until(() => Screen.Render(), s => quarters.All(q => s.Contains(q.Text) == (q.Month == 3)));
            Do("tap QuarterSelectorItem", "pick Compare Every Quarter");
            Until(() => Screen.Render(), s => quarters.All(q => s.Contains(q.Text)));
        });
    }

    [Fact]
    public void ProfileShowsTheCompanysFiguresAndPeople()
    {
        ForTwoStocks("Profile", "BBCA", code =>
        {
            var profile = Data("profiles.json", code);
            // Waiting for the main business text ties the check to this stock's profile; the other
            // fields must be on that same rendering.
            var screen = Screen.WaitFor((string)profile["MainBusiness"]);
            foreach (var text in new[] { (string)profile["Address"], (string)profile["SubSector"], (string)profile["Shareholders"][0]["Deskripsi"],
                (string)profile["Commissioners"][0]["Nama"], (string)profile["Directors"].Last()["Nama"] })
                Assert.Contains(text, screen);
        });
    }

    [Fact]
    public void CorporateActionsShowTheStocksMeetingsAndReverseSplits()
    {
        ForTwoStocks("Corporate Action", "TLKM", code =>
        {
            foreach (var action in Data("corporate-actions.json", code))
                Screen.WaitFor((string)(action["msg"]["Perihal"] ?? action["msg"]["Ratio"]));
        });
        // This text must not remain on screen after the switch to TLKM.
        Assert.DoesNotContain("Annual general meeting", Screen.Render());
    }

    [Fact]
    public void BuyOnALevelOpensTheAccountSelectorWithoutAnAccountAndTheOrderDialogAtThatPriceWithOne()
    {
        TradeThenHold("AALI");
        Search("astra agro", "AALI");
        Do("tap Order Book");
        Headless.Run(() => NavigationPage.GetTitleView(_page).IsVisible = false); // its last price may read as the bid; the taps are for the book
        // The best bid is formatted as the screen shows it, and is used both to wait for the row
        // and to tap it.
        var bid = Server("AALI").Bids.Keys.Max().ToString("N0");
        Screen.WaitFor(bid);
        Do("tap " + bid);
        // Without an account, tapping a level opens the account selector first.
        Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault(), popup => popup is TradingAccountSelector);
        Screen.WaitFor("0101001");
        Do("tap 0101001", "type PIN 123456", "tap OK");
        Until(() => Store.AthenaSession.GetState().BrokerAccountId, id => id == "0101001");
        // layoutHelp is tapped before the level is tapped again, so the second tap reaches the
        // book.
        Do("tap layoutHelp", "tap " + bid);
        var dialog = Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() as OrderDialog, d => d != null);
        // The dialog takes the tapped bid as its price and Buy as its action.
        Assert.Equal(Server("AALI").Bids.Keys.Max(), dialog.Price);
        Assert.Equal(OrderAction.Buy, dialog.Action);

        // From the second showing the help offers "never show again"; once chosen it stays away.
        Do("back");
        Screen.WaitFor("(switchNeverShowAgain: off)");
        Do("tap switchNeverShowAgain", "tap " + bid);
        // d != dialog requires a freshly opened order dialog, and the help text must be absent.
        Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() as OrderDialog, d => d != null && d != dialog);
        Assert.DoesNotContain("Just tap on", Screen.Render());
    }
}
