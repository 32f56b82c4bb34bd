/*
 * Fetches broker rows for one stock over a date range from an HTTP endpoint and turns them into
 * BrokerAccDist objects. GetBrokerAccDistAsync builds a query string and sends it through the
 * client's HttpClient. It then scans the raw reply with a regular expression instead of a JSON
 * parser, so each record must appear as a fixed-order object followed by '#'. Callers usually go
 * through the lazily created Default instance, which all callers share. Disposing it cancels
 * in-flight requests and affects every caller.
 */
using POST.DataSources.ApiResponses;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace POST.DataSources
{
    public class BrokerAccDistClient : IDisposable
    {
        public const string URL = "http://chart.example:3000/bdrD?";

        public static BrokerAccDistClient Default => _singletonFactory.Value;

        private readonly HttpClient _httpClient;
        private bool disposedValue = false;

        /// <summary>
        /// Numbers are parsed with a fixed en-US culture, so "1,234.50" reads as 1234.50 whatever
        /// the machine's culture. NumberStyles.Any also accepts signs, currency symbols and
        /// parentheses.
        /// </summary>
        private System.Globalization.CultureInfo usProvider = new System.Globalization.CultureInfo("en-US");

        public BrokerAccDistClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<List<BrokerAccDist>> GetBrokerAccDistAsync(string stockCode, string startDate, string endDate, CancellationToken cancellationToken, string fd = null, string board = null)
        {
            if (stockCode == null) throw new ArgumentNullException(nameof(stockCode));

            // Only the stock code is upper-cased. The dates are inserted as given, so callers must
            // already format them as the endpoint expects.
            var url = $"{URL}stock={stockCode.ToUpper()}&start={startDate}&end={endDate}";
            // The optional fd and board parameters are appended only when non-null, each as its
            // own query pair after end.
            if (fd != null)
            {
                url = $"{url}&fd={fd}";
            }
            if (board != null)
            {
                url = $"{url}&board={board}";
            }
            
            var lstBrokerAccDist = new List<BrokerAccDist>();
            // The fields must come in exactly this order, each value quoted, with a '#' right
            // after the closing brace. Records laid out differently are skipped without error, and
            // a reply with none yields an empty list.
            var regex = "\\{\"code\":\"(?<code>.*?)\",\"selltvol\":\"(?<selltvol>.*?)\",\"selltval\":\"(?<selltval>.*?)\",\"buytvol\":\"(?<buytvol>.*?)\",\"buytval\":\"(?<buytval>.*?)\",\"netvol\":\"(?<netvol>.*?)\"}#";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
            {
                var result = await httpResponse.Content.ReadAsStringAsync();
                var matches = System.Text.RegularExpressions.Regex.Matches(result, regex);

                foreach (System.Text.RegularExpressions.Match match in matches)
                {
                    // A value that is not a number throws FormatException here, which discards
                    // every record already matched.
                    lstBrokerAccDist.Add(new BrokerAccDist(
                        match.Groups["code"].Value,
                        decimal.Parse(match.Groups["selltvol"].Value, NumberStyles.Any, usProvider),
                        decimal.Parse(match.Groups["selltval"].Value, NumberStyles.Any, usProvider),
                        decimal.Parse(match.Groups["buytvol"].Value, NumberStyles.Any, usProvider),
                        decimal.Parse(match.Groups["buytval"].Value, NumberStyles.Any, usProvider),
                        decimal.Parse(match.Groups["netvol"].Value, NumberStyles.Any, usProvider)
                    ));
                }
            }
            return lstBrokerAccDist;
        }

        /// <summary>
        /// disposedValue makes repeated calls no-ops, and pending requests are cancelled before the
        /// HttpClient is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _httpClient.CancelPendingRequests();
                    _httpClient.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Lazy creates the instance on the first access to Default, thread-safely, so every caller
        /// of Default shares this one client.
        /// </summary>
        private static readonly Lazy<BrokerAccDistClient> _singletonFactory =
            new Lazy<BrokerAccDistClient>(() => new BrokerAccDistClient());

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
