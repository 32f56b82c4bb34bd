/*
 * Downloads the one-minute composite index chart as an array of points in a single GET request. It
 * has no error handling and is not disposable: parse errors, network errors and cancellation all
 * reach the caller. The HttpClient therefore lives as long as the instance, which for Default
 * means the whole process.
 */
using POST.DataSources.ApiResponses;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class IntradayCompositeChartClient
    {
        private const string URL = "https://data.brokerage.example/api/v1/chart/mobile/1min/COMPOSITE";

        private readonly HttpClient _httpClient;
        private static Lazy<IntradayCompositeChartClient> _singletonFactory = new Lazy<IntradayCompositeChartClient>(() => { return new IntradayCompositeChartClient(); });

        public static IntradayCompositeChartClient Default => _singletonFactory.Value;

        public IntradayCompositeChartClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<IntradayIndexChartData[]> GetIntradayIndexChartAsync(CancellationToken cancellationToken)
        {
            using (var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, URL))
            {
                using (var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage, cancellationToken))
                {
                    string content = await httpResponseMessage.Content.ReadAsStringAsync();
                    // The body is parsed whatever the status code; a body of "null" makes this
                    // return null, not an empty array.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<IntradayIndexChartData[]>(content);
                }
            }
        }
    }
}
