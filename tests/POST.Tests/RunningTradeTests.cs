/*
 * Drives the running trade page end to end. Each test logs in on the headless host, lands on the
 * running trade page, and compares what the store and the rendered screen show with the trades the
 * server's market reports. The constructor subscribes to the market's Traded event before logging
 * in, so the queue collects the trades made from then on. It also empties the persisted filter
 * groups, the selected group and the trade list, so that state left by another test cannot filter
 * or prefill the list. Shown polls the store until enough rows appear and puts its ring of rows in
 * time order, so tests can match them against the queue.
 */
using System.Collections.Concurrent;
using POST.Dialogs;
using POST.Host;
using POST.Models;
using POST.Pages;
using POST.Server;
using POST.Stores;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace POST.Tests;

/// <summary>The running trade page and its filter groups, used through the host's screen against the server.</summary>
public sealed class RunningTradeTests : AppTests
{
    /// <summary>
    /// Written from the market's event while the test thread reads it, hence a concurrent queue;
    /// records sit in the order they were enqueued.
    /// </summary>
    readonly ConcurrentQueue<TradeRecord> _traded = new();

    public RunningTradeTests()
    {
        // Subscribed before LogIn so that the first trade the page shows can later be found in
        // this queue.
        _server.Market.Traded += _traded.Enqueue;
        Headless.Run(() =>
        {
            // The keys are copied with ToList before the loop because RemoveGroup changes the
            // dictionary being enumerated.
            foreach (var group in Store.CustomRunningTradeFilterStockIdsStore.GetState().Keys.ToList())
                Store.CustomRunningTradeFilterStockIdsStore.RemoveGroup(group);
            // With no group selected, the list is not narrowed to a group left from an earlier
            // test.
            Store.RunningTradeFilterGroupSelectedStore.Set(null);
            Store.RunningTrade.Clear();
        });
        LogIn();
        Until(() => MainPage.NavigationPage?.CurrentPage is RunningTradePage);
    }

    /// <summary>The trades the list shows, oldest first (the rows after the newest hold the page before), once count match.</summary>
    static List<Trade> Shown(int count, Func<Trade, bool> ok = null)
    {
        for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(100))
        {
            // The store keeps rows as a ring whose LastRow index marks the newest, so the rows
            // after it are older. Skipping LastRow + 1 rows and appending the first LastRow + 1
            // gives oldest to newest: with 5 rows and LastRow 1 the order is rows 2, 3, 4, 0, 1.
            // Slots not yet written have no stock code and are dropped.
            var trades = Headless.Run(() => Store.RunningTrade.GetState() is var rows ? rows.Skip(rows.LastRow + 1).Concat(rows.Take(rows.LastRow + 1)).ToList() : null)
                .Where(t => !string.IsNullOrEmpty(t?.StockCode)).ToList();
            // The predicate decides only whether enough rows have arrived; all rows are returned.
            // With no predicate, every row counts.
            if (trades.Count(ok ?? (t => true)) >= count) return trades;
        }
        // After 30 seconds, the rendered screen becomes the exception message, so a failure shows
        // what the page looked like.
        throw new TimeoutException(Screen.Render());
    }

    [Fact]
    public void MarketTradesComeInOrderWithTheNewestRowMarked()
    {
        var shown = Shown(3);
        var traded = _traded.ToList();
        // Finds the oldest shown trade in the server's sequence by code, price and lots. The shown
        // rows must then equal the records that follow it one for one, which checks both content
        // and order.
        int first = traded.FindIndex(t => t.StockCode == shown[0].StockCode && t.Price == shown[0].Price && t.Lots == shown[0].VolumeLot);
        Assert.True(first >= 0);
        for (int i = 0; i < shown.Count; i++)
        {
            var (trade, record) = (shown[i], traded[first + i]);
            Assert.Equal((record.StockCode, record.Price, record.Previous, record.Lots, record.BuyerCode, record.SellerCode),
                (trade.StockCode, trade.Price, trade.Previous, trade.VolumeLot, trade.BuyerCode, trade.SellerCode));
        }
        // Single fails unless exactly one row carries IsLastRecord.
        var newest = Headless.Run(() => Store.RunningTrade.GetState().Single(t => t?.IsLastRecord == true));
        // The change format puts an explicit sign on nonzero values: 25 renders as "+25", -1000 as
        // "-1,000" and 0 as "0". The fields are expected two spaces apart on the rendered screen.
        Assert.Contains($"{newest.StockCode}  {newest.Price:N0}  {newest.Change:+#,##0;-#,##0;0}", Screen.WaitFor(newest.StockCode));
        Assert.Contains(newest.BuyerCode + "  " + newest.SellerCode, Screen.Render());
    }

    [Fact]
    public void ChoosingAGroupClearsTheListAndShowsOnlyItsStocks()
    {
        string[] banks = { "BBCA", "BBNI", "BBRI", "BMRI" };
        Headless.Run(() =>
        {
            Store.CustomRunningTradeFilterStockIdsStore.AddGroup("Banks");
            foreach (var code in banks) Store.CustomRunningTradeFilterStockIdsStore.AddStock("Banks", code);
        });
        // The group was added straight to the store, so the page goes to Edit and back before the
        // picker is used.
        Screen.Do("tap Edit");
        Screen.Do("back");
        // Waits until at least two trades outside the group are listed, so the check after the
        // pick can show that they were removed.
        Shown(2, t => !banks.Contains(t.StockCode));

        Screen.Do("pick Filter Group Banks");
        // The choice reaches the persisted app settings, not only the store.
        Assert.Equal("Banks", AppSettings.RunningtradeFilterGroupSelected);
        // Checked right after the pick, before new trades arrive. Rows of other stocks must
        // already be gone, meaning the list was cleared rather than only filtered for new trades.
        Assert.DoesNotContain(Headless.Run(() => Store.RunningTrade.GetState().ToList()), t => !string.IsNullOrEmpty(t?.StockCode) && !banks.Contains(t.StockCode));
        // The rows that arrive afterwards are only the group's stocks.
        Assert.All(Shown(2), t => Assert.Contains(t.StockCode, banks));
    }

    [Fact]
    public void GroupsAreCreatedRenamedGivenAtMostTwentyStocksAndRemovedAndKeptOverARestart()
    {
        Screen.Do("tap Edit");
        Screen.Do("type New group name Banks");
        // A newly added group starts with zero stocks.
        Assert.Contains("- Banks  0 Stock", Screen.Do("tap Add"));
        Screen.Do("tap lblEditGroup");
        Screen.Do("type entryNewName Finance");
        Assert.Contains("- Finance", Screen.Do("tap Save"));

        Screen.Do("tap Finance");
        // The search is narrowed to BB to tap two banks, then emptied so the list shows the
        // group's chosen stocks with their names.
        Screen.Do("type Search stock BB");
        Screen.Do("tap BBCA");
        Screen.Do("tap BBRI");
        Screen.Do("type Search stock");
        var screen = Screen.Render();
        Assert.Contains("BBCA  Bank Central Asia", screen);
        Assert.Contains("BBRI", screen);

        // Removing asks for confirmation naming the stock; after Ok the group holds only BBRI.
        Screen.Do("tap lblRemoveStock");
        Assert.Contains("remove BBCA", Screen.Render());
        Screen.Do("tap Ok");
        // Nineteen placeholder codes are added through the store, so the group reaches 20 (BBRI
        // plus S1 to S19) and the next tap hits the limit.
        Headless.Run(() => { for (int i = 1; i <= 19; i++) Store.CustomRunningTradeFilterStockIdsStore.AddStock("Finance", "S" + i); });
        Screen.Do("type Search stock TLKM");
        // A twenty-first stock is refused with a message; the count of 20 after the restart
        // confirms TLKM was not added.
        Assert.Contains("Maximum is 20 Stocks.", Screen.Do("tap TLKM"));
        Screen.Do("tap Ok");

        // Restart reads the settings file again, so the assertions below see what was persisted
        // rather than in-memory state.
        TestSettings.Restart();
        var groups = AppSettings.CustomRunningTradeFilterStockIds;
        Assert.Equal(new[] { "Finance" }, groups.Keys);
        Assert.Equal(20, groups["Finance"].Count);
        Assert.Contains("BBRI", groups["Finance"]);

        Screen.Do("back");
        Screen.Do("tap lblRemoveGroup");
        // After confirming, the group is gone from the screen and, after the next restart, from
        // the persisted settings.
        Assert.DoesNotContain("Finance", Screen.Do("tap Ok"));
        TestSettings.Restart();
        Assert.Empty(AppSettings.CustomRunningTradeFilterStockIds);
    }

    [Fact]
    public void BuyOpensTheAccountSelectorWithoutAnAccountAndTheOrderDialogForTheSearchedStockWithOne()
    {
        // With no trading account chosen, Buy opens the account selector instead of an order
        // dialog.
        Screen.Do("tap BuyButton");
        Assert.IsType<TradingAccountSelector>(PopupNavigation.Instance.PopupStack.Last());
        ChooseAccount();
        // Once an account is chosen, the same button leads through the stock search to the order
        // dialog.
        Do("tap BuyButton", "type Stock code or name TLKM", "tap Telkom");
        Assert.Contains("Code  TLKM", Screen.WaitFor("CONFIRM"));
        // Single also checks that the selector popup was closed and only the order dialog remains.
        Assert.IsType<OrderDialog>(PopupNavigation.Instance.PopupStack.Single());
    }
}
