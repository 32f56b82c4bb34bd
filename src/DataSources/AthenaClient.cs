using Newtonsoft.Json;
using POST.DataSources.AthenaMessages.Responses;
using POST.Dialogs;
using POST.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace POST.DataSources
{
    /// <summary>
    /// The signed-in user's client for the trading server: form posts to http://athena.example/trade/...
    /// carrying the session, JSON answers. Each area adds its calls in its own AthenaClient.*.cs.
    /// </summary>
    public partial class AthenaClient
    {
        const string BaseUrl = "http://athena.example/trade/";

        static readonly HttpClient HttpClient = new HttpClient(new ServerAddress());

        /// <summary>
        /// The signed-in session's client, the same object as Store.AthenaSession's Client; null when
        /// nobody is signed in.
        /// </summary>
        public static AthenaClient Current => Store.AthenaSession.GetState()?.Client;

        public string UserId { get; }

        string _sessionId;

        public AthenaClient(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// A refused login says why in Message; a new login of the same user ends the user's other session.
        /// </summary>
        public async Task<OperationResponse> LoginAsync(string password, CancellationToken cancellationToken)
        {
            var response = await PostAsync<LoginResponse>("login", cancellationToken, ("userId", UserId), ("password", Password.encrypt(password)));
            _sessionId = response.SessionId;
            return response;
        }

        public Task LogoutAsync(CancellationToken cancellationToken) => PostAsync<OperationResponse>("logout", cancellationToken);

        public Task<TradingAccount[]> GetTradingAccountsAsync(CancellationToken cancellationToken) =>
            PostAsync<TradingAccount[]>("accounts", cancellationToken);

        public Task<OperationResponse> PinLoginAsync(string brokerAccountId, string pin, CancellationToken cancellationToken) =>
            PostAsync<OperationResponse>("pin/login", cancellationToken, ("account", brokerAccountId), ("pin", pin));

        public Task<OperationResponse> PinValidateAsync(string brokerAccountId, CancellationToken cancellationToken) =>
            PostAsync<OperationResponse>("pin/validate", cancellationToken, ("account", brokerAccountId));

        /// <summary>
        /// Posts the fields with this client's session. When the server answers that the session has
        /// ended (401), SessionExpiredDialog is shown once and the call throws.
        /// </summary>
        async Task<T> PostAsync<T>(string path, CancellationToken cancellationToken, params (string Key, string Value)[] fields)
        {
            var form = new FormUrlEncodedContent(fields.Append((Key: "session", Value: _sessionId)).Select(field => new KeyValuePair<string, string>(field.Key, field.Value ?? "")));
            using (var response = await HttpClient.PostAsync(BaseUrl + path, form, cancellationToken))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (!PopupNavigation.Instance.PopupStack.OfType<SessionExpiredDialog>().Any())
                            await PopupNavigation.Instance.PushAsync(new SessionExpiredDialog());
                    });
                    throw new UnauthorizedAccessException("The trading session has ended.");
                }
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
