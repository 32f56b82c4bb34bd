namespace POST.Models
{
    /// <summary>
    /// Traded volume, value and frequency (number of trades).
    /// </summary>
    public class Magnitudes<T>
    {
        public T Volume { get; internal set; }
        public decimal Value { get; internal set; }
        public decimal Frequency { get; internal set; }

        public Magnitudes(T volume, decimal value, decimal frequency)
        {
            Volume = volume;
            Value = value;
            Frequency = frequency;
        }
    }

    /// <summary>
    /// Builds a figure when there is none yet, or updates the one held.
    /// </summary>
    public static class CreateOrUpdateExtensions
    {
        public static OHLC CreateOrUpdate(this OHLC? ohlc, decimal open, decimal high, decimal low, decimal close) =>
            new OHLC(open, high, low, close);

        public static Primitives.Shares CreateOrUpdate(this Primitives.Shares? shares, decimal volume, long sharesPerLot) =>
            new Primitives.Shares(volume, sharesPerLot);

        /// <summary>
        /// Updates an existing instance in place, so holders of it see the new figures.
        /// </summary>
        public static Magnitudes<T> CreateOrUpdate<T>(this Magnitudes<T> magnitudes, T volume, decimal value, decimal frequency)
        {
            if (magnitudes == null) return new Magnitudes<T>(volume, value, frequency);
            magnitudes.Volume = volume;
            magnitudes.Value = value;
            magnitudes.Frequency = frequency;
            return magnitudes;
        }
    }
}
