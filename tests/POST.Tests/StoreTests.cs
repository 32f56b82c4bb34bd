/*
 * Tests the stores one at a time, without driving any page or the server. Each test builds a store
 * and applies actions. It then calls TestSettings.Restart and reads a fresh store or AppSettings,
 * so the checks see what was written to the settings file rather than in-memory state. The file
 * also covers Stock's remark flags and change figures, and ThrottledDispatcher's batching of
 * bursts of actions.
 */
using POST.DataSources.ApiResponses;
using POST.Models;
using POST.Stores;
using Redux;

namespace POST.Tests;

public class StoreTests
{
    [Fact]
    public void RecentStocksKeepFiveAndMoveARepeatToTheEnd()
    {
        var store = new RecentStockIdsStore();
        foreach (var code in new[] { "BBCA", "BBRI", "TLKM", "ASII", "UNVR", "BMRI", "BBRI" })
            store.AddStock(code);

        // Seven adds with a limit of five: BBCA is the one dropped, and BBRI, added a second time,
        // leaves its old place and goes last, so TLKM leads.
        Assert.Equal(new[] { "TLKM", "ASII", "UNVR", "BMRI", "BBRI" }, store.GetState().Select(id => id.Code));
        TestSettings.Restart();
        // A new store reads the persisted list, which must equal the live one.
        Assert.Equal(store.GetState(), new RecentStockIdsStore().GetState());
    }

    [Fact]
    public void FilterGroupsAreAddedRenamedGivenStocksAndRemoved()
    {
        // The store is built over a new empty groups object; its changes still reach the settings
        // file, as the restart below shows.
        var store = new RunningTradeFilterStockIdsStore(new RunningTradeFilterStockIds());
        store.AddGroup("Banks");
        store.AddStock("Banks", "BBCA");
        store.AddStock("Banks", "BBRI");
        store.RemoveStock("Banks", "BBCA");
        store.RenameGroup("Banks", "Finance");
        store.AddGroup("Mining");
        // A name another group has is refused and the group keeps its stocks.
        Assert.ThrowsAny<ArgumentException>(() => store.RenameGroup("Finance", "Mining"));
        store.RemoveGroup("Mining");

        TestSettings.Restart();
        var groups = AppSettings.CustomRunningTradeFilterStockIds;
        // Finance holds only BBRI: BBCA was removed before the rename, and the refused rename left
        // the group as it was.
        Assert.Equal(new[] { "BBRI" }, groups["Finance"]);
        Assert.True(groups.isAnyStock("Finance", "BBRI"));
        // The old name is gone after the rename.
        Assert.False(groups.isAnyGroup("Banks"));

        store.RemoveGroup("Finance");
        // Removing the last group leaves an empty persisted set.
        Assert.Empty(new RunningTradeFilterStockIdsStore(AppSettings.CustomRunningTradeFilterStockIds).GetState());
    }

    [Fact]
    public void RenamingTheSelectedGroupMovesTheSelection()
    {
        var store = new RunningTradeFilterStockIdsStore(new RunningTradeFilterStockIds());
        store.AddGroup("Mine");
        Store.RunningTradeFilterGroupSelectedStore.Set("Mine");
        // Renaming the selected group also changes the persisted selection.
        store.RenameGroup("Mine", "Ours");

        TestSettings.Restart();
        Assert.Equal("Ours", new RunningTradeFilterGroupSelectedStore().GetState());
    }

    [Fact]
    public void SavedNewsAddsReplacesWithFullTextAndRemoves()
    {
        var store = new SavedNewsCollectionStore();
        var internalNews = new InternalNews { Id = 1, Title = "Weekly outlook" };
        store.AddNews(internalNews);
        store.AddNews(new ExternalNewsSnippet { MessageNo = 7, Title = "Rates" });
        // SetContent replaces the saved snippet with MessageNo 7 by the full news with its
        // content.
        store.SetContent(new ExternalNews { MessageNo = 7, Title = "Rates", Content = "Full text" });
        store.RemoveNews(internalNews);

        TestSettings.Restart();
        // Only that item remains once the internal news is removed, and it is now an ExternalNews.
        var saved = Assert.IsType<ExternalNews>(Assert.Single(new SavedNewsCollectionStore().GetState()));
        Assert.Equal("Full text", saved.Content);
    }

    [Fact]
    public void LoginFormRemembersOrForgetsTheUser()
    {
        var store = new LoginFormStore();
        store.Set(new LoginForm("alice", "secret", true));
        // ClearPassword keeps the user ID, which survives the restart.
        store.ClearPassword();
        TestSettings.Restart();
        var remembered = new LoginFormStore().GetState();
        Assert.Equal("alice", remembered.UserId);

        store.Clear();
        TestSettings.Restart();
        // Clear removes the saved form, so a fresh store reads null.
        Assert.Null(new LoginFormStore().GetState());
        store.ClearPassword();
        // ClearPassword on a cleared store leaves a form without a user ID rather than null.
        Assert.Null(store.GetState().UserId);
    }

    [Fact]
    public void PinFormKeepsTheAccountIdUntilCleared()
    {
        var store = new PinLoginFormStore();
        store.SetBrokerAccountId("ACC-01");
        TestSettings.Restart();
        Assert.Equal("ACC-01", new PinLoginFormStore().GetState().BrokerAccountId);

        store.Clear();
        TestSettings.Restart();
        Assert.Null(new PinLoginFormStore().GetState().BrokerAccountId);
    }

    [Fact]
    public void PersistedSettingsReadBackAfterARestart()
    {
        new ChartModeStore().SetChartMode(ChartMode.Line);
        new MarketMoversViewModeStore().SetViewMode(ViewMode.Grid);
        new IndicesSortKeyStore().SortBy(SortKey.ChangePercent);

        TestSettings.Restart();
        Assert.Equal(ChartMode.Line, new ChartModeStore().GetState());
        Assert.Equal(ViewMode.Grid, new MarketMoversViewModeStore().GetState());
        Assert.Equal(SortKey.ChangePercent, new IndicesSortKeyStore().GetState());
    }

    [Fact]
    public void StockDecodesItsRemarksAndFiguresItsChange()
    {
        var stock = new Stock("BBCA", MarketType.RG, "Bank Central Asia", 100, 1000, "CDMO--A----------------", 1000m);
        Assert.True(stock.IsPreOpening);
        Assert.True(stock.IsSyariah);
        Assert.StartsWith("CDMO", stock.SpecialNotation1Short);
        Assert.Contains("Cum Dividend", stock.SpecialNotation1Long);

        // The figures follow from a price of 1050 against 1000: 1050 - 1000 = 50, and 50 / 1000 =
        // 5 percent.
        stock.UpdateWithStockQuote(1000m, 1000m, 1060m, 990m, 1050m, 500, 525000, 7,
            null, null, null, null, null, 0, 0, null, 0, 0, null, null, null, null, null, null, null);
        Assert.Equal(50m, stock.Change);
        Assert.Equal(5m, stock.ChangePercent);
    }

    [Fact]
    public async Task ThrottledDispatcherSendsEachBurstOnceWithItsTail()
    {
        // The reducer leaves the state unchanged; only the batches handed to the combining
        // function are observed.
        var store = new Store<int>((state, action) => state);
        var batches = new List<List<int>>();
        // The combiner records each batch and returns the batch's first action; the two intervals
        // are 100 ms and 200 ms.
        var dispatcher = new ThrottledDispatcher<int, Numbered>(store,
            list => { lock (batches) batches.Add(list.Select(n => n.Value).ToList()); return list.First(); },
            TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200));

        // Five actions sent back to back form one burst; the 600 ms pause is longer than both
        // intervals, so the next three form a second burst.
        for (var i = 0; i < 5; i++)
            dispatcher.Dispatch(new Numbered(i));
        await Task.Delay(600);
        for (var i = 5; i < 8; i++)
            dispatcher.Dispatch(new Numbered(i));
        await Task.Delay(600);

        lock (batches)
            Assert.Equal(new[] { new[] { 0, 1, 2, 3, 4 }, new[] { 5, 6, 7 } }, batches.Select(b => b.ToArray()));
    }

    /// <summary>
    /// A minimal action that carries the number the batches are checked by.
    /// </summary>
    record Numbered(int Value) : IAction;
}
