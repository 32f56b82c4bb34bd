using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    /// <summary>
    /// Points the fixed server addresses at another machine: POST_SERVER (e.g. http://127.0.0.1:5080) replaces the
    /// scheme, host and port of every HTTP address, path kept; POST_DATAFEED (e.g. 127.0.0.1:1235) replaces the data
    /// feed's host and port. Unset, the code's own addresses stay.
    /// </summary>
    public class ServerAddress : HttpClientHandler
    {
        public static string Rewrite(string url)
        {
            var server = Environment.GetEnvironmentVariable("POST_SERVER");
            return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public static string DataFeedHost(string host) => Environment.GetEnvironmentVariable("POST_DATAFEED")?.Split(':')[0] ?? host;

        public static int DataFeedPort(int port) => Environment.GetEnvironmentVariable("POST_DATAFEED") is string feed ? int.Parse(feed.Split(':')[1]) : port;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(Rewrite(request.RequestUri.ToString()));
            return base.SendAsync(request, cancellationToken);
        }
    }
}
