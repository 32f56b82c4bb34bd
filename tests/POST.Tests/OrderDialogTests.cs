/*
 * Exercises the order dialog while signed in with an account chosen, checking what it sends
 * against the account on the server. The constructor signs in, waits until BBCA is in the stock
 * store and chooses an account from the menu. Open keeps the dialog from OpenOrderDialog in a
 * field, so tests can read its Price and Lot on the UI thread. Send walks through the volume entry
 * and both confirmation steps. Refusals are checked by their message and by the server holding no
 * orders.
 */
using System.Text.RegularExpressions;
using POST.Dialogs;
using POST.Host;
using POST.Models;
using POST.Server;
using POST.Stores;
using Rg.Plugins.Popup.Services;

namespace POST.Tests;

/// <summary>The order dialog used through the host's screen, signed in to account 0101001 on the server.</summary>
public sealed class OrderDialogTests : AppTests
{
    /// <summary>
    /// Set by each Open call; a later open replaces it.
    /// </summary>
    OrderDialog _dialog;

    public OrderDialogTests()
    {
        LogIn();
        Until(() => Store.StockById.GetState().Keys.Any(id => id.Code == "BBCA"));
        Do("menu", "tap No Account Selected");
        ChooseAccount();
    }

    Stock Open(OrderAction action, string code = "BBCA")
    {
        (var stock, _dialog) = OpenOrderDialog(action, code);
        return stock;
    }

    string Send(string lots)
    {
        // The first CONFIRM opens the "Confirm Order" summary and the second one sends; Send
        // returns the screen shown after sending.
        Do("tap lblVolume", "type entryVolume " + lots, "tap OK", "tap CONFIRM");
        Screen.WaitFor("Confirm Order");
        return Do("tap CONFIRM");
    }

    [Fact]
    public void BuyOfTwoLotsAtAValidPriceIsSentAndKeptOpenOnTheServer()
    {
        _server.Market.Dispose(); // a moving market could fill the order
        Open(OrderAction.Buy);
        var price = Headless.Run(() => _dialog.Price);
        Send("2");
        Screen.WaitFor("ORDER SENT");
        var order = OnServer(account => account.Orders.Single());
        // The server's order must carry the dialog's default price and 2 lots, compared as a long.
        Assert.Equal(("BBCA", "Buy", "Open", price, 2L), (order.StockCode, order.Action, order.Status, order.Price, order.Lots));
    }

    [Fact]
    public void AllLimitAndAllCashSizeTheLotsFromTheLimitAndFee()
    {
        // Cost of one lot is shares per lot times price, times a 0.15% fee factor: 100 shares at
        // 9,500 give 950,000 × 1.0015 = 951,425.
        var lot = Open(OrderAction.Buy).SharesPerLot.Value * Headless.Run(() => _dialog.Price) * 1.0015M;
        // Balances with cents, as fees leave them.
        OnServer(account => account.TradingLimit += 0.5M);
        OnServer(account => account.Cash += 0.25M);
        Do("tap lblVolume", "tap All Limit");
        // All Limit must set the lot count to the limit divided by that cost, rounded down. The
        // added cents make the division inexact, so the rounding is tested.
        Until(() => _dialog.Lot.Value == Math.Floor(OnServer(account => account.TradingLimit) / lot));
        Do("tap lblVolume", "tap All Cash");
        Until(() => _dialog.Lot.Value == Math.Floor(OnServer(account => account.Cash) / lot));
    }

    [Fact]
    public void BuyBeyondTheLimitShowsNotEnoughTradingLimit()
    {
        Open(OrderAction.Buy);
        Send("5000");
        // The refusal must come with its message and leave no order on the server.
        Screen.WaitFor("Not enough trading limit.");
        Assert.Empty(OnServer(account => account.Orders));
    }

    [Fact]
    public void SellOpensTheSellEditorForAHeldStockAndIsRefusedBeyondTheHolding()
    {
        Open(OrderAction.Sell, "ADRO");
        Screen.Do("tap lblVolume");
        // ADRO's volume editor offers no All Volume. The popups are closed before the next dialog
        // opens.
        Assert.DoesNotContain("All Volume", Screen.WaitFor("Set Volume (Lot)"));
        Headless.Run(() => PopupNavigation.Instance.PopAllAsync());

        Open(OrderAction.Sell);
        Screen.Do("tap lblVolume");
        // BBCA's editor offers All Volume for the 50 lots held, so 60 lots must be refused.
        Screen.WaitFor("All Volume (50 Lot)");
        Do("type entryVolume 60", "tap OK", "tap CONFIRM", "tap CONFIRM");
        Screen.WaitFor("Not enough volume.");
        Assert.Empty(OnServer(account => account.Orders));
    }

    [Fact]
    public void ConfirmWithNoVolumeShowsAToast()
    {
        Open(OrderAction.Buy);
        Do("tap CONFIRM");
        Assert.Equal("Volume can not null.", ToastMessage.Last);
        Assert.DoesNotContain("Confirm Order", Screen.Render());
    }

    [Fact]
    public void PriceLadderOffersOnlyValidTicksAndATappedBookLevelSetsThePrice()
    {
        Open(OrderAction.Buy);
        // Reads every price line of the ladder, with or without a check mark: "✓ 9,500 IDR" gives
        // 9500.
        var prices = Regex.Matches(Do("tap lblPrice"), @"^\s*(?:✓\s+)?([\d,]+)\s+IDR$", RegexOptions.Multiline)
            .Select(m => decimal.Parse(m.Groups[1].Value.Replace(",", ""))).ToList();
        Assert.True(prices.Count > 20);
        // Each price must be a whole multiple of the tick that applies at that price.
        Assert.All(prices, price => Assert.Equal(0, price % Market.Tick(price)));
        Do("tap " + prices[0].ToString("N0"));
        Assert.Equal(prices[0], Headless.Run(() => _dialog.Price));

        // Waits for a best ask before stopping the market, so there is one to read.
        Until(() => Store.OrderBookTwoColumn.GetState().BestAsk != null);
        _server.Market.Dispose(); // holds the book still, so the ask stays where it is read
        Thread.Sleep(600);
        var ask = Headless.Run(() => Store.OrderBookTwoColumn.GetState().BestAsk.Value);
        Screen.WaitFor(ask.ToString("N0"));
        Do("tap " + ask.ToString("N0"));
        Assert.Equal(ask, Headless.Run(() => _dialog.Price));
    }

    [Fact]
    public void TheBoardAndExpiryChoicesReachTheOrder()
    {
        Open(OrderAction.Buy);
        Do("tap lblTN", "tap lblSession");
        Send("1");
        Screen.WaitFor("ORDER SENT");
        var order = OnServer(account => account.Orders.Single());
        // The TN board and session choices must arrive on the server as MarketType "TN" and Expiry
        // 1.
        Assert.Equal(("TN", 1), (order.MarketType, order.Expiry));
    }
}
