using POST.DataSources.DataFeedMessages;
using POST.Dialogs;
using POST.Host;
using POST.Models;
using POST.Server;
using POST.Stores;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using static POST.DataSources.DataFeedClient;

namespace POST.Tests;

/// <summary>The app started on the headless host against a server of its own, from a feed and stores cleared of earlier servers.</summary>
public abstract class AppTests : IDisposable
{
    protected readonly PostServer _server = PostServer.Start(0, 0);

    protected AppTests()
    {
        Environment.SetEnvironmentVariable("POST_SERVER", _server.HttpUrl);
        Environment.SetEnvironmentVariable("POST_DATAFEED", _server.FeedEndpoint);
        Headless.Init();
        Headless.Run(() =>
        {
            StateManager.Current.StopClient();
            var state = StateManager.Current.State;
            (state.StockInitState, state.StockInitRequestedOrReceived, state.SubscribedToAllStocks) = (StockInitState.NotRequested, null, false);
            state.StockInitMessages.Clear();
            state.SubscribedStocks.Clear();
            Store.StockById.Init(Array.Empty<StockInitMessage>());
            Store.OrderBook.Clear(new StockId("", MarketType.RG));
            Store.OrderBookTwoColumn.Clear(new StockId("", MarketType.RG));
        });
        StartApp();
        Until(() => StateManager.Current.IsConnected);
    }

    public virtual void Dispose()
    {
        Headless.Alert = null;
        Headless.RunAsync(() => PopupNavigation.Instance.PopAllAsync()).Wait();
        Headless.Run(() =>
        {
            Application.Current.SendSleep();
            Store.AthenaSession.Logout();
            Store.TradingAccounts.Clear();
        });
        Environment.SetEnvironmentVariable("POST_SERVER", null);
        Environment.SetEnvironmentVariable("POST_DATAFEED", null);
        _server.Dispose();
    }

    protected static void StartApp()
    {
        // An App's finalizer stops the shared feed client; the tests' earlier Apps must not.
        Headless.Run(() => { var app = new App(); GC.SuppressFinalize(app); app.SendStart(); });
        Headless.Settle();
    }

    /// <summary>Polls get on the UI thread until ok holds; throws with the screen after the time.</summary>
    protected static T Until<T>(Func<T> get, Func<T, bool> ok, int seconds = 20)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); ; Thread.Sleep(50))
        {
            var value = Headless.Run(get);
            if (ok(value)) return value;
            if (DateTime.Now > end) throw new TimeoutException(Screen.Render());
        }
    }

    protected static void Until(Func<bool> condition, int seconds = 20) => Until(condition, ok => ok, seconds);

    protected static string Do(params string[] commands) => commands.Aggregate("", (_, command) => Screen.Do(command));

    /// <summary>Logs in as demo and waits for this server's stock list.</summary>
    protected static void LogIn(string password = "Demo1234")
    {
        Do("type User ID demo", "type Password " + password, "tap LOGIN");
        Until(() => Application.Current.MainPage is MainPage && StateManager.Current.State.StockInitState == StockInitState.Received && Store.StockById.GetState().Count > 0);
    }

    /// <summary>Chooses the account (0101001 unless told) with its PIN in the account selector being opened.</summary>
    protected static void ChooseAccount(string account = "0101001", string pin = "123456")
    {
        Screen.WaitFor(account + " - Budi Santoso");
        Do("tap " + account, "type PIN " + pin, "tap OK");
        Until(() => Store.AthenaSession.GetState().BrokerAccountId == account);
    }

    protected static Stock StockOf(string code) => Headless.Run(() => Store.StockById.GetState()[new StockId(code, MarketType.RG)]);

    /// <summary>Opens the order dialog on the stock at its open (or previous) price, as the app's pages do.</summary>
    protected static (Stock, OrderDialog) OpenOrderDialog(OrderAction action, string code)
    {
        var stock = StockOf(code);
        var dialog = Headless.Run(() => new OrderDialog(action, stock.Id, stock.OpenOrPrevious.Value, stock.LastOrPrevious.Value, false, stock.SharesPerLot.Value));
        Headless.Run(() => PopupNavigation.Instance.PushAsync(dialog));
        Screen.WaitFor("Order Confirmation");
        return (stock, dialog);
    }

    protected T OnServer<T>(Func<TradingApi.Account, T> read)
    {
        lock (_server.Market.Sync)
            return read(_server.Trading.Users["demo"].Accounts[0]);
    }

    protected static T Find<T>(Element root) where T : Element =>
        root as T ?? ((IElementController)root).LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);

    protected static IEnumerable<T> FindAll<T>(Element root) where T : Element =>
        (root is T t ? new[] { t } : new T[0]).Concat(((IElementController)root).LogicalChildren.SelectMany(FindAll<T>));
}
