using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using POST.Models.Primitives;

namespace POST.Models
{
    /// <summary>
    /// The queued bids and offers of one stock, one level per price, highest price first. Levels
    /// change in place and the list raises collection events, so a bound list follows it.
    /// </summary>
    public class OrderBook : ObservableCollection<OrderBookLevel>
    {
        public StockId StockId { get; }
        public decimal? Previous { get; set; }
        public decimal? LastPrice { get; set; }

        public OrderBook(StockId stockId)
        {
            StockId = stockId;
        }

        /// <summary>
        /// Highest price with a bid queued, or null.
        /// </summary>
        public Price BestBid => this.FirstOrDefault(level => level.BidVolume.Value > 0)?.Price;

        /// <summary>
        /// Lowest price with an offer queued, or null.
        /// </summary>
        public Price BestAsk => this.LastOrDefault(level => level.AskVolume.Value > 0)?.Price;

        /// <summary>
        /// Largest bid or offer volume at any level, 0 for an empty book.
        /// </summary>
        public decimal MaxVolume => this.Select(level => System.Math.Max(level.BidVolume, level.AskVolume)).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Sets the bid side of the level at price; a level with neither side left is removed.
        /// </summary>
        public void UpdateBidLevel(decimal price, decimal volume, decimal frequency, string brokerCode) =>
            UpdateLevel(price, level => level.SetBid((Volume)volume, frequency, brokerCode));

        public void UpdateAskLevel(decimal price, decimal volume, decimal frequency, string brokerCode) =>
            UpdateLevel(price, level => level.SetAsk((Volume)volume, frequency, brokerCode));

        void UpdateLevel(decimal price, System.Action<OrderBookLevel> update)
        {
            var index = 0;
            while (index < Count && this[index].Price.Value > price) index++;
            if (index == Count || this[index].Price.Value != price)
            {
                InsertItem(index, new OrderBookLevel(new Price(price)));
            }
            update(this[index]);
            if (this[index].BidVolume.Value == 0 && this[index].AskVolume.Value == 0)
            {
                RemoveItem(index);
            }
        }

        /// <summary>
        /// Rows pairing the n-th best bid with the n-th best offer, as far as the longer side goes.
        /// </summary>
        public IList<OrderBookLevelType2> GetLevelsType2() =>
            Pair(this.Where(level => level.BidVolume.Value > 0).ToList(), this.Where(level => level.AskVolume.Value > 0).Reverse().ToList());

        /// <summary>
        /// Rows pairing the n-th of bids (best first) with the n-th of asks (best first).
        /// </summary>
        public static IList<OrderBookLevelType2> Pair(IList<OrderBookLevel> bids, IList<OrderBookLevel> asks)
        {
            return Enumerable.Range(0, System.Math.Max(bids.Count, asks.Count))
                .Select(i => new OrderBookLevelType2(i < bids.Count ? bids[i] : null, i < asks.Count ? asks[i] : null))
                .ToList();
        }

        /// <summary>
        /// Exactly depth offer rows (best offer last) over depth bid rows (best bid first); rows
        /// beyond the book have no price, so row depth - 1 is always the best offer's.
        /// </summary>
        public IList<OrderBookLevelTwoColumn> GetLevelsTwoColumn(int depth = 10)
        {
            var asks = this.Where(level => level.AskVolume.Value > 0).Reverse().Take(depth)
                .Select(level => new OrderBookLevelTwoColumn(level.Price, level.AskVolume, OrderType.Offer)).ToList();
            var bids = this.Where(level => level.BidVolume.Value > 0).Take(depth)
                .Select(level => new OrderBookLevelTwoColumn(level.Price, level.BidVolume, OrderType.Bid)).ToList();
            return Enumerable.Range(0, depth - asks.Count).Select(_ => new OrderBookLevelTwoColumn(null, null, OrderType.Offer))
                .Concat(Enumerable.Reverse(asks))
                .Concat(bids)
                .Concat(Enumerable.Range(0, depth - bids.Count).Select(_ => new OrderBookLevelTwoColumn(null, null, OrderType.Bid)))
                .ToList();
        }
    }

    /// <summary>
    /// One price of the book with the volume, frequency and broker queued on each side.
    /// </summary>
    public class OrderBookLevel : ModelBase
    {
        public Price Price { get; }

        Volume _bidVolume;
        public Volume BidVolume
        {
            get { return _bidVolume; }
            private set { SetProperty(ref _bidVolume, value); }
        }

        Volume _askVolume;
        public Volume AskVolume
        {
            get { return _askVolume; }
            private set { SetProperty(ref _askVolume, value); }
        }

        public decimal BidFrequency { get; private set; }
        public decimal AskFrequency { get; private set; }
        public string BidBroker { get; private set; }
        public string AskBroker { get; private set; }

        public OrderBookLevel(Price price)
        {
            Price = price;
        }

        internal void SetBid(Volume volume, decimal frequency, string brokerCode)
        {
            BidVolume = volume;
            BidFrequency = frequency;
            BidBroker = brokerCode;
        }

        internal void SetAsk(Volume volume, decimal frequency, string brokerCode)
        {
            AskVolume = volume;
            AskFrequency = frequency;
            AskBroker = brokerCode;
        }
    }

    /// <summary>
    /// A row of the side-by-side book: the n-th best bid and the n-th best offer. A side with no
    /// queue has a null price.
    /// </summary>
    public class OrderBookLevelType2
    {
        public decimal? BidPrice { get; }
        public decimal? BidVolume { get; }
        public decimal? BidFrequency { get; }
        public string BidBroker { get; }
        public decimal? AskPrice { get; }
        public decimal? AskVolume { get; }
        public decimal? AskFrequency { get; }
        public string AskBroker { get; }

        public OrderBookLevelType2(OrderBookLevel bid, OrderBookLevel ask)
        {
            BidPrice = bid?.Price.Value;
            BidVolume = bid?.BidVolume.Value;
            BidFrequency = bid?.BidFrequency;
            BidBroker = bid?.BidBroker;
            AskPrice = ask?.Price.Value;
            AskVolume = ask?.AskVolume.Value;
            AskFrequency = ask?.AskFrequency;
            AskBroker = ask?.AskBroker;
        }
    }

    /// <summary>
    /// A row of the price-and-volume book: one side's queue at one price. Empty rows have no
    /// price.
    /// </summary>
    public class OrderBookLevelTwoColumn
    {
        public Price Price { get; }
        public decimal? Volume { get; }
        public OrderType Type { get; }

        public OrderBookLevelTwoColumn(Price price, decimal? volume, OrderType type)
        {
            Price = price;
            Volume = volume;
            Type = type;
        }
    }
}
