/*
 * Reads news from one service: internal news lists by category, external news snippets, and a
 * single external story by message number. Every response is wrapped in ApiResult and unwrapped
 * through its Result property. On any failure other than cancellation or disposal, the list
 * methods return empty arrays and the detail method returns null. A disposed client turns into an
 * OperationCanceledException, so callers handle one kind of abort.
 */
using POST.DataSources.ApiResponses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public class NewsClient : IDisposable
    {
        public const string URL = "http://data.brokerage.example:8080/api/v1/news";

        private readonly HttpClient _httpClient;
        private static readonly Lazy<NewsClient> _singletonFactory = new Lazy<NewsClient>(() => { return new NewsClient(); });
        #region IDisposable Support
        private bool disposedValue;
        #endregion

        public static NewsClient Default => _singletonFactory.Value;

        public NewsClient()
        {
            _httpClient = new HttpClient(new ServerAddress());
        }

        public async Task<ICollection<InternalNews>> GetInternalNewsFeedAsync(
            InternalNewsCategory category,
            System.Threading.CancellationToken cancellationToken)
        {
            // Formatting the enum inserts its member name, for example URL + "/" + the name of the
            // category; an undefined value shows up as its number.
            var url = string.Format("{0}/{1}", URL, category);

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            {
                try
                {
                    using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                    {
                        var content = await httpResponse.Content.ReadAsStringAsync();
                        var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResult<InternalNews[]>>(content);
                        // If the envelope parses but its Result is null, null is returned here
                        // rather than an empty array.
                        return result.Result;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    throw new OperationCanceledException();
                }
                catch
                {
                    return new InternalNews[0];
                }
            }
        }

        public async Task<ICollection<ExternalNewsSnippet>> GetExternalNewsSnippetsAsync(
            System.Threading.CancellationToken cancellationToken)
        {
            // This URL is written out in full instead of being built from URL, so a change to URL
            // does not reach it.
            var url = "http://data.brokerage.example:8080/api/v1/news/newslist";

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            {
                try
                {
                    using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                    {
                        var content = await httpResponse.Content.ReadAsStringAsync();
                        var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResult<ExternalNewsSnippet[]>>(content);
                        return result.Result;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    throw new OperationCanceledException();
                }
                catch
                {
                    return new ExternalNewsSnippet[0];
                }
            }
        }

        public async Task<ExternalNews> GetExternalNewsAsync(
            int messageNo,
            System.Threading.CancellationToken cancellationToken)
        {
            var url = string.Format("http://data.brokerage.example:8080/api/v1/news/newsdetail/{0}", messageNo);

            using (var httpRequest = new HttpRequestMessage(HttpMethod.Get, url))
            {
                try
                {
                    using (var httpResponse = await _httpClient.SendAsync(httpRequest, cancellationToken))
                    {
                        var content = await httpResponse.Content.ReadAsStringAsync();
                        var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResult<ExternalNews[]>>(content);
                        // Zero items give null. More than one item makes SingleOrDefault throw
                        // InvalidOperationException, which the catch-all below also turns into
                        // null.
                        return result.Result.SingleOrDefault();
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    throw new OperationCanceledException();
                }
                catch
                {
                    return null;
                }
            }
        }

        #region IDisposable Support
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

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
