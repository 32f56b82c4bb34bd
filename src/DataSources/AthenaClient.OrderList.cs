/*
 * Order-book calls of AthenaClient, each a single PostAsync with the account and its fields.
 * Numbers are formatted with the invariant culture, so a price of 1234.5 is posted as "1234.5"
 * whatever the device's culture. PostAsync adds the session and throws when the server answers
 * 401.
 */
using POST.DataSources.AthenaMessages.Responses;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public partial class AthenaClient
    {
        /// <summary>
        /// The account's orders of the day, oldest first.
        /// </summary>
        public Task<List<Order>> GetOrdersAsync(string brokerAccountId, CancellationToken cancellationToken) =>
            PostAsync<List<Order>>("orders", cancellationToken, ("account", brokerAccountId));

        /// <summary>
        /// A refusal's Message is the reason, or "8" (not enough volume) or "9" (not enough trading limit).
        /// </summary>
        public Task<OperationResponse> AmendOrderAsync(string brokerAccountId, long orderId, decimal price, long lot, CancellationToken cancellationToken) =>
            PostAsync<OperationResponse>("order/amend", cancellationToken, ("account", brokerAccountId), ("orderId", orderId.ToString(CultureInfo.InvariantCulture)),
                ("price", price.ToString(CultureInfo.InvariantCulture)), ("lot", lot.ToString(CultureInfo.InvariantCulture)));

        /// <summary>
        /// The OperationResponse says whether the server accepted the withdrawal.
        /// </summary>
        public Task<OperationResponse> WithdrawOrderAsync(string brokerAccountId, long orderId, CancellationToken cancellationToken) =>
            PostAsync<OperationResponse>("order/withdraw", cancellationToken, ("account", brokerAccountId), ("orderId", orderId.ToString(CultureInfo.InvariantCulture)));

        /// <summary>
        /// Only the account is posted.
        /// </summary>
        public Task<List<TradeDone>> GetTradesDoneAsync(string brokerAccountId, CancellationToken cancellationToken) =>
            PostAsync<List<TradeDone>>("tradesdone", cancellationToken, ("account", brokerAccountId));
    }
}
