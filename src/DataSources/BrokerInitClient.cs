/*
 * Downloads the broker list from a fixed market-info URL and turns each record into a
 * BrokerInitMessage. GetBrokerInitAsync scans the raw reply with a regular expression instead of
 * deserializing JSON, so only records matching that exact layout are returned. The Default
 * property hands out one lazily built shared instance, and its Dispose cancels the instance's
 * pending requests.
 */
using POST.DataSources.DataFeedMessages;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class BrokerInitClient : IDisposable
    {
        public static BrokerInitClient Default => _singletonFactory.Value;

        private const string ATHENA_URL_MI_BROKERINIT = "http://athena.example/mi2/marketInfoData?request=brokerInit";
        private readonly HttpClient _httpClient;
        private bool disposedValue = false;

        public BrokerInitClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<List<BrokerInitMessage>> GetBrokerInitAsync(CancellationToken cancellationToken)
        {
            // The id is "<broker id>.<market>"; Type is read unquoted and must be an integer.
            var regex = "\\{\"data\":\\[\"(?<BrokerCode>.*?)\",\"(?<BrokerName>.*?)\",(?<Type>.*?)],\"id\":\"(?<BrokerId>.*?)\\.(?<marketTypeString>.*?)\"}";
            var lstBrokerInitMessage = new List<BrokerInitMessage>();
            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, ATHENA_URL_MI_BROKERINIT))
            using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
            {
                var result = await httpResponse.Content.ReadAsStringAsync();
                // BrokerId matches lazily up to the first dot, so an id "AB.X.Y" splits into
                // BrokerId "AB" and market "X.Y". A reply with no matching records yields an empty
                // list.
                var matches = Regex.Matches(result, regex);

                foreach (Match match in matches)
                {
                    // The arguments are passed as code, market, name, type. int.Parse throws
                    // FormatException or OverflowException on a bad Type, and the whole list is
                    // lost.
                    lstBrokerInitMessage.Add(new BrokerInitMessage(
                        match.Groups["BrokerCode"].Value,
                        match.Groups["marketTypeString"].Value,
                        match.Groups["BrokerName"].Value,
                        int.Parse(match.Groups["Type"].Value)
                    ));
                }

                return lstBrokerInitMessage;
            }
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
        /// Lazy builds the client on the first read of Default, thread-safely, so all users of
        /// Default share one HttpClient.
        /// </summary>
        private static readonly Lazy<BrokerInitClient> _singletonFactory =
            new Lazy<BrokerInitClient>(() => new BrokerInitClient());

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
