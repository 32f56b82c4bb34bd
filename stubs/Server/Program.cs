// Stand-in for every server the POST app calls (its HTTP endpoints and its binary data feed), on loopback only.
// Usage: dotnet run --project stubs/Server [-- --http 5080 --feed 1235]
using POST.Server;

int Arg(string name, int fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : fallback;
}

var server = PostServer.Start(Arg("--http", 5080), Arg("--feed", 1235));
Console.WriteLine($"POST_SERVER={server.HttpUrl} POST_DATAFEED={server.FeedEndpoint}");
Console.WriteLine("Ctrl+C stops the server.");
var exit = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; exit.Set(); };
exit.Wait();
server.Dispose();
