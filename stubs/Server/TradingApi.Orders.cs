// Stand-in for the trading server's order calls (http://athena.example/trade/order/buy|sell, tradinglimit,
// portfolio/ai1): each order is checked against the account's trading limit, open orders, holdings and the
// exchange's lot and tick rules and kept open; a market trade at or through its price fills it, moving cash and holdings.
using System.Globalization;

namespace POST.Server;

public static partial class TradingApi
{
    const decimal FeeBuy = 0.0015M, FeeSell = 0.0025M;
    const long MaxLots = 50000;
    static int _lastId;

    static partial void MapOrders(HttpServer http, State state)
    {
        state.MapAccount(http, "/trade/order/buy", (session, account, request) => PlaceOrder(state, account, request, "Buy"));
        state.MapAccount(http, "/trade/order/sell", (session, account, request) => PlaceOrder(state, account, request, "Sell"));
        state.MapAccount(http, "/trade/tradinglimit", (session, account, request) => HttpAnswer.Json(new
        {
            CashT1 = account.TradingLimit - Reserved(state, account),
            CashT3 = account.Cash - Reserved(state, account),
            FeeBuy,
        }));
        state.MapAccount(http, "/trade/portfolio/ai1", (session, account, request) => HttpAnswer.Json(new
        {
            portfStock = account.Holdings.Select(holding =>
            {
                var stock = state.Market.Stocks[holding.StockCode];
                var last = stock.Last == 0 ? stock.Previous : stock.Last;
                var value = last * holding.Lots * stock.SharesPerLot;
                return new
                {
                    id = $"{account.BrokerAccountId}.{stock.Code}", stockCode = stock.Code, lastPrice = last, volume = holding.Lots, avg = holding.AveragePrice,
                    availVolume = holding.Lots - Selling(account, stock.Code), gainLoss = value - holding.AveragePrice * holding.Lots * stock.SharesPerLot, haircutVal = value,
                };
            }),
        }));
        state.Market.Traded += trade =>
        {
            lock (state.Market.Sync)
                Fill(state, trade);
        };
    }

    /// <summary>Refuses with "9" past the trading limit, "10" without the stock, "8" past its unsold lots.</summary>
    static HttpAnswer PlaceOrder(State state, Account account, HttpRequestData request, string action)
    {
        var form = request.Form;
        if (!state.Market.Stocks.TryGetValue(form["stockCode"] ?? "", out var stock))
            return Refused("Unknown stock.");
        if (!decimal.TryParse(form["price"], NumberStyles.Number, CultureInfo.InvariantCulture, out var price) || price <= 0 || price % Market.Tick(price) != 0)
            return Refused("The price is not on the exchange's ticks.");
        if (!decimal.TryParse(form["lot"], NumberStyles.Number, CultureInfo.InvariantCulture, out var lot) || lot % 1 != 0 || lot < 1 || lot > MaxLots)
            return Refused($"An order is a whole number of lots from 1 to {MaxLots:N0}.");
        if (form["marketType"] is not ("RG" or "TN" or "NG") || form["expiry"] is not ("0" or "1"))
            return Refused("Unknown board or expiry.");
        var lots = (long)lot;
        if (action == "Buy" && price * lots * stock.SharesPerLot * (1 + FeeBuy) > account.TradingLimit - Reserved(state, account))
            return Refused("9");
        if (action == "Sell" && !account.Holdings.Any(h => h.StockCode.Equals(stock.Code, StringComparison.OrdinalIgnoreCase)))
            return Refused("10");
        if (action == "Sell" && lots > account.Holdings.First(h => h.StockCode.Equals(stock.Code, StringComparison.OrdinalIgnoreCase)).Lots - Selling(account, stock.Code))
            return Refused("8");
        var order = new Order
        {
            OrderId = Interlocked.Increment(ref _lastId).ToString(), StockCode = stock.Code, MarketType = form["marketType"], Action = action, Status = "Open",
            Price = price, Lots = lots, RemainingLots = lots, Expiry = int.Parse(form["expiry"]), Placed = DateTime.Now,
        };
        account.Orders.Add(order);
        // Not the bare id: the app reads "8", "9" and "10" as refusals.
        return Done($"Order {order.OrderId} sent.");
    }

    /// <summary>What the account's open buy orders will cost, fee included.</summary>
    static decimal Reserved(State state, Account account) =>
        account.Orders.Where(o => o.Status == "Open" && o.Action == "Buy")
            .Sum(o => o.Price * o.RemainingLots * state.Market.Stocks[o.StockCode].SharesPerLot * (1 + FeeBuy));

    /// <summary>Lots of the stock that the account's open sell orders offer.</summary>
    static long Selling(Account account, string stockCode) =>
        account.Orders.Where(o => o.Status == "Open" && o.Action == "Sell" && o.StockCode.Equals(stockCode, StringComparison.OrdinalIgnoreCase)).Sum(o => o.RemainingLots);

    /// <summary>Fills each open order of the trade's stock and board whose price the trade reached, at the order's price.</summary>
    static void Fill(State state, TradeRecord trade)
    {
        var stock = state.Market.Stocks[trade.StockCode];
        foreach (var account in state.Users.Values.SelectMany(u => u.Accounts))
            foreach (var order in account.Orders.Where(o => o.Status == "Open" && o.StockCode == trade.StockCode && o.MarketType == trade.Board
                         && (o.Action == "Buy" ? trade.Price <= o.Price : trade.Price >= o.Price)).ToList())
            {
                var holding = account.Holdings.FirstOrDefault(h => h.StockCode.Equals(order.StockCode, StringComparison.OrdinalIgnoreCase));
                var value = order.Price * order.RemainingLots * stock.SharesPerLot;
                if (order.Action == "Buy")
                {
                    if (holding == null)
                        account.Holdings.Add(holding = new Holding { StockCode = order.StockCode });
                    holding.AveragePrice = (holding.AveragePrice * holding.Lots + order.Price * order.RemainingLots) / (holding.Lots + order.RemainingLots);
                    holding.Lots += order.RemainingLots;
                    value = -value * (1 + FeeBuy);
                }
                else
                {
                    if (holding == null || holding.Lots < order.RemainingLots)
                        continue;
                    holding.Lots -= order.RemainingLots;
                    if (holding.Lots == 0)
                        account.Holdings.Remove(holding);
                    value *= 1 - FeeSell;
                }
                account.Cash += value;
                account.TradingLimit += value;
                account.TradesDone.Add(new TradeDone
                {
                    TradeId = Interlocked.Increment(ref _lastId).ToString(), OrderId = order.OrderId, StockCode = order.StockCode, Action = order.Action,
                    Price = order.Price, Lots = order.RemainingLots, TradeTime = trade.Time,
                });
                (order.TradedLots, order.RemainingLots, order.Status) = (order.Lots, 0, "Matched");
            }
    }
}
