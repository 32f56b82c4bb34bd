// Stand-in for the app's servers: starts the simulated market, the data feed and the HTTP endpoints on loopback.
namespace POST.Server;

public sealed class PostServer : IDisposable
{
    public Market Market { get; }
    public FeedServer Feed { get; }
    public HttpServer Http { get; }
    public TradingApi.State Trading { get; }
    public string HttpUrl => $"http://127.0.0.1:{Http.Port}";
    public string FeedEndpoint => $"127.0.0.1:{Feed.Port}";

    PostServer(Market market, FeedServer feed, HttpServer http, TradingApi.State trading)
    {
        Trading = trading;
        Market = market;
        Feed = feed;
        Http = http;
    }

    /// <summary>Starts everything; a port of 0 takes a free one (tests).</summary>
    public static PostServer Start(int httpPort = 0, int feedPort = 0, string dataDir = null)
    {
        dataDir ??= Path.Combine(AppContext.BaseDirectory, "data");
        var market = new Market(dataDir);
        var http = new HttpServer(httpPort);
        var feed = new FeedServer(market, feedPort);
        // Each area of the HTTP API registers its handlers here.
        DataApi.Register(http, market);
        var trading = TradingApi.Register(http, market, dataDir);
        http.Start();
        feed.Start();
        market.Start();
        return new PostServer(market, feed, http, trading);
    }

    public void Dispose()
    {
        Market.Dispose();
        Feed.Dispose();
        Http.Dispose();
    }
}
