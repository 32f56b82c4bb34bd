/*
 * Covers the path from login to the main page. The tests check that empty or wrong credentials are
 * refused, that the remembered user ID survives a restart, that a broker account can be chosen by
 * PIN from the sidebar, that logout works, and that a second login of the same user ends the first
 * session. Each test drives the pages through the host's screen commands and then reads the stores
 * on the host's thread through Headless.Run.
 */
using POST.DataSources;
using POST.Host;
using POST.Pages;
using POST.Stores;
using Xamarin.Forms;
using static POST.DataSources.DataFeedClient;

namespace POST.Tests;

/// <summary>The start (login, main page, sidebar, account choice) through the real pages on the headless host, against the server.</summary>
public sealed class StartTests : AppTests
{
    /// <summary>
    /// Reads MainPage on the host's thread, as every other access to the application in these tests
    /// does.
    /// </summary>
    static bool Showing<T>() => Headless.Run(() => Application.Current.MainPage is T);

    [Fact]
    public void GoodLoginReachesMainPageWithTheStockListLoaded()
    {
        LogIn();
        // The stock list arrives after login, so the test waits for the init state to reach
        // Received before looking for BBCA.
        Until(() => StateManager.Current.State.StockInitState == StockInitState.Received);
        Headless.Run(() =>
        {
            Assert.Contains(Store.StockById.GetState().Keys, id => id.Code == "BBCA");
            Assert.Equal("demo", Store.AthenaSession.GetState().UserId);
            // Assert.Same requires the session to hold the very client instance that is
            // AthenaClient.Current.
            Assert.Same(Store.AthenaSession.GetState().Client, AthenaClient.Current);
        });
    }

    [Fact]
    public void EmptyFieldOrWrongPasswordStaysOnLoginPageWithAMessage()
    {
        // An empty password gets a prompt; the wrong password below gets a different message, and
        // the login page stays showing.
        Assert.Contains("Please enter your user ID and password.", Do("type User ID demo", "type Password ", "tap LOGIN"));
        Do("type Password Wrong123", "tap LOGIN");
        Screen.WaitFor("Wrong user ID or password.");
        Assert.True(Showing<LoginPage>());
    }

    [Fact]
    public void RememberedUserIsFilledInAtTheNextStart()
    {
        LogIn();
        // Restart reads the settings again, and StartApp then builds the app anew, so the login
        // page is filled from what was saved.
        TestSettings.Restart();
        Assert.Equal("demo", AppSettings.LoginForm.UserId);
        StartApp();
        Assert.Contains("[User ID: demo]", Screen.Render());
    }

    [Fact]
    public void PinLoginSetsTheAccountAndTheSidebarShowsItAndAWrongPinIsRefused()
    {
        LogIn();
        Do("menu", "tap No Account Selected");
        Screen.WaitFor("0101001 - Budi Santoso");
        Do("tap 0101001", "type PIN 000000", "tap OK");
        // PIN 000000 is refused with a toast, and no broker account is set.
        Until(() => ToastMessage.Last == "Pin Login Failed");
        Assert.Null(Headless.Run(() => Store.AthenaSession.GetState().BrokerAccountId));

        Do("type PIN 123456", "tap OK");
        Until(() => Store.AthenaSession.GetState().BrokerAccountId == "0101001");
        // The sidebar then shows the account with the "(R)" mark next to its id.
        Assert.Contains("0101001 (R) - Budi Santoso", Screen.Render());
    }

    [Fact]
    public void LogoutReturnsToLoginPage()
    {
        LogIn();
        Do("menu", "tap Logout");
        Until(() => Application.Current.MainPage is LoginPage);
        // Logout clears the whole session state, not only the chosen account.
        Assert.Null(Headless.Run(() => Store.AthenaSession.GetState()));
    }

    [Fact]
    public async Task SecondLoginOfTheUserEndsTheFirstSession()
    {
        LogIn();
        // A second client logs in as the same user directly against the server. The app finds out
        // on its next action, here opening the account list, and shows the expiry message.
        Assert.True((await new AthenaClient("demo").LoginAsync("Demo1234", CancellationToken.None)).IsSuccessStatusMessage);
        Do("menu", "tap No Account Selected");
        Screen.WaitFor("Your Session has expired.");
        Do("tap OK");
        Until(() => Application.Current.MainPage is LoginPage);
    }
}
