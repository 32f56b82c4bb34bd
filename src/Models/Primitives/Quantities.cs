namespace POST.Models.Primitives
{
    /// <summary>
    /// A number of shares, with the lot size of its stock.
    /// </summary>
    public struct Shares
    {
        public decimal Value { get; }
        public long SharesPerLot { get; }

        public Shares(decimal value, long sharesPerLot)
        {
            Value = value;
            SharesPerLot = sharesPerLot;
        }

        /// <summary>
        /// Whole and partial lots; with no lot size known the shares count as lots.
        /// </summary>
        public Lot Lot => new Lot(SharesPerLot > 0 ? Value / SharesPerLot : Value, SharesPerLot);

        public override string ToString() => Value.ToString("N0");
    }

    /// <summary>
    /// A number of lots, with the lot size of its stock.
    /// </summary>
    public struct Lot
    {
        public decimal Value { get; }
        public long SharesPerLot { get; }

        public Lot(decimal value, long sharesPerLot)
        {
            Value = value;
            SharesPerLot = sharesPerLot;
        }

        public Shares Shares => new Shares(Value * SharesPerLot, SharesPerLot);

        public override string ToString() => Value.ToString("N0");
    }

    /// <summary>
    /// A traded or queued volume as the feed reports it.
    /// </summary>
    public struct Volume
    {
        public decimal Value { get; }

        public Volume(decimal value)
        {
            Value = value;
        }

        public static explicit operator Volume(decimal value) => new Volume(value);

        public static implicit operator decimal(Volume volume) => volume.Value;

        public override string ToString() => Value.ToString("N0");
    }
}
