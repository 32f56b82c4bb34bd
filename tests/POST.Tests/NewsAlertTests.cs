/*
 * Drives the News & Research and Alerts screens while signed in, checking them against the news
 * data in data/news.json and against the alert service. The constructor signs in and waits until
 * AALI is in the stock store, because the alert tests type it as their stock. Press finds the
 * single ListView on the current tab and clicks a button in its first row by position. Saved news
 * is checked after a settings restart, and sharing is checked through the last values handed to
 * the share dialog.
 */
using Newtonsoft.Json.Linq;
using POST.DataSources.ApiResponses;
using POST.Host;
using POST.Models;
using POST.Stores;
using Xamarin.Forms;

namespace POST.Tests;

/// <summary>News & Research and Alerts through the host's screen, signed in as demo on the server.</summary>
public sealed class NewsAlertTests : AppTests
{
    /// <summary>
    /// Tests read titles, file names, notes and content from this data to know what the screen
    /// should show.
    /// </summary>
    readonly JObject _news = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "news.json")));

    public NewsAlertTests()
    {
        LogIn();
        Until(() => Store.StockById.GetState().ContainsKey(new StockId("AALI", MarketType.RG)));
    }

    /// <summary>Clicks the SAVE (0) or SHARE (1) button over the labels of the shown tab's first news row.</summary>
    static void Press(int button) => Headless.Run(() =>
    {
        var list = FindAll<ListView>(((TabbedPage)MainPage.NavigationPage.CurrentPage).CurrentPage).Single();
        // Single fails if the tab holds more than one list. ElementAt picks the button by its
        // order among the buttons in the row's view.
        FindAll<Button>(((ViewCell)list.TemplatedItems[0]).View).ElementAt(button).SendClicked();
    });

    [Fact]
    public async Task InternalFeedListsTheServersItemsForACategoryAndOpensOne()
    {
        var items = _news["internal"]["TordalixNews"];
        Do("menu", "tap News & Research");
        Screen.WaitFor("[Tordalix News]");
        foreach (var item in items)
            Screen.WaitFor((string)item["Title"]);

        // The tapped item must open in the web view at the server's HTTP URL plus its file name,
        // and that URL must itself serve a page containing the title.
        var url = _server.HttpUrl + items[1]["FileName"];
        Assert.Contains("web: " + url, Do("tap " + items[1]["Title"]));
        Assert.Contains((string)items[1]["Title"], await new HttpClient().GetStringAsync(url));
    }

    [Fact]
    public void ExternalItemOpensWithItsFullText()
    {
        var item = _news["external"][1];
        Do("menu", "tap News & Research", "tap Market News");
        Screen.WaitFor((string)item["Title"]);
        Do("tap " + item["Title"]);
        Screen.WaitFor((string)item["Content"]);
    }

    [Fact]
    public void SavingAndUnsavingMovesAnItemInAndOutOfTheSavedListWhichSurvivesARestart()
    {
        var item = _news["internal"]["TordalixNews"][0];
        var title = (string)item["Title"];
        // Restarts the settings before reading, so the check is on what was persisted and not only
        // on what is in memory.
        bool Saved() { TestSettings.Restart(); return AppSettings.SavedNewsCollection.OfType<InternalNews>().Any(n => n.Title == title); }
        Do("menu", "tap News & Research");
        Screen.WaitFor(title);
        Press(0);
        Assert.Contains("SAVED", Do("tap Saved News"));
        Assert.Contains("web: " + _server.HttpUrl + item["FileName"], Do("tap " + title));
        Do("back");
        Assert.True(Saved());

        // Pressing SAVE again on a saved item removes it from the Saved News list that is still
        // shown.
        Press(0);
        Assert.DoesNotContain(title, Screen.Render());
        Assert.False(Saved());
    }

    [Fact]
    public void ShareHandsTitleTextAndLinkToTheShareDialog()
    {
        var (item, snippet) = (_news["internal"]["TordalixNews"][0], _news["external"][0]);
        Do("menu", "tap News & Research");
        Screen.WaitFor((string)item["Title"]);
        Press(1);
        // The share gets the title, the notes as its text, and the item's link.
        Assert.Equal(((string)item["Title"], (string)item["Notes"], _server.HttpUrl + item["FileName"]), ShareDialog.Last);

        Do("tap Market News");
        Screen.WaitFor((string)snippet["Title"]);
        Press(1);
        // An external item shares its Content as the text. The wait covers the share arriving
        // after the press.
        Until(() => ShareDialog.Last.Text == (string)snippet["Content"]);
        Assert.Equal((string)snippet["Title"], ShareDialog.Last.Title);
    }

    [Fact]
    public async Task AnAlertIsAddedListedEditedAndDeleted()
    {
        Do("menu", "tap Alerts", "type Stock code bbca", "tap NEW ALERT", "pick pickerCondition Price <=", "type txtPriceCondition 100", "tap Save");
        Screen.WaitFor("BBCA  Price <=  100");
        Do("tap BBCA", "pick pickerCondition Price >=", "type txtPriceCondition 99000", "tap Save");
        // The edit replaces the condition rather than adding a second one, so the "<=" line is
        // gone; 99000 is shown as 99,000.
        Assert.DoesNotContain("Price <=", Screen.WaitFor("BBCA  Price >=  99,000"));
        Do("tap BBCA", "tap DeleteButton");
        Until(() => !Screen.Render().Contains("BBCA"));
        // The delete must also reach the alert service: the demo user's notice list comes back
        // empty.
        Assert.Empty((await DataSources.AlertClient.Default.GetNoticeListAsync("demo", CancellationToken.None)).notices);
    }

    [Fact]
    public void AnAlertWhosePriceTheMarketCrossesShowsUnderTriggered()
    {
        Do("menu", "tap Alerts", "type Stock code AALI", "tap NEW ALERT", "type txtPriceCondition 50", "tap Save");
        Screen.WaitFor("AALI  Price >=  50");
        var traded = new ManualResetEventSlim();
        // The handler is attached after the alert is saved, so the AALI trade it waits for happens
        // with the alert in place.
        _server.Market.Traded += trade => { if (trade.StockCode == "AALI") traded.Set(); };
        Assert.True(traded.Wait(TimeSpan.FromSeconds(60)));

        Screen.Do("notify alert");
        // After the "notify alert" command the row must be marked Triggered, and it must no longer
        // be listed under Active.
        Assert.Contains("[Triggered]", Screen.WaitFor("- AALI  Price >=  50"));
        Assert.DoesNotContain("AALI", Do("tap Active"));
    }

    [Fact]
    public void AnEmptyPriceOnTheEditPageIsCaught()
    {
        // Saving with no price typed shows the toast and leaves the edit page open.
        Do("menu", "tap Alerts", "type Stock code AALI", "tap NEW ALERT", "tap Save");
        Assert.Equal("Price can not be empty.", ToastMessage.Last);
        Assert.Contains("# Edit Alert", Screen.Render());
    }
}
