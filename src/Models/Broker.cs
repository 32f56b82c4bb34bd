/*
 * Holds one broker's trade statistics for one market type, keyed by a BrokerId made of broker code
 * and market type. Buy and sell frequency, volume and value come in through the update methods. An
 * instance whose market type is ALL ignores its own fields and instead sums the RG, NG and TN
 * entries for the same code from the shared Store.BrokerById state. Totals, nets, display colors
 * and a relative timestamp string are derived from those statistics on every read.
 */
using POST.Models;
using POST.Stores;
using Redux;
using System;
using Xamarin.Forms;
using POST.Constants;

namespace POST.Models
{
    /// <summary>
    /// Id is the unique key for the store index. UpdateWith merges another instance only if its Id
    /// matches.
    /// </summary>
    public class Broker : IUniqueIndexable<BrokerId>
    {
        public BrokerId Id { get; }
        public string Name { get; private set; }
        public int Type { get; private set; }

        public int RowNumber { get; set; }
        public DateTime? Updated { get; private set; }
        /// <summary>
        /// These six fields are the raw quote values. The public getters read them only when
        /// Id.MarketType is not ALL.
        /// </summary>
        decimal buyFreq;
        decimal buyVol;
        decimal buyVal;
        decimal sellFreq;
        decimal sellVol;
        decimal sellVal;

        /// <summary>
        /// A null code throws and a null name becomes empty. Updated stays null, so Timestamp is
        /// empty until an update arrives.
        /// </summary>
        public Broker(string code, BrokerQuoteMarketType marketType, string name, int type)
        {
            Id = new BrokerId(code ?? throw new ArgumentNullException(nameof(code)), marketType);
            Name = name ?? "";
            Type = type;
        }

        /// <summary>
        /// Changes only the descriptive data, yet it still stamps Updated with the local time.
        /// </summary>
        public void UpdateWithBasicInformation(string name, int type)
        {
            Name = name ?? "";
            Type = type;
            Updated = DateTime.Now;
        }

        /// <summary>
        /// On an ALL instance these values are stored but never read, because the getters aggregate
        /// from the store instead.
        /// </summary>
        public void UpdateWithBrokerQuote(decimal buyFreq, decimal buyVol, decimal buyVal, decimal sellFreq, decimal sellVol, decimal sellVal)
        {
            this.buyFreq = buyFreq;
            this.buyVol = buyVol;
            this.buyVal = buyVal;
            this.sellFreq = sellFreq;
            this.sellVol = sellVol;
            this.sellVal = sellVal;
            Updated = DateTime.Now;
        }

        /// <summary>
        /// Copies from the public properties, so an ALL-type source yields the store sums. Updated
        /// is copied from the source, not set to now.
        /// </summary>
        public void UpdateWith(object obj)
        {
            if (obj is Broker broker)
            {
                if (broker.Id != Id)
                {
                    throw new ArgumentException("obj must have same Id as this instance.", nameof(obj));
                }
                Name = broker.Name;
                Type = broker.Type;
                buyFreq = broker.BuyFreq;
                buyVol = broker.BuyVol;
                buyVal = broker.BuyVal;
                sellFreq = broker.SellFreq;
                sellVol = broker.SellVol;
                sellVal = broker.SellVal;
                Updated = broker.Updated;
            }
            else
            {
                throw new ArgumentException("obj must be of type Broker.", nameof(obj));
            }
        }

        /// <summary>
        /// Any missing market entry counts as 0. For example, RG 10, no NG entry and TN 2 give
        /// BuyFreq 12. Each read does three store lookups.
        /// </summary>
        public decimal BuyFreq => Id.MarketType == BrokerQuoteMarketType.ALL ?
            (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.RG), out var rg) ? rg.BuyFreq : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.NG), out var ng) ? ng.BuyFreq : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.TN), out var tn) ? tn.BuyFreq : 0) : buyFreq;
        public decimal BuyVol => Id.MarketType == BrokerQuoteMarketType.ALL ?
            (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.RG), out var rg) ? rg.BuyVol : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.NG), out var ng) ? ng.BuyVol : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.TN), out var tn) ? tn.BuyVol : 0) : buyVol;
        public decimal BuyVal => Id.MarketType == BrokerQuoteMarketType.ALL ?
            (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.RG), out var rg) ? rg.BuyVal : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.NG), out var ng) ? ng.BuyVal : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.TN), out var tn) ? tn.BuyVal : 0) : buyVal;
        public decimal SellFreq => Id.MarketType == BrokerQuoteMarketType.ALL ?
            (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.RG), out var rg) ? rg.SellFreq : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.NG), out var ng) ? ng.SellFreq : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.TN), out var tn) ? tn.SellFreq : 0) : sellFreq;
        public decimal SellVol => Id.MarketType == BrokerQuoteMarketType.ALL ?
            (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.RG), out var rg) ? rg.SellVol : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.NG), out var ng) ? ng.SellVol : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.TN), out var tn) ? tn.SellVol : 0) : sellVol;
        public decimal SellVal => Id.MarketType == BrokerQuoteMarketType.ALL ?
            (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.RG), out var rg) ? rg.SellVal : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.NG), out var ng) ? ng.SellVal : 0)
          + (Store.BrokerById.GetState().TryGetValue(new BrokerId(Id.Code, BrokerQuoteMarketType.TN), out var tn) ? tn.SellVal : 0) : sellVal;

        /// <summary>
        /// Totals and nets build on the getters above, so they also aggregate for ALL instances.
        /// </summary>
        public decimal TotalVal => BuyVal + SellVal;   
        public decimal TotalVol => BuyVol + SellVol;        
        public decimal TotalFreq => BuyFreq + SellFreq;     
        /// <summary>
        /// For example, BuyVal 500 and SellVal 800 give NetVal -300, which shows in the lose color.
        /// </summary>
        public decimal NetVal => BuyVal - SellVal;
        public decimal NetVol => BuyVol - SellVol;
        public decimal NetFreq => BuyFreq - SellFreq; 

        /// <summary>
        /// Type is used directly as the lookup key into AppSettings.BrokerTypeColor.
        /// </summary>
        public Color BrokerCodeForeground => AppSettings.BrokerTypeColor[Type];
        public Color BuyValForeground => Colors.GainForeground;
        public Color BuyVolForeground => Colors.GainForeground;
        public Color SellValForeground => Colors.LoseForeground;
        public Color SellVolForeground => Colors.LoseForeground;
        /// <summary>
        /// The sign picks the color: positive shows gain, negative shows lose, and exactly zero
        /// shows unchanged. The two properties below follow the same rule.
        /// </summary>
        public Color NetValForeground
        {
            get
            {
                if (NetVal > decimal.Zero) return Colors.GainForeground;
                if (NetVal < decimal.Zero) return Colors.LoseForeground;
                return Colors.UnchangedForeground;
            }
        }
        public Color NetVolForeground
        {
            get
            {
                if (NetVol > decimal.Zero) return Colors.GainForeground;
                if (NetVol < decimal.Zero) return Colors.LoseForeground;
                return Colors.UnchangedForeground;
            }
        }
        public Color NetFreqForeground
        {
            get
            {
                if (NetFreq > decimal.Zero) return Colors.GainForeground;
                if (NetFreq < decimal.Zero) return Colors.LoseForeground;
                return Colors.UnchangedForeground;
            }
        }
        public Color TotalValForeground => Colors.MatchedOrderStatus;
        public Color TotalVolForeground => Colors.MatchedOrderStatus;
        

        /// <summary>
        /// Checks run from newest to oldest: today shows the time only, and yesterday shows
        /// "Yesterday" with no seconds. An earlier day back to this week's Sunday shows the weekday
        /// name, and anything older shows the full date.
        /// </summary>
        public string Timestamp
        {
            get
            {
                if (Updated == null) return string.Empty;
                if (Updated.Value.Date == DateTime.Today) return $"{Updated.Value:H:mm:ss}";
                if (Updated.Value.Date == DateTime.Today.AddDays(-1)) return $"Yesterday {Updated.Value:H:mm}";
                // The lower bound is Sunday, since DayOfWeek counts Sunday as 0. For example, on
                // Wednesday the bound is today minus 3, so Monday shows "Monday 9:05:00", while
                // Tuesday was already caught as yesterday. On a Sunday the bound is today itself,
                // so this branch never matches.
                if (Updated.Value.Date < DateTime.Today && Updated.Value.Date >= DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek))
                    return $"{Updated.Value.DayOfWeek} {Updated.Value:H:mm:ss}";
                return $"{Updated.Value:MMM d, yyyy H:mm:ss}";
            }
        }
        /// <summary>
        /// Becomes true after the first update and stays true, since no code here resets Updated to
        /// null.
        /// </summary>
        public bool HasTimestamp => Updated != null;
    }
}
