using System;
using System.Collections.Generic;

namespace POST.Models.Primitives
{
    /// <summary>
    /// A price in rupiah. A reference type so that "no price" is null; prices compare by value.
    /// </summary>
    public sealed class Price : IEquatable<Price>, IComparable<Price>
    {
        public decimal Value { get; }

        public Price(decimal value)
        {
            Value = value;
        }

        /// <summary>
        /// The exchange's price step (fraction) for a price: 1 below 200, 2 below 500, 5 below
        /// 2,000, 10 below 5,000 and 25 from 5,000 up.
        /// </summary>
        public static decimal TickSize(decimal price) =>
            price < 200 ? 1 : price < 500 ? 2 : price < 2000 ? 5 : price < 5000 ? 10 : 25;

        /// <summary>
        /// This price with up to steps valid prices below and steps above it, lowest first; it
        /// stops at the lowest price of 1.
        /// </summary>
        public IEnumerable<Price> Spread(int steps)
        {
            var below = new Stack<Price>();
            var p = Value;
            for (var i = 0; i < steps && p - TickSize(p - 1) >= 1; i++)
            {
                p -= TickSize(p - 1);
                below.Push(new Price(p));
            }
            foreach (var price in below) yield return price;
            yield return this;
            p = Value;
            for (var i = 0; i < steps; i++)
            {
                p += TickSize(p);
                yield return new Price(p);
            }
        }

        public bool Equals(Price other) => !ReferenceEquals(other, null) && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as Price);

        public override int GetHashCode() => Value.GetHashCode();

        public int CompareTo(Price other) => ReferenceEquals(other, null) ? 1 : Value.CompareTo(other.Value);

        public override string ToString() => Value.ToString("N0");

        public static implicit operator Price(decimal? value) => value.HasValue ? new Price(value.Value) : null;

        public static explicit operator decimal(Price price) => price.Value;

        public static bool operator ==(Price left, Price right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(Price left, Price right) => !(left == right);

        /// <summary>
        /// Orderings with a null side are false, as for nullable numbers.
        /// </summary>
        public static bool operator <(Price left, Price right) => !ReferenceEquals(left, null) && !ReferenceEquals(right, null) && left.Value < right.Value;

        public static bool operator >(Price left, Price right) => !ReferenceEquals(left, null) && !ReferenceEquals(right, null) && left.Value > right.Value;

        public static bool operator <=(Price left, Price right) => !ReferenceEquals(left, null) && !ReferenceEquals(right, null) && left.Value <= right.Value;

        public static bool operator >=(Price left, Price right) => !ReferenceEquals(left, null) && !ReferenceEquals(right, null) && left.Value >= right.Value;
    }
}
