// Stand-in for the trading server's portfolio calls (http://athena.example/trade/portfolio/overview, bankaccount,
// cash/withdraw, taxreport): an account's totals from its cash, limit, holdings at market prices and today's trades;
// withdrawals to its registered bank account within its withdrawable cash; tax report requests, kept per account.
using System.Globalization;

namespace POST.Server;

public static partial class TradingApi
{
    public sealed class TaxReportRequest
    {
        public int ReportYear, ReportType;
        public string OrderType;
        public DateTime Requested;
    }

    static partial void MapPortfolio(HttpServer http, State state)
    {
        state.MapAccount(http, "/trade/portfolio/overview", (session, account, request) =>
        {
            var stocks = state.Market.Stocks;
            decimal Last(string code) => stocks[code].Last == 0 ? stocks[code].Previous : stocks[code].Last;
            var stockValue = account.Holdings.Sum(h => Last(h.StockCode) * h.Lots * stocks[h.StockCode].SharesPerLot);
            // Today's trades settle on T+2: T0 and T1 still hold the cash from before them.
            var netToday = account.TradesDone.Where(t => t.TradeTime.Date == DateTime.Today)
                .Sum(t => t.Price * t.Lots * stocks[t.StockCode].SharesPerLot * (t.Action == "Buy" ? -(1 + FeeBuy) : 1 - FeeSell));
            var previous = account.Cash - netToday;
            return HttpAnswer.Json(new
            {
                AccountName = account.CustomerName, RDN = account.BankAccount?.RdnAccountNumber, StockValue = stockValue,
                TradingLimit = account.TradingLimit - Reserved(state, account), PreviousBalance = previous, NetToday = netToday, EndBalance = account.Cash,
                account.IssuedPoin,
                CallRatio = account.Cash < 0 && stockValue > 0 ? Math.Round(-account.Cash / stockValue * 100, 2) : 0,
                CashOnT0 = previous, CashOnT1 = previous, CashOnT2 = account.Cash, AssetValue = stockValue + account.Cash,
                GainLossTotal = account.Holdings.Sum(h => (Last(h.StockCode) - h.AveragePrice) * h.Lots * stocks[h.StockCode].SharesPerLot),
            });
        });
        state.MapAccount(http, "/trade/bankaccount", (session, account, request) => HttpAnswer.Json(account.BankAccount));
        state.MapAccount(http, "/trade/cash/withdraw", (session, account, request) =>
        {
            var form = request.Form;
            var withdrawable = account.Cash - Reserved(state, account);
            decimal.TryParse(form["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount);
            string reason = form["pin"] != account.Pin ? "Wrong PIN"
                : !DateTime.TryParseExact(form["date"], "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) || date < DateTime.Today ? "The request date has passed"
                : amount <= 0 ? "The amount is not valid"
                : form["bankAccountNumber"] != account.BankAccount?.BankAccountNumber ? "Not the account's registered bank account"
                : amount > withdrawable ? "The amount is more than the withdrawable cash of " + Math.Max(0, withdrawable).ToString("N0", CultureInfo.InvariantCulture)
                : null;
            if (reason != null)
                return Refused("false\n" + reason);
            account.Cash -= amount;
            account.TradingLimit -= amount;
            return Done("true\n");
        });
        state.Map(http, "/trade/taxreport", (session, request) =>
        {
            var form = request.Form;
            var account = session.User.Accounts.FirstOrDefault(a => int.TryParse(a.BrokerAccountId, out var no) && no.ToString(CultureInfo.InvariantCulture) == form["customerNo"]);
            if (account == null || string.IsNullOrEmpty(account.Email))
                return Refused("No account with a registered e-mail has this customer number.");
            if (!int.TryParse(form["reportYear"], out var year) || year >= DateTime.Today.Year)
                return Refused("Reports are made for past years only.");
            if (!(form["reportType"] == "1" || form["reportType"] == "0" && form["orderType"] is "S" or "B" or "A"))
                return Refused("Unknown report type.");
            account.TaxReportRequests.Add(new TaxReportRequest { ReportYear = year, ReportType = int.Parse(form["reportType"]), OrderType = form["orderType"], Requested = DateTime.Now });
            return Done($"The report will be sent to {account.Email}.");
        });
    }
}
