/*
 * Tests the Overview, Fund Withdrawal and Tax Report tabs of the portfolio page for account
 * 0101001 against the trading server. The constructor signs in, opens Portfolio & Account and
 * chooses the account, so every test starts on that page. Withdraw fills the withdrawal form with
 * a PIN, an amount and the first date offered, then passes both Execute steps. Tests then check
 * the toast or message shown and the cash on the server.
 */
using POST.DataSources;
using POST.Host;
using POST.Server;

namespace POST.Tests;

/// <summary>The portfolio page's three tabs used through the host's screen, signed in to account 0101001 on the server.</summary>
public sealed class PortfolioTests : AppTests
{
    public PortfolioTests()
    {
        LogIn();
        Do("menu", "tap Portfolio & Account");
        ChooseAccount();
    }

    /// <summary>The first request date the withdrawal form offers: today or the next working day.</summary>
    static string FirstDay => Enumerable.Range(0, 3).Select(n => DateTime.Today.AddDays(n))
        .First(day => day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday).ToString("dd MMM yyyy");

    static void Withdraw(string pin, string amount)
    {
        Do("tap Fund Withdrawal");
        Screen.WaitFor("Bank Central");
        Do("type entryPin " + pin, "type txtAmount " + amount, "pick pickerRequestDate " + FirstDay, "tap Execute");
        Screen.WaitFor("Fund Withdrawal Confirmation");
        Do("tap Execute");
    }

    [Fact]
    public async Task OverviewShowsTheCashAndHoldingsAndAfterAFilledBuyTheNewHolding()
    {
        Assert.Contains("Issued Poin  1,250", Screen.WaitFor("Cash T0  150,000,000"));
        Assert.Contains("BBCA  50  50  9,500", Screen.WaitFor("TLKM  120  120  3,300"));

        var previous = OnServer(_ => _server.Market.Stocks["BBRI"].Previous);
        // Prices the buy at 1.2 times the previous close, floored to its tick, so it can fill: a
        // previous close of 5,000 gives 6,000 before flooring.
        var price = Math.Floor(previous * 1.2M / Market.Tick(previous * 1.2M)) * Market.Tick(previous * 1.2M);
        Assert.True((await Headless.Run(() => AthenaClient.Current).PlaceBuyOrderAsync("0101001", "BBRI", "RG", price, 2, 0, CancellationToken.None)).IsSuccessStatusMessage);
        // Waits for the holding to exist on the server before tapping BtnRefresh.
        Until(() => OnServer(account => account.Holdings.Any(h => h.StockCode == "BBRI")), 60);
        Do("tap BtnRefresh");
        Screen.WaitFor("BBRI  2  2  " + price.ToString("N0"));
    }

    [Fact]
    public void WithoutAnAccountTheOverviewAndBankLinesShowNoneAndTheNextAccountShowsItsOwn()
    {
        Screen.WaitFor("BBCA  50  50  9,500");
        Do("tap Fund Withdrawal");
        Screen.WaitFor("Bank Central");
        Do("menu", "tap 0101001 (R) - Budi Santoso", "tap Continue without an account");
        Until(() => !Screen.Render().Contains("Bank Central"));
        Do("tap Overview");
        Until(() => !Screen.Render().Contains("9,500"));
        Do("tap No Account Selected");
        ChooseAccount("0101002", "654321");
        Screen.WaitFor("UNVR  30  30  2,900");
        Do("tap Fund Withdrawal");
        Screen.WaitFor("Bank Syariah");
    }

    [Fact]
    public void AWithdrawalWithinTheCashIsConfirmedAndLowersIt()
    {
        Withdraw("123456", "1000000");
        Until(() => ToastMessage.Last == "Fund Withdrawal Request sent.");
        // The cash is the 150,000,000 start less the 1,000,000 withdrawn, and the amount field is
        // cleared afterwards.
        Assert.Equal(149000000M, OnServer(account => account.Cash));
        Assert.Contains("[txtAmount: ]", Screen.Render());
    }

    [Fact]
    public void AWithdrawalPastTheCashOrWithAWrongPinShowsTheServersReason()
    {
        // One more than the 150,000,000 cash.
        Withdraw("123456", "150000001");
        Screen.WaitFor("Fund Withdrawal Request Failed. The amount is more than the withdrawable cash of 150,000,000!");
        Do("tap OK");
        Withdraw("000000", "1000");
        Screen.WaitFor("Fund Withdrawal Request Failed. Wrong PIN!");
        // Neither failed request changes the cash.
        Assert.Equal(150000000M, OnServer(account => account.Cash));
    }

    [Fact]
    public void AnEmptyAmountIsCaughtOnTheForm()
    {
        Do("tap Fund Withdrawal", "type entryPin 123456", "pick pickerRequestDate " + FirstDay, "tap Execute");
        Assert.Equal("Input Amount!", ToastMessage.Last);
        Assert.DoesNotContain("Fund Withdrawal Confirmation", Screen.Render());
    }

    [Fact]
    public void ATaxReportRequestForAYearAndTypeReachesTheServer()
    {
        var year = DateTime.Today.Year - 2;
        Do("tap Tax Report");
        Screen.WaitFor("budi@mail.example");
        Do("pick pickerReportType Buy", "pick pickerRequestYear " + year, "tap Request");
        Screen.WaitFor("Tax Report Request Confirmation");
        Do("tap Request");
        Until(() => OnServer(account => account.TaxReportRequests.Count) == 1);
        // Picking Buy must be stored as OrderType "B" with ReportType 0, for the year chosen.
        Assert.Equal((year, 0, "B"), OnServer(account => account.TaxReportRequests.Select(r => (r.ReportYear, r.ReportType, r.OrderType)).Single()));
    }
}
