/*
 * Holds quarterly financial reports, deserialised from JSON. Every figure in
 * QuarterlyFinancialReportData is a nullable decimal, so a value the JSON omits or sends as null
 * stays null instead of becoming zero. FinancialsComparison names the ways reports can be
 * compared.
 */
using System.Collections.Generic;

namespace POST.DataSources.ApiResponses
{
    /// <summary>
    /// No explicit values, so Q1 is 0 and is the default, and Quarterly is 5. Reordering the
    /// members changes these numbers, and Json.NET writes enums as numbers unless told otherwise.
    /// </summary>
    public enum FinancialsComparison
    {
        Q1,
        Q2,
        Q3,
        Q4,
        MRQ,
        Quarterly
    }

    public class Financials
    {
        public List<QuarterlyFinancialReport> Reports { get; set; }
    }

    public class QuarterlyFinancialReport
    {
        /// <summary>"year|month", the month ending the quarter.</summary>
        public string Period { get; set; }
        /// <summary>
        /// Sent per report rather than per company.
        /// </summary>
        public bool IsFinanceCompany { get; set; }
        public QuarterlyFinancialReportData Data { get; set; }
    }

    public class QuarterlyFinancialReportData
    {
        /// <summary>
        /// Code reading these fields must handle null before doing arithmetic on them.
        /// </summary>
        public decimal? LastPrice { get; set; }
        public decimal? OutstandingShares_Million { get; set; }
        public decimal? MarketCapitalization_Million { get; set; }
        public decimal? TotalAsset_Million { get; set; }
        public decimal? TotalLiabilities_Million { get; set; }
        public decimal? TotalEquity_Million { get; set; }
        public decimal? NetDebt_Million { get; set; }
        public decimal? CumulativeNetInterestIncome_Million { get; set; }
        public decimal? CumulativeIncomeAfterProvision_Million { get; set; }
        public decimal? CumulativeOperatingProfit_Million { get; set; }
        public decimal? CumulativePretaxIncome_Million { get; set; }
        public decimal? CumulativeNetProfit_Million { get; set; }
        public decimal? OperatingCashFlow_Million { get; set; }
        public decimal? FreeCashFlow_Million { get; set; }
        public decimal? BookValuePerShare { get; set; }
        public decimal? CumulativeEarningsPerShare { get; set; }
        public decimal? EarningsPerShareAnnualized { get; set; }
        public decimal? LoanToDepositRatio_Percent { get; set; }
        public decimal? NonPerformingLoans_Percent { get; set; }
        public decimal? DebtEquityRatio_Percent { get; set; }
        public decimal? GearingRatio_Percent { get; set; }
        public decimal? PriceToEarningsRatio { get; set; }
        public decimal? PriceToBookValueRatio { get; set; }
        public decimal? GrossMargin_Percent { get; set; }
        public decimal? OperatingMargin_Percent { get; set; }
        public decimal? NetInterestMargin_Percent { get; set; }
        public decimal? ReturnOnAsset_Percent { get; set; }
        public decimal? ReturnOnEquity_Percent { get; set; }
        public decimal? LoanLossCoverage_Percent { get; set; }
        public decimal? CapitalAdequacyRatio_Percent { get; set; }
        public decimal? InterestCoverageRatio_Percent { get; set; }
        public decimal? NetDebtToEBITDA_Percent { get; set; }
    }
}
