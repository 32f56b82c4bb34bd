/*
 * Portfolio, bank, cash-withdrawal and tax-report calls of AthenaClient, each a single PostAsync.
 * Amounts and numeric fields are formatted with the invariant culture so the server always sees
 * "." as the decimal point. The session is added by PostAsync, which throws on 401.
 */
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.TaxReportMessages;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace POST.DataSources
{
    public partial class AthenaClient
    {
        public Task<PortfolioOverviewResponse> GetPortfolioOverviewAsync(string brokerAccountId, CancellationToken cancellationToken) =>
            PostAsync<PortfolioOverviewResponse>("portfolio/overview", cancellationToken, ("account", brokerAccountId));

        /// <summary>
        /// The account whose bank and RDN numbers a cash withdrawal form would need.
        /// </summary>
        public Task<BankAccount> GetBankAccountAsync(string brokerAccountId, CancellationToken cancellationToken) =>
            PostAsync<BankAccount>("bankaccount", cancellationToken, ("account", brokerAccountId));

        /// <summary>
        /// Message is "true\n" when the request is accepted, otherwise "false\n" and the reason.
        /// </summary>
        public Task<OperationResponse> PlaceCashWithdrawAsync(string brokerAccountId, string pin, string date, decimal amount, string amountWords,
            string bankAccountNumber, string rdnAccountNumber, string bankAccountHolderName, string type, CancellationToken cancellationToken) =>
            PostAsync<OperationResponse>("cash/withdraw", cancellationToken, ("account", brokerAccountId), ("pin", pin), ("date", date),
                ("amount", amount.ToString(CultureInfo.InvariantCulture)), ("amountWords", amountWords), ("bankAccountNumber", bankAccountNumber),
                ("rdnAccountNumber", rdnAccountNumber), ("bankAccountHolderName", bankAccountHolderName), ("type", type));

        /// <summary>
        /// When OrderType equals its type's default, null is posted, which PostAsync sends as an
        /// empty string. Otherwise OrderType's plain ToString() is sent, without the invariant
        /// culture the other fields use.
        /// </summary>
        public Task<OperationResponse> RequestTaxReportAsync(TaxReportMessageReq request, CancellationToken cancellationToken) =>
            PostAsync<OperationResponse>("taxreport", cancellationToken, ("customerNo", request.CustomerNo.ToString(CultureInfo.InvariantCulture)),
                ("reportYear", request.ReportYear.ToString(CultureInfo.InvariantCulture)), ("reportType", request.ReportType.ToString(CultureInfo.InvariantCulture)),
                ("orderType", request.OrderType == default ? null : request.OrderType.ToString()));
    }
}
