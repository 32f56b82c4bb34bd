/*
 * Holds one index's latest quote for bound views. The constructor fills the fields without raising
 * events. Each UpdateWith call assigns through the private setters, and SetProperty raises
 * PropertyChanged only for values that differ. Previous and OHLC feed every derived figure, so a
 * change to either announces the whole quote list, while Volume, Value and Frequency announce only
 * themselves. The derived properties are recomputed from _previous and the OHLC close on each
 * read.
 */
using System;
using Xamarin.Forms;
using POST.Constants;

namespace POST.Models
{
    /// <summary>
    /// A market index quote (COMPOSITE, LQ45 ...), updated in place from the feed.
    /// </summary>
    public class Index : ModelBase, IUniqueIndexable<string>
    {
        /// <summary>
        /// Names raised together when Previous or OHLC changes, because every derived figure below
        /// reads one of them; a new derived property must be listed here or views keep showing its
        /// old value.
        /// </summary>
        static readonly string[] QuoteProperties =
        {
            nameof(Previous), nameof(OHLC), nameof(FlooredLast), nameof(LastDecimals), nameof(NonZeroLast),
            nameof(Change), nameof(ChangePercent), nameof(ChangeForeground), nameof(ChangeBackground)
        };

        public string Code { get; }
        public string Id => Code;

        private decimal _previous;
        public decimal Previous
        {
            get { return _previous; }
            private set { SetProperty(ref _previous, value, propertyNames: QuoteProperties); }
        }

        private OHLC _ohlc;
        public OHLC OHLC
        {
            get { return _ohlc; }
            private set { SetProperty(ref _ohlc, value, propertyNames: QuoteProperties); }
        }

        private decimal _volume;
        public decimal Volume
        {
            get { return _volume; }
            private set { SetProperty(ref _volume, value); }
        }

        private decimal _value;
        public decimal Value
        {
            get { return _value; }
            private set { SetProperty(ref _value, value); }
        }

        private decimal _frequency;
        public decimal Frequency
        {
            get { return _frequency; }
            private set { SetProperty(ref _frequency, value); }
        }

        public Index(string code, decimal previous, decimal open, decimal high, decimal low, decimal last,
                     decimal volume, decimal value, decimal frequency)
        {
            // A null code throws, since Code is also the Id that UpdateWith(object) matches on.
            Code = code ?? throw new ArgumentNullException(nameof(code));
            _previous = previous;
            _ohlc = new OHLC(open, high, low, last);
            _volume = volume;
            _value = value;
            _frequency = frequency;
        }

        public void UpdateWith(decimal previous, decimal open, decimal high, decimal low, decimal last,
                               decimal volume, decimal value, decimal frequency)
        {
            Previous = previous;
            // A new OHLC that equals the held one field for field counts as no change under
            // default struct equality, so it raises nothing.
            OHLC = new OHLC(open, high, low, last);
            Volume = volume;
            Value = value;
            Frequency = frequency;
        }

        public void UpdateWith(object obj)
        {
            if (!(obj is Index index)) throw new ArgumentException("obj must be of type Index.", nameof(obj));
            // Only a quote for the same code is merged, and its figures are copied into this
            // instance rather than the other instance being kept.
            if (index.Id != Id) throw new ArgumentException("obj must have same Id as this instance.", nameof(obj));
            UpdateWith(index.Previous, index.OHLC.Open, index.OHLC.High, index.OHLC.Low, index.OHLC.Close, index.Volume, index.Value, index.Frequency);
        }

        /// <summary>
        /// Close 6789.1234 gives FlooredLast 6789 and LastDecimals round(123.4) = 123, the first
        /// three decimals as a whole number.
        /// </summary>
        public decimal FlooredLast => Math.Floor(Math.Round(_ohlc.Close, 3));
        public decimal LastDecimals => Math.Round((_ohlc.Close - Math.Floor(_ohlc.Close)) * 1000);
        public bool NonZeroLast => _ohlc.Close != decimal.Zero;

        public decimal Change => _ohlc.Close - _previous;
        /// <summary>
        /// Previous 100 and close 103 give Change 3 and 3 / 100 * 100 = 3; with a zero previous
        /// close the percent is null instead of a division by zero.
        /// </summary>
        public decimal? ChangePercent => _previous != decimal.Zero ? Change / _previous * 100 : (decimal?)null;

        /// <summary>
        /// Gain, lose or unchanged against the previous close; undetermined without one.
        /// </summary>
        public Color ChangeForeground =>
            _previous == decimal.Zero ? Colors.UndeterminedForeground
            : Change > 0 ? Colors.GainForeground : Change < 0 ? Colors.LoseForeground : Colors.UnchangedForeground;

        /// <summary>
        /// Same choice as ChangeForeground, drawn from the background palette.
        /// </summary>
        public Color ChangeBackground =>
            _previous == decimal.Zero ? Colors.UndeterminedBackground
            : Change > 0 ? Colors.GainBackground : Change < 0 ? Colors.LoseBackground : Colors.UnchangedBackground;
    }
}
