/*
 * Carries one holding's figures as the server sent them. The constructor copies each argument into
 * a get-only property with no checks, conversions or derived values, so a null code or an
 * inconsistent figure passes through unchanged, and new figures need a new instance.
 */
namespace POST.Models
{
    /// <summary>
    /// One holding of the portfolio as the trading server reports it; volumes are in lots.
    /// </summary>
    public class PortfolioStock
    {
        public string Id { get; }
        public string StockCode { get; }
        public decimal LastPrice { get; }
        public decimal VolumeLot { get; }
        public decimal AveragePrice { get; }
        public decimal AvailableVolumeLot { get; }
        public decimal GainLoss { get; }
        public decimal HaircutValue { get; }

        public PortfolioStock(string id, string stockCode, decimal lastPrice, decimal volumeLot, decimal averagePrice,
                              decimal availableVolumeLot, decimal gainLoss, decimal haircutValue)
        {
            Id = id;
            StockCode = stockCode;
            LastPrice = lastPrice;
            VolumeLot = volumeLot;
            AveragePrice = averagePrice;
            AvailableVolumeLot = availableVolumeLot;
            GainLoss = gainLoss;
            HaircutValue = haircutValue;
        }
    }
}
