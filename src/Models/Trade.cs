/*
 * Holds one trade from the running trade feed as read-only values fixed by the constructor.
 * IsLastRecord is the only settable member and goes through ModelBase.SetProperty. Change and
 * ChangePercent are computed from Price and Previous on each read.
 */
using System;

namespace POST.Models
{
    /// <summary>
    /// One done trade of the running trade feed; volume is in lots.
    /// </summary>
    public class Trade : ModelBase
    {
        public string StockCode { get; }
        public int StockType { get; }
        public DateTime Time { get; }
        public MarketType MarketType { get; }
        public decimal Previous { get; }
        public decimal Price { get; }
        public decimal VolumeLot { get; }
        public string BuyerCode { get; }
        public string BuyerType { get; }
        public string SellerCode { get; }
        public string SellerType { get; }
        public string TradeType { get; }

        private bool _isLastRecord;
        /// <summary>
        /// True for the newest trade on the running trade page.
        /// </summary>
        public bool IsLastRecord
        {
            get { return _isLastRecord; }
            // The value goes through SetProperty rather than straight into the field, so ModelBase
            // handles the assignment the same way as its other properties.
            set { SetProperty(ref _isLastRecord, value); }
        }

        public Trade(string stockCode, int stockType, DateTime time, MarketType marketType, decimal previous, decimal price,
                     decimal volumeLot, string buyerCode, string buyerType, string sellerCode, string sellerType, string tradeType)
        {
            StockCode = stockCode;
            StockType = stockType;
            Time = time;
            MarketType = marketType;
            Previous = previous;
            Price = price;
            VolumeLot = volumeLot;
            BuyerCode = buyerCode;
            BuyerType = buyerType;
            SellerCode = sellerCode;
            SellerType = sellerType;
            TradeType = tradeType;
        }

        /// <summary>
        /// Example: Previous 1000 and Price 1025 give Change 25 and ChangePercent 25 / 1000 * 100 =
        /// 2.5.
        /// </summary>
        public decimal Change => Price - Previous;
        /// <summary>
        /// With Previous 0 the percent is null instead of a division by zero, so no figure is
        /// shown.
        /// </summary>
        public decimal? ChangePercent => Previous != 0 ? Change / Previous * 100 : (decimal?)null;
    }
}
