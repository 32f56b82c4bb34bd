using System;
using Newtonsoft.Json;

namespace POST.Models
{
    /// <summary>
    /// A stock on one board; two ids are equal when code and board are.
    /// </summary>
    public struct StockId : IEquatable<StockId>
    {
        public string Code { get; }

        /// <summary>
        /// Settable so a reducer can move a copy to another board.
        /// </summary>
        public MarketType MarketType { get; set; }

        [JsonConstructor]
        public StockId(string code, MarketType marketType)
        {
            Code = code ?? throw new ArgumentNullException(nameof(code));
            MarketType = marketType;
        }

        public bool Equals(StockId other) => Code == other.Code && MarketType == other.MarketType;

        public override bool Equals(object obj) => obj is StockId other && Equals(other);

        public override int GetHashCode() => ((Code?.GetHashCode() ?? 0) * 397) ^ (int)MarketType;

        public static bool operator ==(StockId left, StockId right) => left.Equals(right);

        public static bool operator !=(StockId left, StockId right) => !left.Equals(right);

        public override string ToString() => $"{Code}.{MarketType}";
    }

    /// <summary>
    /// A broker on one board; two ids are equal when code and board are.
    /// </summary>
    public struct BrokerId : IEquatable<BrokerId>
    {
        public string Code { get; }
        public BrokerQuoteMarketType MarketType { get; }

        public BrokerId(string code, BrokerQuoteMarketType marketType)
        {
            Code = code ?? throw new ArgumentNullException(nameof(code));
            MarketType = marketType;
        }

        public bool Equals(BrokerId other) => Code == other.Code && MarketType == other.MarketType;

        public override bool Equals(object obj) => obj is BrokerId other && Equals(other);

        public override int GetHashCode() => ((Code?.GetHashCode() ?? 0) * 397) ^ (int)MarketType;

        public static bool operator ==(BrokerId left, BrokerId right) => left.Equals(right);

        public static bool operator !=(BrokerId left, BrokerId right) => !left.Equals(right);

        public override string ToString() => $"{Code}.{MarketType}";
    }
}
