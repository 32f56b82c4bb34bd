using POST.DataSources.AthenaMessages.Responses;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public partial class AthenaClient
    {
        /// <summary>
        /// A refused order's Message is "8" (not enough volume), "9" (not enough trading limit) or "10" (no
        /// share); a sent one's names its order.
        /// </summary>
        public Task<OperationResponse> PlaceBuyOrderAsync(string brokerAccountId, string stockCode, string marketType, decimal price, decimal lot, int expiry, CancellationToken cancellationToken) =>
            PlaceOrderAsync("order/buy", brokerAccountId, stockCode, marketType, price, lot, expiry, cancellationToken);

        public Task<OperationResponse> PlaceSellOrderAsync(string brokerAccountId, string stockCode, string marketType, decimal price, decimal lot, int expiry, CancellationToken cancellationToken) =>
            PlaceOrderAsync("order/sell", brokerAccountId, stockCode, marketType, price, lot, expiry, cancellationToken);

        /// <summary>
        /// A refusal that is not one of the order codes above throws with the server's reason.
        /// </summary>
        async Task<OperationResponse> PlaceOrderAsync(string path, string brokerAccountId, string stockCode, string marketType, decimal price, decimal lot, int expiry, CancellationToken cancellationToken)
        {
            var response = await PostAsync<OperationResponse>(path, cancellationToken, ("account", brokerAccountId), ("stockCode", stockCode), ("marketType", marketType),
                ("price", price.ToString(CultureInfo.InvariantCulture)), ("lot", lot.ToString(CultureInfo.InvariantCulture)), ("expiry", expiry.ToString(CultureInfo.InvariantCulture)));
            return response.IsSuccessStatusMessage || int.TryParse(response.Message, out _) ? response : throw new InvalidOperationException(response.Message);
        }

        /// <summary>
        /// What the account can still spend on stockCode (any stock when null): CashT1 from its trading limit,
        /// CashT3 from its cash, both less its open buy orders.
        /// </summary>
        public Task<TradingLimitResponse> GetTradingLimitAsync(string accountID, CancellationToken cancellationToken, string stockCode) =>
            PostAsync<TradingLimitResponse>("tradinglimit", cancellationToken, ("account", accountID), ("stockCode", stockCode));

        public Task<PortfolioAI1Response> GetPortfolioAI1Async(string brokerAccountId, string userId, CancellationToken cancellationToken) =>
            PostAsync<PortfolioAI1Response>("portfolio/ai1", cancellationToken, ("account", brokerAccountId), ("userId", userId));
    }
}
