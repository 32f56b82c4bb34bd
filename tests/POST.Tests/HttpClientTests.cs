using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Models;
using POST.Server;
using Xunit;

namespace POST.Tests;

/// <summary>Each data client once through its public call against the server stand-in on a loopback port.</summary>
public sealed class HttpClientTests : IDisposable
{
    static readonly CancellationToken None = CancellationToken.None;
    readonly PostServer _server = PostServer.Start(0, 0);
    Market Market => _server.Market;

    /// <summary>
    /// Each test points POST_SERVER at its own server, and Dispose clears it again.
    /// </summary>
    public HttpClientTests() => Environment.SetEnvironmentVariable("POST_SERVER", _server.HttpUrl);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("POST_SERVER", null);
        _server.Dispose();
    }

    T Locked<T>(Func<T> read)
    {
        // Market.Sync is the lock that the server's handlers hold, so reads here never see a
        // half-made change.
        lock (Market.Sync) return read();
    }

    /// <summary>Lets the simulated market trade until it has bars and trades to answer from, then stops it.</summary>
    async Task FreezeMarketAsync()
    {
        // Polls up to 100 times at 200 ms, about 20 s, until the stocks hold 12 trades between
        // them. It does not fail if that count is never reached.
        for (var i = 0; i < 100 && Locked(() => Market.Stocks.Values.Sum(s => s.Trades.Count)) < 12; i++)
            await Task.Delay(200);
        // After Dispose the market stops moving, which is why later lines read Market.Stocks
        // without Locked.
        Market.Dispose();
        await Task.Delay(700);
    }

    [Fact]
    public async Task NewsListsAndOneArticle()
    {
        var feed = await NewsClient.Default.GetInternalNewsFeedAsync(InternalNewsCategory.TordalixNews, None);
        // Items come newest first.
        Assert.Equal(new[] { 103, 102, 101 }, feed.Select(n => n.Id));
        Assert.Equal("We keep our overweight call on plantation stocks.", feed.First().CleanedNotes);

        var snippets = await NewsClient.Default.GetExternalNewsSnippetsAsync(None);
        Assert.Equal(new[] { 5002, 5001 }, snippets.Select(n => n.MessageNo));

        var article = await NewsClient.Default.GetExternalNewsAsync(5001, None);
        Assert.Equal("Central bank holds rate", article.Title);
        Assert.StartsWith("The central bank kept", article.Content);
        // Saving the article marks the matching snippet as saved, and removing through the snippet
        // clears the article's flag, so both objects report the same saved state.
        Stores.Store.SavedNewsCollection.AddNews(article);
        Assert.True(snippets.Last().Saved);
        Stores.Store.SavedNewsCollection.RemoveNews(snippets.Last());
        Assert.False(article.Saved);
    }

    [Fact]
    public async Task FinancialsForTwoComparisons()
    {
        var q1 = await FinancialsClient.Default.GetFinancialsAsync("AALI", FinancialsComparison.Q1, None);
        Assert.Equal(new[] { "2024|3", "2023|3" }, q1.Reports.Select(r => r.Period));
        var latest = q1.Reports[0].Data;
        // Traced: 240000 / 1924.7 ≈ 124.694, which rounds to 124.69. For ROE, 240000 × 4 /
        // 23800000 × 100 ≈ 4.034, which rounds to 4.03.
        Assert.Equal(Math.Round(240000m / 1924.7m, 2), latest.CumulativeEarningsPerShare);
        Assert.Equal(Math.Round(240000m * 4 / 23800000m * 100, 2), latest.ReturnOnEquity_Percent);

        var all = await FinancialsClient.Default.GetFinancialsAsync("BBCA", FinancialsComparison.Quarterly, None);
        // The Quarterly comparison gives three periods, newest first.
        Assert.Equal(new[] { "2024|3", "2023|12", "2023|6" }, all.Reports.Select(r => r.Period));
        Assert.True(all.Reports.All(r => r.IsFinanceCompany));
    }

    [Fact]
    public async Task CompanyProfileAndCorporateActions()
    {
        var profile = await CompanyProfileClient.Default.GetCompanyProfileAsync("AALI", None);
        Assert.Equal("Agricultural Products", profile.SubSector);
        Assert.Equal("President Director", profile.Directors[0].Jabatan);
        Assert.Equal("79.68%", profile.Shareholders[0].Persentase);

        // The lowercase code must still find its actions.
        var actions = await CorporateActionClient.Default.GetCorporateActionAsync("tlkm", None);
        Assert.Equal(new[] { "REVERSE", "RUPS" }, actions.Select(a => a.type));
        Assert.Equal("19,000", actions[0].msg.NewPrice);
    }

    [Fact]
    public async Task SparkLinesForMoreThanTenCodes()
    {
        await FreezeMarketAsync();
        // Eleven codes plus NOSUCH make 12. Both answers must hold 11, so the unknown code is
        // dropped.
        var codes = Locked(() => Market.Stocks.Keys.Take(11).ToList()).Append("NOSUCH").ToHashSet();
        var minutes = await SparkLineClient.Default.GetSparkLinesAsync(codes, None);
        var tens = await IntradaySparkLineClient.Default.GetSparkLinesAsync(codes, None);

        Assert.Equal(codes.Count - 1, minutes.Count);
        Assert.Equal(codes.Count - 1, tens.Count);
        foreach (var code in minutes.Keys)
        {
            var stock = Market.Stocks[code];
            Assert.Equal(stock.Previous, minutes[code].Previous);
            // The non-null closes must equal the minute bars' closes, in the same order.
            Assert.Equal(stock.MinuteBars.Select(b => b.Close), minutes[code].Closes.Where(c => c != null).Cast<decimal>());
            // Ticks / TicksPerMinute / 10 is a ten-minute bucket number: 09:03 and 09:07 share one
            // bucket and 09:12 starts the next. Each bucket that holds bars gives one non-null
            // close.
            Assert.Equal(stock.MinuteBars.Select(b => b.Time.Ticks / TimeSpan.TicksPerMinute / 10).Distinct().Count(), tens[code].Closes.Count(c => c != null));
            // The last ten-minute close is the close of the last minute bar.
            Assert.Equal(stock.MinuteBars.LastOrDefault()?.Close, tens[code].Closes.LastOrDefault());
        }

        // Pooled calls share one request: a caller that gives up does not end the others'.
        using var cancel = new CancellationTokenSource();
        var (first, second) = (codes.First(), codes.Skip(1).First());
        // Both calls start before the cancel: the cancelled caller throws, while the other still
        // gets its own stock.
        var (gaveUp, minute) = (SparkLineClient.Default.GetSparkLinePooledAsync(first, cancel.Token), SparkLineClient.Default.GetSparkLinePooledAsync(second, None));
        var (gaveUpTen, ten) = (IntradaySparkLineClient.Default.GetSparkLinePooledAsync(first, cancel.Token), IntradaySparkLineClient.Default.GetSparkLinePooledAsync(second, None));
        cancel.Cancel();
        Assert.Equal(second, (await minute).StockCode);
        Assert.Equal(second, (await ten).StockCode);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => gaveUp);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => gaveUpTen);
    }

    [Fact]
    public async Task CompositeChartFromTheMarketsBars()
    {
        await FreezeMarketAsync();
        var data = await IntradayCompositeChartClient.Default.GetIntradayIndexChartAsync(None);

        Assert.NotEmpty(data);
        // The client's dates are 7 hours behind the market's bar times, so they are shifted before
        // the comparison.
        Assert.Equal(Market.Indices["COMPOSITE"].MinuteBars.Select(b => (b.Time, b.Open, b.Close)), data.Select(d => (d.Date.AddHours(7), d.Open, d.Close)));
    }

    [Fact]
    public async Task BrokerAccDistOverARange()
    {
        await FreezeMarketAsync();
        // The stock with the most trades gives the most brokers to check.
        var stock = Market.Stocks.Values.OrderByDescending(s => s.Trades.Count).First();
        var today = DateTime.Today;
        var list = await BrokerAccDistClient.Default.GetBrokerAccDistAsync(stock.Code, today.AddDays(-7).ToString("yyyy-MM-dd"), today.ToString("yyyy-MM-dd"), None);

        // One entry for each distinct broker on either side of any trade.
        Assert.Equal(stock.Trades.SelectMany(t => new[] { t.BuyerCode, t.SellerCode }).Distinct().Count(), list.Count);
        foreach (var broker in list)
        {
            // Volumes are in shares: lots × SharesPerLot, summed over the broker's buys or sells.
            Assert.Equal(stock.Trades.Where(t => t.BuyerCode == broker.BrokerCode).Sum(t => t.Lots * stock.SharesPerLot), broker.BuyTVol);
            Assert.Equal(stock.Trades.Where(t => t.SellerCode == broker.BrokerCode).Sum(t => t.Lots * stock.SharesPerLot), broker.SellTVol);
            Assert.Equal(broker.BuyTVol - broker.SellTVol, broker.NetTVol);
        }
        // A range that ends yesterday must give an empty list, since the trades were made today.
        Assert.Empty(await BrokerAccDistClient.Default.GetBrokerAccDistAsync(stock.Code, today.AddDays(-7).ToString("yyyy-MM-dd"), today.AddDays(-1).ToString("yyyy-MM-dd"), None));
    }

    [Fact]
    public async Task BrokerListKeepsTheWholeBrokerCode()
    {
        var brokers = Locked(() => Market.Brokers.Values.ToDictionary(b => b.Code, b => b.Name));
        var list = await BrokerInitClient.Default.GetBrokerInitAsync(None);

        // Each broker comes four times, once of them on the RG board.
        Assert.Equal(brokers.Count * 4, list.Count);
        Assert.All(list, m => Assert.Equal(brokers[m.BrokerCode], m.BrokerName));
        Assert.Equal(brokers.Count, list.Count(m => m.MarketType == BrokerQuoteMarketType.RG));
    }

    [Fact]
    public async Task AlertsAddedListedAndDeleted()
    {
        var alerts = AlertClient.Default;
        Assert.Equal("true", await alerts.RegisterDeviceAsync("alice", "fcm-token", "post.app", None));
        // The code goes in lowercase and comes back as "AALI" below.
        var id = await alerts.AddNoticeAsync("alice", "aali", "2", "6900", None);
        await alerts.AddNoticeAsync("bob", "AALI", "1", "7100", None);

        var notice = Assert.Single((await alerts.GetNoticeListAsync("alice", None)).notices);
        // Condition "2" is labelled "Price <=".
        Assert.Equal((id, "AALI", 6900m, "Price <="), (notice.noticeid, notice.stockid, notice.price, notice.ConditionLabel));
        // Condition "9" is refused with "false".
        Assert.Equal("false", await alerts.AddNoticeAsync("alice", "AALI", "9", "1", None));

        Assert.Equal("true", await alerts.DeleteNoticeAsync("alice", id, None));
        Assert.Empty((await alerts.GetNoticeListAsync("alice", None)).notices);
        // Deleting alice's notice leaves bob's notice in place.
        Assert.Single((await alerts.GetNoticeListAsync("bob", None)).notices);
    }

    [Fact]
    public async Task StockNoteAndFeedback()
    {
        Assert.NotNull(await RemarksClient.Default.GetRemarksAsync("AALI", None));

        var send = () => FeedbackClient.Default.SendFeedbackAsync("Chart is slow", "1.0", "Android", "11", "phone", "dev-1", "alice", "secret", None);
        // The server's count goes up with each feedback sent to this server: 1 and then 2.
        Assert.Equal("Feedback 1 received: Chart is slow", await send());
        Assert.Equal("Feedback 2 received: Chart is slow", await send());
    }

    // Error paths, one per way the clients handle a bad answer.
    [Fact]
    public async Task CaughtErrorsGiveNullOrEmpty()
    {
        // An unknown article and an unknown stock come back as null and as an empty list, not as
        // an exception.
        Assert.Null(await NewsClient.Default.GetExternalNewsAsync(9999, None));
        Assert.Empty(await BrokerAccDistClient.Default.GetBrokerAccDistAsync("NOSUCH", "2024-01-01", "2024-01-31", None));
    }

    [Fact]
    public async Task UnparsableBodiesThrow()
    {
        // These bodies are not JSON, and Newtonsoft's JsonReaderException reaches the caller.
        await Assert.ThrowsAsync<Newtonsoft.Json.JsonReaderException>(() => CompanyProfileClient.Default.GetCompanyProfileAsync("NOSUCH", None));
        await Assert.ThrowsAsync<Newtonsoft.Json.JsonReaderException>(() => FinancialsClient.Default.GetFinancialsAsync("NOSUCH", FinancialsComparison.MRQ, None));
    }
}
