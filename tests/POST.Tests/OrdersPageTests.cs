/*
 * Tests the orders page, its order list and trades done, against the trading server for account
 * 0101001. Buy places orders straight through AthenaClient at a fraction of the last price,
 * rounded down to a valid tick. The tests use 0.85 to leave an order open and 1.1 to let it match.
 * OnServer reads the account's orders from the client, and Shown reads the list bound to the
 * current OrdersPage's first child, so each test can compare the two. OpenOrders opens the side
 * menu, taps Orders and waits for the expected row count.
 */
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.Host;
using POST.Models;
using POST.Pages;
using POST.Server;
using POST.Stores;
using Xamarin.Forms;

namespace POST.Tests;

/// <summary>The orders page used through the host's screen, signed in to account 0101001 on the server.</summary>
public sealed class OrdersPageTests : AppTests
{
    public OrdersPageTests()
    {
        LogIn();
        Until(() => Store.StockById.GetState().Keys.Any(id => id.Code == "TLKM"));
        Do("menu", "tap No Account Selected");
        ChooseAccount();
    }

    /// <summary>Buys at about the fraction of the stock's last price, on its ticks; returns the price.</summary>
    static decimal Buy(string code, decimal fraction, long lots, string board = "RG")
    {
        var target = StockOf(code).LastOrPrevious.Value * fraction;
        // Floors to the tick that applies at the target: a target of 8,080 with a tick of 25 gives
        // 8,075.
        var price = Math.Floor(target / Market.Tick(target)) * Market.Tick(target);
        var answer = AthenaClient.Current.PlaceBuyOrderAsync("0101001", code, board, price, lots, 0, CancellationToken.None).Result;
        // A sent order's answer never reads as a refusal code ("8", "9", "10").
        Assert.True(answer.IsSuccessStatusMessage && !int.TryParse(answer.Message, out _));
        return price;
    }

    static List<Order> OnServer() => AthenaClient.Current.GetOrdersAsync("0101001", CancellationToken.None).Result;

    /// <summary>The orders the list shows, in its row order.</summary>
    static List<Order> Shown() => Headless.Run(() => (MainPage.NavigationPage.CurrentPage as OrdersPage)?.Children[0].BindingContext as List<Order> ?? new List<Order>());

    static void OpenOrders(int rows)
    {
        Headless.Run(() => ((MainPage)Application.Current.MainPage).IsPresented = true);
        Do("tap Orders");
        Until(() => Shown().Count == rows);
    }

    [Fact]
    public void PlacedOrdersShowInTheListWithTheirStatusAndTotals()
    {
        var (bbca, tlkm) = (Buy("BBCA", 0.85M, 2), Buy("TLKM", 0.85M, 3));
        OpenOrders(2);
        Assert.Equal(OnServer().Select(o => (o.OrderId, o.StockCode, o.OrderStatus)), Shown().Select(o => (o.OrderId, o.StockCode, o.OrderStatus)));
        Assert.All(Shown(), o => Assert.Equal(OrderStatus.Open, o.OrderStatus));
        // The totals line shows a value, then 0, then the value again. Each order's value is price
        // × lots × 100 shares, so 2 lots at 8,075 count 1,615,000.
        var screen = Screen.WaitFor($"{bbca * 200 + tlkm * 300:N0}  0  {bbca * 200 + tlkm * 300:N0}");
        Assert.Contains($"{bbca:N0}", screen);
        Assert.Contains("Open", screen);
    }

    [Fact]
    public void AnOrderOnTheTNBoardCountsInTheTotalsAndOpens()
    {
        var price = Buy("BBCA", 0.85M, 2, "TN");
        OpenOrders(1);
        Screen.WaitFor($"{price * 200:N0}  0  {price * 200:N0}");
        Do($"tap {price:N0}");
        Screen.WaitFor("AMEND / WITHDRAW");
    }

    [Fact]
    public void TradesAndOrdersFollowTheAccountChosenWhileTheyShowAndWithoutOneShowNone()
    {
        // Under the market lock, adds one trade done to each of the demo user's first two
        // accounts: ASII to the first and UNVR to the second. The trades shown then reveal which
        // account is chosen.
        lock (_server.Market.Sync)
            foreach (var (account, code) in new[] { (0, "ASII"), (1, "UNVR") })
                _server.Trading.Users["demo"].Accounts[account].TradesDone.Add(new TradingApi.TradeDone
                    { TradeId = "T1", OrderId = "1", StockCode = code, Action = "Buy", Price = 2900, Lots = 3, TradeTime = DateTime.Now });
        Buy("BBCA", 0.85M, 2);
        Screen.Do("notify trade");
        Screen.WaitFor("ASII  BUY  2,900  3");
        Do("tap Order List");
        Until(() => Shown().Count == 1);
        // Continuing without an account must empty both the order list and the trades.
        Do("menu", "tap 0101001 (R) - Budi Santoso", "tap Continue without an account");
        Until(() => Shown().Count == 0);
        Do("tap Trade Done");
        Until(() => !Screen.Render().Contains("ASII"));
        Do("tap No Account Selected");
        // Chooses the second account with its own credentials, whose trade is UNVR.
        ChooseAccount("0101002", "654321");
        Screen.WaitFor("UNVR  BUY  2,900  3");
    }

    [Fact]
    public void SortingByAColumnReordersTheRowsAndATapOpensTheOrderShown()
    {
        var (bbca, tlkm) = (Buy("BBCA", 0.85M, 2), Buy("TLKM", 0.85M, 3));
        OpenOrders(2);
        // Two taps on Price, then a third, must give the two opposite orders, both in the bound
        // list and on screen.
        Do("tap Price", "tap Price");
        Assert.Equal(new[] { tlkm, bbca }, Shown().Select(o => o.Price));
        var screen = Screen.Render();
        Assert.True(screen.IndexOf($"{tlkm:N0}") < screen.IndexOf($"{bbca:N0}"));
        Do("tap Price");
        Assert.Equal(new[] { bbca, tlkm }, Shown().Select(o => o.Price));

        Do($"tap {tlkm:N0}");
        Assert.Contains($"Order ID  {OnServer().Single(o => o.StockCode == "TLKM").OrderId}", Screen.WaitFor("AMEND / WITHDRAW"));
    }

    [Fact]
    public void AmendingAnOpenOrderAndWithdrawingItChangeItOnTheServerAndInTheList()
    {
        var price = Buy("BBCA", 0.85M, 2);
        OpenOrders(1);
        // One tick below the original price, using the tick at that price.
        var lower = price - Market.Tick(price);
        Do($"tap {price:N0}", $"type New Price {lower}", "type New Lot 3", "tap AMEND");
        Until(() => ToastMessage.Last == "Order amended.");
        var orders = OnServer();
        Assert.Equal((OrderStatus.Amended, 0L), (orders[0].OrderStatus, orders[0].RemainingVolume));
        // Amending keeps the first order as Amended with nothing remaining. A second, open order
        // at the new price and 3 lots carries the same tracking code.
        Assert.Equal((OrderStatus.Open, lower, 3L, orders[0].OrderTrackingCode), (orders[1].OrderStatus, orders[1].Price, orders[1].Volume, orders[1].OrderTrackingCode));
        Until(() => Shown().Select(o => o.OrderStatus).SequenceEqual(new[] { OrderStatus.Amended, OrderStatus.Open }));

        Do($"tap {lower:N0}", "tap WITHDRAW", "tap Yes");
        Until(() => ToastMessage.Last == "Order withdrawn.");
        Assert.Equal(OrderStatus.Withdrawn, OnServer()[1].OrderStatus);
        Until(() => Shown()[1].OrderStatus == OrderStatus.Withdrawn);
        Screen.WaitFor("Withdrawn");
    }

    [Fact]
    public void AFilledOrderShowsInTradesDoneAndOpensItsInformation()
    {
        var price = Buy("BBCA", 1.1M, 2);
        // Checks every 200 ms, for up to a minute, until the server matches the order placed above
        // the last price.
        Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(200); return OnServer()[0].OrderStatus == OrderStatus.Matched; }, 60000));
        Screen.Do("notify trade");
        Screen.WaitFor($"BBCA  BUY  {price:N0}  2");
        Do("tap BBCA");
        var screen = Screen.WaitFor("ORDER INFORMATION");
        Assert.Contains($"Order ID  {OnServer()[0].OrderId}", screen);
        Assert.Contains("Status  Matched", screen);
    }

    [Fact]
    public void AnOrdersTrackingRowsAppear()
    {
        var price = Buy("BBCA", 0.85M, 2);
        var (first, lower) = (OnServer()[0].OrderId, price - Market.Tick(price));
        // Amends through the client before the page opens, so the page must load both rows and
        // show them in the tracking view.
        Assert.True(AthenaClient.Current.AmendOrderAsync("0101001", first, lower, 4, CancellationToken.None).Result.IsSuccessStatusMessage);
        OpenOrders(2);
        Do($"tap {lower:N0}", "tap TRACKING");
        // Tracking rows show ID, volume, remaining and status: the new order with 4 of 4 open, and
        // the first with 2 and 0 left, Amended.
        var screen = Screen.WaitFor($"{OnServer()[1].OrderId}  4  4  Open");
        Assert.Contains($"{first}  2  0  Amended", screen);
        Assert.Equal(2, Headless.Run(() => Store.OrderTrackingStore.GetState().Count));
    }
}
