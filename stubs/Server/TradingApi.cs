// Stand-in for the trading server behind the app's AthenaClient (http://athena.example/trade/...): the users and their
// broker accounts from data/users.json, sessions (one per user), PIN login per account. Requests are form posts
// carrying "session" (and "account"); answers are JSON. Each later area maps its handlers in TradingApi.<Area>.cs.
using Newtonsoft.Json;

namespace POST.Server;

public static partial class TradingApi
{
    public sealed class User
    {
        public string UserId, Password;
        public List<Account> Accounts = new();
    }

    public sealed class Account
    {
        public string BrokerAccountId, Pin, CustomerName, CustomerType, Email;
        public decimal Cash, TradingLimit, IssuedPoin;
        public List<Holding> Holdings = new();
        public List<Order> Orders = new();
        public List<TradeDone> TradesDone = new();
        public BankAccount BankAccount;
        public List<TaxReportRequest> TaxReportRequests = new();
    }

    public sealed class Holding
    {
        public string StockCode;
        public long Lots;
        public decimal AveragePrice;
    }

    public sealed class Order
    {
        public string OrderId, StockCode, MarketType, Action, Status;
        public decimal Price;
        public long Lots, RemainingLots, TradedLots;
        public int Expiry;
        public DateTime Placed;
        public string TrackingCode;          // the first order's id, for an order placed by amending
        public DateTime? Updated;            // when it was amended or withdrawn
    }

    public sealed class TradeDone
    {
        public string TradeId, OrderId, StockCode, Action;
        public decimal Price;
        public long Lots;
        public DateTime TradeTime;
    }

    public sealed class BankAccount
    {
        public string BankName, BankAccountNumber, RdnAccountNumber, BankAccountHolderName;
    }

    /// <summary>A signed-in user; PinAccounts are the accounts whose PIN was entered in this session.</summary>
    public sealed class Session
    {
        public string Id;
        public User User;
        public readonly HashSet<string> PinAccounts = new();
    }

    /// <summary>One server's users and sessions. Handlers run under the market's lock, so they may touch both.</summary>
    public sealed class State
    {
        public readonly Market Market;
        public readonly Dictionary<string, User> Users;
        public readonly Dictionary<string, Session> Sessions = new();

        public State(Market market, IEnumerable<User> users)
        {
            Market = market;
            Users = users.ToDictionary(u => u.UserId, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Maps a call of a signed-in user; an unknown or ended session answers 401 (the app then shows SessionExpiredDialog).</summary>
        public void Map(HttpServer http, string path, Func<Session, HttpRequestData, HttpAnswer> handler) =>
            http.Map("POST", path, request =>
            {
                lock (Market.Sync)
                    return Sessions.TryGetValue(request.Form["session"] ?? "", out var session)
                        ? handler(session, request)
                        : new HttpAnswer(401, JsonConvert.SerializeObject(new { Message = "Your session has ended." }));
            });

        /// <summary>Maps a call on one of the user's accounts (form field "account") whose PIN was entered in this session.</summary>
        public void MapAccount(HttpServer http, string path, Func<Session, Account, HttpRequestData, HttpAnswer> handler) =>
            Map(http, path, (session, request) => session.PinAccounts.Contains(request.Form["account"] ?? "")
                ? handler(session, session.User.Accounts.First(a => a.BrokerAccountId == request.Form["account"]), request)
                : Refused("Log in to the account with its PIN first."));
    }

    public static HttpAnswer Refused(string message) => HttpAnswer.Json(new { IsSuccessStatusMessage = false, Message = message });

    public static HttpAnswer Done(string message = null) => HttpAnswer.Json(new { IsSuccessStatusMessage = true, Message = message });

    public static State Register(HttpServer http, Market market, string dataDir)
    {
        var state = new State(market, JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(Path.Combine(dataDir, "users.json"))));

        // A new login of a user ends the user's other session.
        http.Map("POST", "/trade/login", request =>
        {
            var form = request.Form;
            lock (market.Sync)
            {
                if (!state.Users.TryGetValue(form["userId"] ?? "", out var user) || user.Password != Decode(form["password"] ?? ""))
                    return Refused("Wrong user ID or password.");
                foreach (var old in state.Sessions.Values.Where(s => s.User == user).ToList())
                    state.Sessions.Remove(old.Id);
                var session = new Session { Id = Guid.NewGuid().ToString("N"), User = user };
                state.Sessions[session.Id] = session;
                return HttpAnswer.Json(new { IsSuccessStatusMessage = true, SessionId = session.Id });
            }
        });
        http.Map("POST", "/trade/logout", request =>
        {
            lock (market.Sync)
                state.Sessions.Remove(request.Form["session"] ?? "");
            return Done();
        });
        state.Map(http, "/trade/accounts", (session, request) =>
            HttpAnswer.Json(session.User.Accounts.Select(a => new { a.BrokerAccountId, a.CustomerName, a.CustomerType, a.Email })));
        state.Map(http, "/trade/pin/login", (session, request) =>
        {
            var account = session.User.Accounts.FirstOrDefault(a => a.BrokerAccountId == request.Form["account"]);
            if (account == null || account.Pin != request.Form["pin"])
                return Refused("Wrong PIN.");
            session.PinAccounts.Add(account.BrokerAccountId);
            return Done();
        });
        state.Map(http, "/trade/pin/validate", (session, request) =>
            session.PinAccounts.Contains(request.Form["account"] ?? "") ? Done() : Refused("The account's PIN was not entered."));

        MapOrders(http, state);
        MapPortfolio(http, state);
        MapOrderList(http, state);
        return state;
    }

    static partial void MapOrders(HttpServer http, State state);

    static partial void MapPortfolio(HttpServer http, State state);

    static partial void MapOrderList(HttpServer http, State state);

    // The app sends the password as Password.encrypt makes it: a marker, each character raised by the marker's code, a
    // second marker; the second one counts when the first is '0' + 40.
    static string Decode(string password)
    {
        if (password.Length < 2)
            return "";
        var marker = password[0] != '0' + 40 ? password[0] : password[^1];
        return new string(password[1..^1].Select(c => (char)(c - marker)).ToArray());
    }
}
