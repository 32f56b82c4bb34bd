// Stand-in for the trading server's order-list calls (http://athena.example/trade/orders, order/amend, order/withdraw,
// tradesdone) and the order tracking rows the data feed sends: all kept from the orders the account placed and the
// fills of the market. An amendment closes the order as Amended and places a new one under its tracking code.
using System.Globalization;
using System.Runtime.CompilerServices;

namespace POST.Server;

public static partial class TradingApi
{
    static readonly ConditionalWeakTable<Market, State> StateOfMarket = new();

    static partial void MapOrderList(HttpServer http, State state)
    {
        StateOfMarket.AddOrUpdate(state.Market, state);
        state.MapAccount(http, "/trade/orders", (session, account, request) => HttpAnswer.Json(account.Orders.Select(o =>
        {
            var stock = state.Market.Stocks[o.StockCode];
            return new
            {
                o.OrderId, OrderTrackingCode = o.TrackingCode ?? o.OrderId, o.StockCode, o.MarketType, o.Action, o.Price, Volume = o.Lots, RemainingVolume = o.RemainingLots,
                TradedVolume = o.TradedLots, OrderStatus = o.Status, o.Placed,
                Queue = o.Status == "Open" && (o.Action == "Buy" ? stock.Bids : stock.Offers).TryGetValue(o.Price, out var level) ? level.Volume / stock.SharesPerLot : 0,
            };
        })));
        state.MapAccount(http, "/trade/order/amend", (session, account, request) => Amend(state, account, request));
        state.MapAccount(http, "/trade/order/withdraw", (session, account, request) =>
        {
            var order = account.Orders.FirstOrDefault(o => o.OrderId == request.Form["orderId"] && o.Status == "Open");
            if (order == null)
                return Refused("The order is no longer open.");
            (order.Status, order.RemainingLots, order.Updated) = ("Withdrawn", 0, DateTime.Now);
            return Done(order.OrderId);
        });
        state.MapAccount(http, "/trade/tradesdone", (session, account, request) => HttpAnswer.Json(account.TradesDone.Select(t => new
        {
            t.TradeId, t.OrderId, TradeTime = t.TradeTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture), t.StockCode, OrderAction = t.Action, t.Price, Volume = t.Lots,
        })));
    }

    /// <summary>Checks the new price and lots as a new order would be checked, with the old order's lots freed.</summary>
    static HttpAnswer Amend(State state, Account account, HttpRequestData request)
    {
        var order = account.Orders.FirstOrDefault(o => o.OrderId == request.Form["orderId"] && o.Status == "Open");
        if (order == null)
            return Refused("The order is no longer open.");
        var (remaining, count) = (order.RemainingLots, account.Orders.Count);
        (order.Status, order.RemainingLots, order.Updated) = ("Amended", 0, DateTime.Now);
        var answer = PlaceOrder(state, account, new HttpRequestData
        {
            Body = $"stockCode={order.StockCode}&marketType={order.MarketType}&expiry={order.Expiry}&price={Uri.EscapeDataString(request.Form["price"] ?? "")}&lot={Uri.EscapeDataString(request.Form["lot"] ?? "")}",
        }, order.Action);
        if (account.Orders.Count == count)
            (order.Status, order.RemainingLots, order.Updated) = ("Open", remaining, null);
        else
            account.Orders[^1].TrackingCode = order.TrackingCode ?? order.OrderId;
        return answer;
    }

    /// <summary>The data feed's OrderTracking rows of a tracking code: each order under it, its last change and volumes in shares.</summary>
    public static List<(long OrderNo, DateTime Time, string Status, long Volume, long Remaining)> Tracking(Market market, string code)
    {
        if (!StateOfMarket.TryGetValue(market, out var state))
            return new();
        return state.Users.Values.SelectMany(u => u.Accounts).SelectMany(a => a.Orders.Where(o => (o.TrackingCode ?? o.OrderId) == code).Select(o =>
        {
            var shares = market.Stocks[o.StockCode].SharesPerLot;
            var time = a.TradesDone.LastOrDefault(t => t.OrderId == o.OrderId)?.TradeTime ?? o.Updated ?? o.Placed;
            return (long.Parse(o.OrderId), time, o.Status, o.Lots * shares, o.RemainingLots * shares);
        })).ToList();
    }
}
