/*
 * Holds one regional index quote keyed by its code: previous close, open/high/low/last prices and
 * volume, plus values derived from them for display. The constructor fills backing fields
 * directly, while both UpdateWith overloads go through the private setters, which pass SetProperty
 * the names of the derived members that depend on each value. Change, percentage, colors and glyph
 * all compare the last price with the previous close, and fall back to an undetermined state when
 * the previous close is zero.
 */
using System;
using Xamarin.Forms;
using POST.Constants;
using POST.Models.Primitives;

namespace POST.Models
{
    public class RegionalIndex : ModelBase, IUniqueIndexable<String>
    {
        public String Code { get; }
        /// <summary>
        /// Id simply returns Code, so the code is the unique key for IUniqueIndexable.
        /// </summary>
        public String Id => Code;

        // Properties
        public String TypeOrRegion { get; private set; }

        private decimal _previous;
        public decimal Previous
        {
            get { return _previous; }
            // Every member whose value reads _previous is named here, so SetProperty can report
            // them together with Previous.
            private set { SetProperty(ref _previous, value, propertyNames: new string[] { nameof(Previous), nameof(FlooredPrevious), nameof(Change), nameof(ChangePercent), nameof(ChangeForeground), nameof(ChangeBackground), nameof(ChangeGlyph) }); }
        }
        public decimal FlooredPrevious => Math.Floor(_previous);

        private OHLC _ohlc;
        public OHLC OHLC
        {
            get { return _ohlc; }
            // Same idea for the price block: FlooredLast, LastDecimals and all change-related
            // members read _ohlc.Close.
            private set { SetProperty(ref _ohlc, value, propertyNames: new string[] { nameof(OHLC), nameof(FlooredLast), nameof(Change), nameof(ChangePercent), nameof(ChangeForeground), nameof(ChangeBackground), nameof(ChangeGlyph), nameof(LastDecimals) }); }
        }
        /// <summary>
        /// Splits the close into an integer part and a three-digit fraction for display: Close
        /// 1234.5678 gives FlooredLast 1234 (from 1234.568) and LastDecimals 568 (from 567.8).
        /// </summary>
        public decimal FlooredLast => Math.Floor(Math.Round(_ohlc.Close, 3));
        public decimal LastDecimals => Math.Round(((_ohlc.Close - Math.Floor(_ohlc.Close)) * 1000));
        public bool NonZeroLast => _ohlc.Close != decimal.Zero;

        private POST.Models.Primitives.Volume _volume;
        public POST.Models.Primitives.Volume Volume
        {
            get { return _volume; }
            private set { SetProperty(ref _volume, value, propertyNames: new string[] { nameof(Volume) }); }
        }
	
        public RegionalIndex(
            String code,
            String typeOrRegion,
            decimal previous,
            decimal open,
            decimal high,
            decimal low,
            decimal last,
            decimal volume)
        {
            // Code is the identity and must not be null; TypeOrRegion may be.
            Code = code ?? throw new ArgumentNullException(nameof(code));
            TypeOrRegion = typeOrRegion;
            // Fields are set directly here, so construction makes no SetProperty calls.
            _previous = previous;
            _ohlc = new OHLC(open, high, low, last);
            _volume = (POST.Models.Primitives.Volume)volume;
        }

        public void UpdateWith(
            decimal previous,
            decimal open,
            decimal high,
            decimal low,
            decimal last,
            decimal volume)
        {
            // Each assignment goes through a setter that calls SetProperty, and OHLC is replaced
            // with a new instance instead of being changed in place.
            Previous = previous;
            OHLC = new OHLC(open, high, low, last);
            Volume = (POST.Models.Primitives.Volume)volume;
        }

        public void UpdateWith(object obj)
        {
            if (obj is RegionalIndex regionalIndex)
            {
                // Updating from another instance is allowed only for the same code; a different Id
                // or an argument that is not a RegionalIndex throws ArgumentException.
                if (regionalIndex.Id != Id) { throw new ArgumentException("obj must have same Id as this instance", nameof(obj)); }
                // TypeOrRegion is an auto-property, so unlike the other three values its change is
                // not passed to SetProperty.
                TypeOrRegion = regionalIndex.TypeOrRegion;
                Previous = regionalIndex.Previous;
                OHLC = regionalIndex.OHLC;
                Volume = regionalIndex.Volume;
            }
            else { throw new ArgumentException("obj must be of type RegionalIndex.", nameof(obj)); }
        }

        public decimal Change => _ohlc.Close - _previous;
        /// <summary>
        /// Returned as a percentage, e.g. previous 200 and close 210 gives 5; it is null when
        /// previous is zero, which avoids dividing by zero.
        /// </summary>
        public decimal? ChangePercent => (_previous != decimal.Zero) ? (_ohlc.Close - _previous) / _previous * 100 : (decimal?)null;

        public Color ChangeForeground
        {
            get
            {
                // A zero previous close leaves no baseline, so the undetermined color is used
                // whatever the close is.
                if (_previous != decimal.Zero)
                {
                    if (_ohlc.Close > _previous) { return Colors.GainForeground; }
                    else if (_ohlc.Close < _previous) { return Colors.LoseForeground; }
                    else { return Colors.UnchangedForeground; }
                }
                else { return Colors.UndeterminedForeground; }
            }
        }

        public Color ChangeBackground
        {
            get
            {
                if (_previous != decimal.Zero)
                {
                    if (_ohlc.Close > _previous) { return Colors.GainBackground; }
                    else if (_ohlc.Close < _previous) { return Colors.LoseBackground; }
                    else { return Colors.UnchangedBackground; }
                }
                else { return Colors.UndeterminedBackground; }
            }
        }

        public String ChangeGlyph
        {
            get
            {
                const string GlyphCaretUp = "\uF0DE";
                const string GlyphCaretDown = "\uF0DD";
                // Returns the up constant for a rise, the down constant for a fall, and an empty
                // string when the price is unchanged or previous is zero.
                if (_previous != decimal.Zero)
                {
                    if (_ohlc.Close > _previous) { return GlyphCaretUp; }
                    else if (_ohlc.Close < _previous) { return GlyphCaretDown; }
                    else { return ""; } // Equal? No Change? Draw nothing...
                }
                else { return ""; } // can't compare! No change? Draw Nothing...
            }
        }
    }
}
