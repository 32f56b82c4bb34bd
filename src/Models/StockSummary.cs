/*
 * Keeps one row of buy and sell totals per broker for a stock, fed by UpdateLevel with the twelve
 * figures of each broker update. Rows are immutable, so an update builds a new StockSummaryLevel
 * and swaps it into the collection, which raises Replace for a known broker or Add for a new one.
 * Totals, net volume and colours are computed on each read. The broker colour reads the
 * Store.BrokerById state under the RG board, so a broker loaded later shows its colour only when
 * the row is read again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using POST.Constants;
using POST.Stores;
using Xamarin.Forms;

namespace POST.Models
{
    /// <summary>
    /// Per-broker buy and sell totals of one stock, one level per broker code.
    /// </summary>
    public class StockSummary : ObservableCollection<StockSummaryLevel>
    {
        public StockId StockId { get; }

        public StockSummary(StockId stockId)
        {
            StockId = stockId;
        }

        /// <summary>
        /// Replaces the broker's figures; d_ are domestic and f_ foreign, a broker seen first is
        /// added.
        /// </summary>
        public void UpdateLevel(string brokerCode,
                                decimal d_Buy_Value, decimal d_Buy_Volume, decimal d_Buy_Frequency,
                                decimal d_Sell_Value, decimal d_Sell_Volume, decimal d_Sell_Frequency,
                                decimal f_Buy_Value, decimal f_Buy_Volume, decimal f_Buy_Frequency,
                                decimal f_Sell_Value, decimal f_Sell_Volume, decimal f_Sell_Frequency)
        {
            // Built before the lookup because both paths store it; the old level is never changed
            // in place.
            var level = new StockSummaryLevel(brokerCode,
                d_Buy_Value, d_Buy_Volume, d_Buy_Frequency, d_Sell_Value, d_Sell_Volume, d_Sell_Frequency,
                f_Buy_Value, f_Buy_Volume, f_Buy_Frequency, f_Sell_Value, f_Sell_Volume, f_Sell_Frequency);
            // Linear search by exact, case-sensitive code; if two rows ever shared a code, only
            // the first would be replaced. New brokers are appended in arrival order.
            var existing = this.FirstOrDefault(l => l.BrokerCode == brokerCode);
            if (existing == null) Add(level);
            else SetItem(IndexOf(existing), level);
        }
    }

    /// <summary>
    /// One broker's domestic (D_) and foreign (F_) buy and sell figures for a stock.
    /// </summary>
    public class StockSummaryLevel
    {
        public string BrokerCode { get; }
        public decimal D_Buy_Value { get; }
        public decimal D_Buy_Volume { get; }
        public decimal D_Buy_Frequency { get; }
        public decimal D_Sell_Value { get; }
        public decimal D_Sell_Volume { get; }
        public decimal D_Sell_Frequency { get; }
        public decimal F_Buy_Value { get; }
        public decimal F_Buy_Volume { get; }
        public decimal F_Buy_Frequency { get; }
        public decimal F_Sell_Value { get; }
        public decimal F_Sell_Volume { get; }
        public decimal F_Sell_Frequency { get; }

        public StockSummaryLevel(string brokerCode,
                                 decimal d_Buy_Value, decimal d_Buy_Volume, decimal d_Buy_Frequency,
                                 decimal d_Sell_Value, decimal d_Sell_Volume, decimal d_Sell_Frequency,
                                 decimal f_Buy_Value, decimal f_Buy_Volume, decimal f_Buy_Frequency,
                                 decimal f_Sell_Value, decimal f_Sell_Volume, decimal f_Sell_Frequency)
        {
            BrokerCode = brokerCode;
            D_Buy_Value = d_Buy_Value;
            D_Buy_Volume = d_Buy_Volume;
            D_Buy_Frequency = d_Buy_Frequency;
            D_Sell_Value = d_Sell_Value;
            D_Sell_Volume = d_Sell_Volume;
            D_Sell_Frequency = d_Sell_Frequency;
            F_Buy_Value = f_Buy_Value;
            F_Buy_Volume = f_Buy_Volume;
            F_Buy_Frequency = f_Buy_Frequency;
            F_Sell_Value = f_Sell_Value;
            F_Sell_Volume = f_Sell_Volume;
            F_Sell_Frequency = f_Sell_Frequency;
        }

        /// <summary>
        /// Domestic buys of 100 and foreign buys of 50 against sells of 80 and 90 give totals of
        /// 150 and 170 and a net of -20, which Net_Volume_Foreground shows in the lose colour.
        /// </summary>
        public decimal Total_Buy_Volume => D_Buy_Volume + F_Buy_Volume;
        public decimal Total_Sell_Volume => D_Sell_Volume + F_Sell_Volume;
        public decimal Net_Volume => Total_Buy_Volume - Total_Sell_Volume;

        /// <summary>
        /// The broker type's colour when the broker is known, else the default text colour.
        /// </summary>
        public Color Broker_Foreground =>
            Store.BrokerById.GetState().TryGetValue(new BrokerId(BrokerCode, BrokerQuoteMarketType.RG), out var broker)
                ? broker.BrokerCodeForeground : Colors.FieldValueDefaultColor;

        /// <summary>
        /// Zero net volume takes the unchanged colour, not the default text colour.
        /// </summary>
        public Color Net_Volume_Foreground =>
            Net_Volume > 0 ? Colors.GainForeground : Net_Volume < 0 ? Colors.LoseForeground : Colors.UnchangedForeground;
    }
}
