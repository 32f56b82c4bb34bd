/*
 * Draws one stock's chart onto a SkiaSharp canvas. The upper price band holds grid lines, a dotted
 * previous-close line, either a filled close-price line or candlesticks, price labels and low/high
 * boxes. Below it sit volume bars with the largest volume labelled, and time ticks with labels
 * along the bottom. Every repaint goes through OnPaintSurface, which first sets the shared fields
 * _scale, _columns, _minPrice, _maxPrice and _maxVolume. The ToX, ToCandlestickX, ToY and
 * ToVolumeY helpers read those fields to turn columns, prices and volumes into pixels, so they
 * give meaningful positions only after that setup. A redraw is requested when Stock or StockChart
 * is replaced, when the bound chart's collection changes, and when the store's chart mode emits.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using POST.Models;
using POST.Constants;

namespace POST.Controls
{
    /// <summary>
    /// Positions are worked out in device-independent units from Width, Height and Padding, then
    /// multiplied by _scale to reach the pixel units of the canvas surface.
    /// </summary>
    public class CandlestickChart : SKCanvasView
    {
        /// <summary>
        /// The stock whose Previous value, when present, becomes the reference price. The band is
        /// centred on it, a dotted line marks it, and price labels and low/high boxes are coloured
        /// by comparison with it.
        /// </summary>
        public Stock Stock
        {
            get { return (Stock)GetValue(StockProperty); }
            set { SetValue(StockProperty, value); }
        }
        /// <summary>
        /// Replacing the stock redraws, because the price range, the grid start and the label
        /// colours all depend on its previous value.
        /// </summary>
        public static BindableProperty StockProperty =
            BindableProperty.Create("Stock", typeof(Stock), typeof(CandlestickChart), default(Stock), BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CandlestickChart)bindable).InvalidateSurface());

        /// <summary>
        /// The bars to draw. Each entry supplies Time, Open, High, Low, Close and Volume, and its
        /// index is its column on the x axis.
        /// </summary>
        public StockChart StockChart
        {
            get { return (StockChart)GetValue(StockChartProperty); }
            set { SetValue(StockChartProperty, value); }
        }
        public static BindableProperty StockChartProperty =
            BindableProperty.Create("StockChart", typeof(StockChart), typeof(CandlestickChart), default(StockChart), BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The store changes the chart in place, so each change of its bars redraws.
                    var chart = (CandlestickChart)bindable;
                    // Unhooking the replaced chart stops its later changes from repainting this
                    // view.
                    if (oldValue is StockChart oldChart) oldChart.CollectionChanged -= chart.StockChart_CollectionChanged;
                    if (newValue is StockChart newChart) newChart.CollectionChanged += chart.StockChart_CollectionChanged;
                    chart.InvalidateSurface();
                });

        /// <summary>
        /// Any collection change, a reset included, only asks for a full repaint; all ranges are
        /// recomputed in OnPaintSurface.
        /// </summary>
        private void StockChart_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => InvalidateSurface();

        public StockChartTimeUnit TimeUnit
        {
            get { return (StockChartTimeUnit)GetValue(TimeUnitProperty); }
            set { SetValue(TimeUnitProperty, value); }
        }
        public static BindableProperty TimeUnitProperty =
            BindableProperty.Create("TimeUnit", typeof(StockChartTimeUnit), typeof(CandlestickChart), StockChartTimeUnit.Day, BindingMode.OneWay);

        /// <summary>
        /// Insets in device-independent units around the plot. ToX, ToY and ToVolumeY offset by
        /// them, and labels are clamped against the left or right edge. No change handler is
        /// registered, so a new value shows at the next repaint.
        /// </summary>
        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
        public static BindableProperty PaddingProperty =
            BindableProperty.Create("Padding", typeof(Thickness), typeof(CandlestickChart), new Thickness(0), BindingMode.OneWay);

        /// <summary>
        /// Height in units of the volume strip above the bottom padding; the tallest bar fills it.
        /// The price band loses this height plus a fixed 40-unit gap.
        /// </summary>
        public double VolumeBarsHeight
        {
            get { return (double)GetValue(VolumeBarsHeightProperty); }
            set { SetValue(VolumeBarsHeightProperty, value); }
        }
        public static BindableProperty VolumeBarsHeightProperty =
            BindableProperty.Create("VolumeChartHeight", typeof(double), typeof(CandlestickChart), 40.0, BindingMode.OneWay);
        


        /// <summary>
        /// The paints are created on first use rather than when the type loads, so the text paints
        /// read the font resource from Application.Current at the first draw. They are static and
        /// shared by every chart, and draw methods set StrokeWidth, Color or TextSize on them just
        /// before drawing.
        /// </summary>
        private static readonly Lazy<SKPaint> PRICE_LINE_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = new SKColor(0x17, 0x17, 0x17)
                };
            });
        /// <summary>
        /// The dash pattern is in canvas pixels: 1 on and 9 off. A phase of 10 equals one full
        /// interval, so the pattern starts as it would at phase zero.
        /// </summary>
        private static readonly Lazy<SKPaint> PREV_LINE_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    PathEffect =
                    SKPathEffect.CreateDash(intervals: new float[] { 1, 9 }, phase: 10),
                    Color = new SKColor(0x55, 0x55, 0x55)
                };
            });
        /// <summary>
        /// Colour and stroke width are set per bar in DrawVolumeBars.
        /// </summary>
        private static readonly Lazy<SKPaint> VOL_BARS_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    IsAntialias = true
                };
            });
        private static readonly Lazy<SKPaint> TIME_LABELS_PAINT_LAZY =
           new Lazy<SKPaint>(() =>
           {
               return new SKPaint()
               {
                   Style = SKPaintStyle.Fill,
                   Color = SKColors.White,
                   IsAntialias = true,
                   Typeface = SKTypeface.FromFamilyName(
                       (string)(OnPlatform<string>)Application.Current.Resources["DINProBold"],
                       SKFontStyleWeight.Black,
                       SKFontStyleWidth.Expanded,
                       SKFontStyleSlant.Upright),
                   TextEncoding = SKTextEncoding.Utf32
               };
           });
        private static readonly Lazy<SKPaint> TIME_TICKS_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = new SKColor(0x17, 0x17, 0x17),
                    IsAntialias = true
                };
            });
        private static readonly Lazy<SKPaint> MAX_VOL_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.White,
                    IsAntialias = true,
                    Typeface = SKTypeface.FromFamilyName(
                        (string)(OnPlatform<string>)Application.Current.Resources["DINProBold"],
                        SKFontStyleWeight.Black,
                        SKFontStyleWidth.Expanded,
                        SKFontStyleSlant.Upright),
                    TextEncoding = SKTextEncoding.Utf32
                };
            });
        /// <summary>
        /// Translucent fill, alpha 0x88, for the region between the close line and the
        /// previous-value line in line mode.
        /// </summary>
        private static readonly Lazy<SKPaint> AREA_FILL_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Fill,
                    Color = new SKColor(0x0a, 0x59, 0x37, 0x88),
                    IsAntialias = true
                };
            });
        private static readonly Lazy<SKPaint> AREA_STROKE_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeCap = SKStrokeCap.Round,
                    StrokeJoin = SKStrokeJoin.Round,
                    Color = Colors.GainForeground.ToSKColor(),
                    IsAntialias = true
                };
            });
        /// <summary>
        /// StrokeAndFill makes the candle body solid, and the same paint draws the wicks as lines.
        /// </summary>
        private static readonly Lazy<SKPaint> GREEN_STICK_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    StrokeCap = SKStrokeCap.Square,
                    StrokeJoin = SKStrokeJoin.Miter,
                    Color = Colors.GainForeground.ToSKColor(),
                    IsAntialias = true
                };
            });
        private static readonly Lazy<SKPaint> RED_STICK_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    StrokeCap = SKStrokeCap.Square,
                    StrokeJoin = SKStrokeJoin.Miter,
                    Color = Colors.LoseForeground.ToSKColor(),
                    IsAntialias = true
                };
            });
        /// <summary>
        /// Stroke only, because unchanged bars are drawn as lines rather than bodies.
        /// </summary>
        private static readonly Lazy<SKPaint> YELLOW_STICK_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeCap = SKStrokeCap.Square,
                    StrokeJoin = SKStrokeJoin.Miter,
                    Color = Colors.UnchangedForeground.ToSKColor(),
                    IsAntialias = true
                };
            });
        private static readonly Lazy<SKPaint> PRICE_LABELS_PAINT_LAZY =
           new Lazy<SKPaint>(() =>
           {
               return new SKPaint()
               {
                   Style = SKPaintStyle.Fill,
                   IsAntialias = true,
                   Typeface = SKTypeface.FromFamilyName(
                       (string)(OnPlatform<string>)Application.Current.Resources["DINProBold"],
                       SKFontStyleWeight.Black,
                       SKFontStyleWidth.Expanded,
                       SKFontStyleSlant.Upright),
                   TextEncoding = SKTextEncoding.Utf32
               };
           });
        /// <summary>
        /// Translucent black box placed behind each grid price label in DrawPrices.
        /// </summary>
        public static readonly Lazy<SKPaint> PRICE_PLACEHOLDERS_PAINT_LAZY =
            new Lazy<SKPaint>(() =>
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Fill,
                    Color = new SKColor(0x00, 0x00, 0x00, 0x88)
                };
            });
        /// <summary>
        /// Its colour is set before each low or high box, depending on how that price compares with
        /// the previous value.
        /// </summary>
        public static readonly Lazy<SKPaint> HIGH_LOW_PLACEHOLDERS_PAINT_LAZY =
           new Lazy<SKPaint>(() =>
           {
               return new SKPaint()
               {
                   Style = SKPaintStyle.Fill
               };
           });
        /// <summary>
        /// Converted once from the Colors constants. Background shades fill the volume bars and the
        /// low/high boxes that have no previous value; dark shades fill the other low/high boxes;
        /// foregrounds tint text and the area line.
        /// </summary>
        private static readonly Lazy<SKColor> GAIN_BACKGROUND_LAZY =
            new Lazy<SKColor>(() => { return Colors.GainBackground.ToSKColor(); });
        private static readonly Lazy<SKColor> LOSE_BACKGROUND_LAZY =
           new Lazy<SKColor>(() => { return Colors.LoseBackground.ToSKColor(); });
        private static readonly Lazy<SKColor> UNCHANGED_BACKGROUND_LAZY =
           new Lazy<SKColor>(() => { return Colors.UnchangedBackground.ToSKColor(); });
        private static readonly Lazy<SKColor> GAIN_DARK_BACKGROUND_LAZY =
            new Lazy<SKColor>(() => { return Colors.GainDarkBackground.ToSKColor(); });
        private static readonly Lazy<SKColor> LOSE_DARK_BACKGROUND_LAZY =
           new Lazy<SKColor>(() => { return Colors.LoseDarkBackground.ToSKColor(); });
        private static readonly Lazy<SKColor> UNCHANGED_DARK_BACKGROUND_LAZY =
           new Lazy<SKColor>(() => { return Colors.UnchangedDarkBackground.ToSKColor(); });
        private static readonly Lazy<SKColor> GAIN_FOREGROUND_LAZY =
            new Lazy<SKColor>(() => { return Colors.GainForeground.ToSKColor(); });
        private static readonly Lazy<SKColor> LOSE_FOREGROUND_LAZY =
           new Lazy<SKColor>(() => { return Colors.LoseForeground.ToSKColor(); });
        private static readonly Lazy<SKColor> UNCHANGED_FOREGROUND_LAZY =
           new Lazy<SKColor>(() => { return Colors.UnchangedForeground.ToSKColor(); });

        /// <summary>
        /// The x axis has at least this many columns, so a short series fills only the left part of
        /// the width. With 5 entries the bars occupy the first quarter. Half this count, or half
        /// the series length when longer, is also the middle column used to break ties.
        /// </summary>
        private const int MIN_COLUMNS = 20;
        private const float STROKE_WIDTH = 1f;
        /// <summary>
        /// Fraction of a column that a candle body or volume bar covers, centred in the column; 0.6
        /// leaves 0.2 of the column free on each side.
        /// </summary>
        private const float CANDLE_WIDTH_RATIO = 0.6f;

        /// <summary>
        /// Canvas pixels per device-independent unit, recomputed on every paint. Every size given
        /// in units, such as strokes, fonts and offsets, is multiplied by it.
        /// </summary>
        private float _scale;
        /// <summary>
        /// Number of equal columns across the inner width: the series length, but at least
        /// MIN_COLUMNS.
        /// </summary>
        private int _columns;
        /// <summary>
        /// _minPrice and _maxPrice hold the displayed range after OnPaintSurface has widened it to
        /// include the previous value and centre on it. They are not the raw data extremes.
        /// </summary>
        private decimal _minPrice;
        private decimal _maxPrice;
        /// <summary>
        /// Largest volume in the series; ToVolumeY scales every bar against it.
        /// </summary>
        private decimal _maxVolume;

        /// <summary>
        /// One path is reused for the area fill and then the close line. Rewind empties it between
        /// uses while keeping its storage.
        /// </summary>
        private SKPath _path = new SKPath();

        /// <summary>
        /// Each value emitted by the store's chart mode repaints the view. OnPaintSurface then
        /// reads the current mode to choose between line and candlestick drawing.
        /// </summary>
        public CandlestickChart()
        {
            Store.ChartMode.Subscribe(chartMode => InvalidateSurface());
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            // Nothing is drawn without positive room for the price band (after the volume area and
            // the 40-unit gap that ToY leaves) or without data. Everything below assumes
            // StockChart has at least one entry.
            if (Width - Padding.Left - Padding.Right <= 0 ||
                Height - Padding.Top - Padding.Bottom - VolumeBarsHeight - 40 <= 0 ||
                StockChart == null || StockChart.Count == 0)
                return;

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // Converts units to pixels: a view 360 units wide on a 1080-pixel surface gives 3, so
            // the 1-unit stroke becomes 3 pixels.
            _scale = info.Width / (float)Width;

            // The lowest low and highest high over all bars give the raw range; the largest volume
            // feeds ToVolumeY.
            _minPrice = StockChart.Min(tuple => tuple.Low);
            _maxPrice = StockChart.Max(tuple => tuple.High);
            _maxVolume = StockChart.Max(tuple => tuple.Volume);

            // The previous value is pulled into the range so that its dotted line lies inside the
            // band.
            if (Stock != null)
                if (Stock.Previous != null)
                {
                    if (Stock.Previous.Value < _minPrice)
                        _minPrice = Stock.Previous.Value;
                    if (Stock.Previous.Value > _maxPrice)
                        _maxPrice = Stock.Previous.Value;
                }

            // A flat series would leave a zero range. IncrementPrice raises the top by one tier
            // step, and the bottom drops by the same amount. Example: 150 and 150 become 149 to
            // 151; at 300 they become 298 to 302.
            if (_minPrice == _maxPrice)
            {
                IncrementPrice(ref _maxPrice);
                _minPrice -= _maxPrice - _minPrice;
            }

            // The range is made symmetric about the previous value by stretching the shorter side.
            // Example: previous 100 and range 95 to 110 leave 10 above and 5 below, so the bottom
            // moves to 2·100 − 110 = 90, giving 90 to 110 centred on 100.
            if (Stock != null)
            {
                if (Stock.Previous != null)
                {
                    if (_maxPrice - Stock.Previous.Value > Stock.Previous.Value - _minPrice)
                        _minPrice = Stock.Previous.Value * 2 - _maxPrice;
                    else
                        _maxPrice = Stock.Previous.Value * 2 - _minPrice;
                }
            }

            // Must be set before any ToX or ToCandlestickX call below.
            _columns = Math.Max(MIN_COLUMNS, StockChart.Count);

            // Layers are painted back to front: grid, previous line, time ticks and labels, volume
            // bars and their maximum, then the price series, then price labels and low/high boxes
            // on top. DrawLowHigh follows DrawPrices because it uses the text size DrawPrices sets
            // on the shared label paint.
            canvas.Clear();
            // The grid start and step are computed once and passed to both the grid lines and
            // their labels, so each label sits on its line.
            var (newMinPrice, priceInterval) = CalculatePriceInterval();
            DrawPriceLines(canvas, newMinPrice, priceInterval);
            DrawPreviousLine(canvas);
            DrawTimes(canvas);
            DrawVolumeBars(canvas);
            DrawMaxVolume(canvas);
            // A mode other than Line or Candlestick draws no price series.
            switch (Store.ChartMode.GetState())
            {
                case ChartMode.Line:
                    DrawAreaChart(canvas);
                    break;
                case ChartMode.Candlestick:
                    DrawCandlesticks(canvas);
                    break;
            }
            DrawPrices(canvas, newMinPrice, priceInterval, colorCoded: true);
            DrawLowHigh(canvas);
        }

        /// <summary>
        /// Draws one full-width line per grid price, from minPrice in steps of priceInterval. It
        /// stops once a price is a whole interval past _maxPrice, so the last line sits at or up to
        /// one interval above the range top. A zero step draws nothing; with it, the loop condition
        /// would never turn false.
        /// </summary>
        private void DrawPriceLines(SKCanvas canvas, decimal minPrice, decimal priceInterval)
        {
            if (priceInterval <= 0)
                return;
            for (decimal p = minPrice; p - _maxPrice < priceInterval; p += priceInterval)
            {
                ToY(p, out float y);
                PRICE_LINE_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;
                canvas.DrawLine(0, y, (float)Width * _scale, y, PRICE_LINE_PAINT_LAZY.Value);
            }
        }

        private void DrawPreviousLine(SKCanvas canvas)
        {
            if (Stock != null)
                if (Stock.Previous != null)
                {
                    ToY(Stock.Previous.Value, out float y);
                    PREV_LINE_PAINT_LAZY.Value.StrokeWidth = 2 * _scale;
                    canvas.DrawLine(0, y, (float)Width * _scale, y, PREV_LINE_PAINT_LAZY.Value);
                }
        }

        /// <summary>
        /// Each bar spans its column's candle width, from its scaled volume down to the bottom
        /// padding edge. Its colour comes from close against open, using the background shades.
        /// </summary>
        private void DrawVolumeBars(SKCanvas canvas)
        {
            float graphBottom = (float)(Height - Padding.Bottom) * _scale;
            for (int c = 0; c < StockChart.Count; c++)
            {
                ToCandlestickX(c, out float left, out float middle, out float right);
                ToVolumeY(StockChart[c].Volume, out float top);
                SKColor color;
                if (StockChart[c].Close > StockChart[c].Open)
                    color = GAIN_BACKGROUND_LAZY.Value;
                else if (StockChart[c].Close < StockChart[c].Open)
                    color = LOSE_BACKGROUND_LAZY.Value;
                else
                    color = UNCHANGED_BACKGROUND_LAZY.Value;
                VOL_BARS_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;
                VOL_BARS_PAINT_LAZY.Value.Color = color;
                canvas.DrawRect(
                    new SKRect(left, top, right, graphBottom),
                    VOL_BARS_PAINT_LAZY.Value);
            }
        }

        /// <summary>
        /// Places a tick and a label at the first entry, then at entries that start a new hour or
        /// half hour far enough from the last label. Spacing is measured from the last labelled
        /// time, not from the previous entry, because previousTime changes only when a label is
        /// drawn.
        /// </summary>
        private void DrawTimes(SKCanvas canvas)
        {
            TimeSpan? previousTime = null;
            TIME_LABELS_PAINT_LAZY.Value.TextSize = 11 * _scale;
            TIME_TICKS_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;
            for (int c = 0; c < StockChart.Count; c++)
            {
                TimeSpan ts = StockChart[c].Time.TimeOfDay;
                // A label falls on a full hour at least 60 minutes after the last label, or on a
                // half hour at least 90 minutes after it. Example: after a 9:00 label, 9:30 is
                // skipped at 30 minutes and 10:00 is labelled at 60.
                if (previousTime == null ||
                    ((ts.Subtract(previousTime.Value) >= TimeSpan.FromHours(1) && ts.Minutes == 0) ||
                        (ts.Subtract(previousTime.Value) >= TimeSpan.FromMinutes(90) && ts.Minutes == 30)))
                {
                    // The tick sits on the boundary between this column and the one before. For
                    // the first entry, ToX(-1) lies half a column left of column 0, so the average
                    // lands exactly on the left padding edge.
                    ToX(c, out float middle);
                    ToX(c - 1, out float previousMiddle);
                    middle = (middle + previousMiddle) / 2;
                    // The tick runs from the top of the view to 5 units below the bottom padding
                    // edge, reaching into the label row.
                    canvas.DrawLine(
                        new SKPoint(middle, 0),
                        new SKPoint(middle, (float)(Height - Padding.Bottom + 5) * _scale),
                        TIME_TICKS_PAINT_LAZY.Value);

                    string str;
                    // Full hours print as the hour alone, other times as hour plus two-digit
                    // minutes, for example 9 or 9:30.
                    if (ts.Minutes != 0)
                        str = $@"{ts.Hours}:{ts.Minutes:00}";
                    else
                        str = $@"{ts.Hours}";
                    // After a gap of more than 90 minutes, the label also names the last labelled
                    // time rounded up to the next half hour. Example: last label 11:20, entry
                    // 13:00, gap 100 minutes; 20 is at most 30, so 10 minutes are added and the
                    // text reads 11:30/13. From 11:45, adding 15 minutes gives 12/13; from 9:00,
                    // adding 30 gives 9:30.
                    if (previousTime != null &&
                        ts.Subtract(previousTime.Value) > TimeSpan.FromMinutes(90))
                    {
                        TimeSpan pTs = previousTime.Value;
                        if (pTs.Minutes <= 30)
                        {
                            pTs = pTs.Add(TimeSpan.FromMinutes(30 - pTs.Minutes));
                            str = $@"{pTs.Hours}:{pTs.Minutes:00}/{str}";
                        }
                        else
                        {
                            pTs = pTs.Add(TimeSpan.FromMinutes(60 - pTs.Minutes));
                            str = $@"{pTs.Hours}/{str}";
                        }
                    }
                    // The label is centred on the tick and pushed left only when it would cross
                    // the right padding edge. Its baseline is the bottom of the view.
                    float measured = TIME_LABELS_PAINT_LAZY.Value.MeasureText(str);
                    float x = middle - measured / 2;
                    if (x + measured > Width * _scale - Padding.Right * _scale)
                        x = (float)Width * _scale - (float)Padding.Right * _scale - measured;
                    canvas.DrawText(str,
                        new SKPoint(x, (float)Height * _scale),
                        TIME_LABELS_PAINT_LAZY.Value);

                    previousTime = ts;
                }
            }
        }

        /// <summary>
        /// Labels the largest volume above its bar. Among equal maxima, the bar nearest column c
        /// wins, and equal distances keep the earlier bar. Example: 10 entries give 20 columns and
        /// c = 10, so equal maxima at 3 and 8 resolve to 8.
        /// </summary>
        private void DrawMaxVolume(SKCanvas canvas)
        {
            if (StockChart.Count == 0) return;
            int c = Math.Max(StockChart.Count, MIN_COLUMNS) / 2;  // Where we want to draw the max volume
            int maxIx = 0;
            for (int i = 0; i < StockChart.Count; i++)
            {
                if (StockChart[i].Volume > StockChart[maxIx].Volume)
                    maxIx = i;
                else if (StockChart[i].Volume == StockChart[maxIx].Volume
                    && Math.Abs(i - c) < Math.Abs(maxIx - c))
                    maxIx = i;  // If two volumes are equal - choose the closest
            }
            decimal volume = StockChart[maxIx].Volume;
            ToCandlestickX(maxIx, out _, out float middle, out _);
            ToVolumeY(volume, out float y);
            MAX_VOL_PAINT_LAZY.Value.TextSize = 11 * _scale;
            // N0 writes the volume as a whole number with the current culture's group separators.
            var str = $"{volume:N0}";
            var measured = MAX_VOL_PAINT_LAZY.Value.MeasureText(str);
            // The text is centred on the bar, clamped within the left and right padding, and its
            // baseline sits 5 units above the bar top.
            float x = middle - measured / 2;
            if (x < Padding.Left * _scale)
                x = (float)Padding.Left * _scale;
            if (x + measured > Width * _scale - Padding.Right * _scale)
                x = (float)Width * _scale - (float)Padding.Right * _scale - measured;
            canvas.DrawText(str,
                new SKPoint(x, y - 5 * _scale),
                MAX_VOL_PAINT_LAZY.Value);
        }

        /// <summary>
        /// With a previous value, this first fills a closed shape. It starts at the previous value
        /// under column 0, follows every close, then returns to the previous value under the last
        /// column. The tint therefore lies between the close line and the previous-value line, on
        /// whichever side the closes fall. Then, with or without a previous value, the close line
        /// alone is stroked on top.
        /// </summary>
        private void DrawAreaChart(SKCanvas canvas)
        {
            if (Stock != null)
                if (Stock.Previous != null)
                {
                    _path.Rewind();
                    ToX(0, out float x);
                    ToY(Stock.Previous.Value, out float y);
                    _path.MoveTo(new SKPoint(x, y));
                    for (int c = 0; c < StockChart.Count; c++)
                    {
                        ToX(c, out x);
                        ToY(StockChart[c].Close, out y);
                        _path.LineTo(new SKPoint(x, y));
                    }
                    if (StockChart.Count > 0)
                    {
                        ToX(StockChart.Count - 1, out x);
                        ToY(Stock.Previous.Value, out y);
                        _path.LineTo(new SKPoint(x, y));
                    }
                    // Closing joins the last point back to the start along the previous-value
                    // line.
                    _path.Close();
                    canvas.DrawPath(_path, AREA_FILL_PAINT_LAZY.Value);
                }
            if (StockChart.Count > 0)
            {
                _path.Rewind();
                ToX(0, out float x);
                ToY(StockChart[0].Close, out float y);
                _path.MoveTo(new SKPoint(x, y));
                for (int c = 1; c < StockChart.Count; c++)
                {
                    ToX(c, out x);
                    ToY(StockChart[c].Close, out y);
                    _path.LineTo(new SKPoint(x, y));
                }
                AREA_STROKE_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;
                canvas.DrawPath(_path, AREA_STROKE_PAINT_LAZY.Value);
            }
        }

        /// <summary>
        /// The three stick paints get this paint's stroke width once, before the loop draws any
        /// bar.
        /// </summary>
        private void DrawCandlesticks(SKCanvas canvas)
        {
            GREEN_STICK_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;
            RED_STICK_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;
            YELLOW_STICK_PAINT_LAZY.Value.StrokeWidth = STROKE_WIDTH * _scale;

            for (int c = 0; c < StockChart.Count; c++)
            {
                ToCandlestickX(c, out float left, out float middle, out float right);
                ToY(StockChart[c], out float openY, out float highY, out float lowY, out float closeY);

                // A rising bar's body runs from the close at the top to the open at the bottom.
                // One wick goes from the high to the close and another from the open to the low.
                if (StockChart[c].Close > StockChart[c].Open)
                {
                    canvas.DrawRect(new SKRect(left, closeY, right, openY), GREEN_STICK_PAINT_LAZY.Value);
                    canvas.DrawLine(middle, highY, middle, closeY, GREEN_STICK_PAINT_LAZY.Value);
                    canvas.DrawLine(middle, openY, middle, lowY, GREEN_STICK_PAINT_LAZY.Value);
                }
                else if (StockChart[c].Close < StockChart[c].Open)
                {
                    // A falling bar's body runs from open down to close. A single high-to-low line
                    // in the same colour is drawn over the filled body and shows only outside it.
                    canvas.DrawRect(new SKRect(left, openY, right, closeY), RED_STICK_PAINT_LAZY.Value);
                    canvas.DrawLine(middle, highY, middle, lowY, RED_STICK_PAINT_LAZY.Value);
                }
                else
                {
                    // For an unchanged bar, openY equals closeY, so this is a horizontal line
                    // across the candle width at that price, crossed by the high-to-low line.
                    canvas.DrawLine(left, openY, right, closeY, YELLOW_STICK_PAINT_LAZY.Value);
                    canvas.DrawLine(middle, highY, middle, lowY, YELLOW_STICK_PAINT_LAZY.Value);
                }
            }
        }

        /// <summary>
        /// Writes each grid price as a whole number on a translucent box at the left edge, stepping
        /// exactly as DrawPriceLines does. With colorCoded and a previous value, the text takes the
        /// gain, lose or unchanged foreground by comparing the grid price with it; otherwise it is
        /// white.
        /// </summary>
        private void DrawPrices(SKCanvas canvas, decimal minPrice, decimal priceInterval, bool colorCoded = false)
        {
            if (priceInterval <= 0)
                return;
            PRICE_LABELS_PAINT_LAZY.Value.TextSize = 11 * _scale;
            for (decimal p = minPrice; p - _maxPrice < priceInterval; p += priceInterval)
            {
                ToY(p, out float y);
                string str = $"{p:N0}";
                SKColor color;
                if (colorCoded && Stock != null)
                {
                    if (Stock.Previous != null)
                    {
                        if (p > Stock.Previous.Value)
                            color = GAIN_FOREGROUND_LAZY.Value;
                        else if (p < Stock.Previous.Value)
                            color = LOSE_FOREGROUND_LAZY.Value;
                        else
                            color = UNCHANGED_FOREGROUND_LAZY.Value;
                    }
                    else
                        color = SKColors.White;
                }
                else
                    color = SKColors.White;
                PRICE_LABELS_PAINT_LAZY.Value.Color = color;
                var measured = PRICE_LABELS_PAINT_LAZY.Value.MeasureText(str);
                // This DrawRect takes left, top, width and height. The box starts 2 units from the
                // left and spans from 10 units above the line to 8 below. It is 6 units wider than
                // the text, which starts 3 units inside it, with the baseline 3 units below the
                // line.
                canvas.DrawRect(
                    2 * _scale,
                    y - 10 * _scale,
                    measured + 6 * _scale,
                    18 * _scale,
                    PRICE_PLACEHOLDERS_PAINT_LAZY.Value);
                canvas.DrawText(
                    str,
                    new SKPoint(5 * _scale, y + 3 * _scale),
                    PRICE_LABELS_PAINT_LAZY.Value);
            }
        }

        /// <summary>
        /// Marks the lowest low with an "L:" box below it and the highest high with an "H:" box
        /// above it. Each box is centred on its bar's column and clamped within the padding. Ties
        /// go to the bar nearest the middle column, as in DrawMaxVolume. The text size is whatever
        /// DrawPrices last set on the shared label paint.
        /// </summary>
        public void DrawLowHigh(SKCanvas canvas)
        {
            if (StockChart.Count == 0) return;
            int c = Math.Max(StockChart.Count, MIN_COLUMNS) / 2;
            int minIx = 0;
            for (int i = 0; i < StockChart.Count; i++)
            {
                if (StockChart[i].Low < StockChart[minIx].Low)
                    minIx = i;
                else if (StockChart[i].Low == StockChart[minIx].Low
                        && Math.Abs(i - c) < Math.Abs(minIx - c))
                    minIx = i;  // If two lows are equal - choose the closest
            }
            decimal low = StockChart[minIx].Low;
            ToX(minIx, out float lowX);
            ToY(low, out float lowY);
            SKColor boxColor, textColor;
            string str;
            float labelWidth;
            float labelX;
            // Colours compare the price with the previous value: higher takes the gain shades,
            // lower the lose shades, equal the unchanged shades. With no stock or no previous
            // value, the box uses the gain background and the text is white.
            if (Stock != null)
                if (Stock.Previous != null)
                {
                    if (low > Stock.Previous)
                    {
                        boxColor = GAIN_DARK_BACKGROUND_LAZY.Value;
                        textColor = GAIN_FOREGROUND_LAZY.Value;
                    }
                    else if (low < Stock.Previous)
                    {
                        boxColor = LOSE_DARK_BACKGROUND_LAZY.Value;
                        textColor = LOSE_FOREGROUND_LAZY.Value;
                    }
                    else
                    {
                        boxColor = UNCHANGED_DARK_BACKGROUND_LAZY.Value;
                        textColor = UNCHANGED_FOREGROUND_LAZY.Value;
                    }
                }
                else
                {
                    boxColor = GAIN_BACKGROUND_LAZY.Value;
                    textColor = SKColors.White;
                }
            else
            {
                boxColor = GAIN_BACKGROUND_LAZY.Value;
                textColor = SKColors.White;
            }
            PRICE_LABELS_PAINT_LAZY.Value.Color = textColor;
            str = $"L: {low:N0}";
            labelWidth = PRICE_LABELS_PAINT_LAZY.Value.MeasureText(str);
            // labelX is the box's left edge: half the text width plus the 3-unit inner margin left
            // of the bar's middle, which centres the 6-unit-wider box on the bar.
            labelX = lowX - labelWidth / 2 - 3 * _scale;
            if (labelX < Padding.Left * _scale)
                labelX = (float)Padding.Left * _scale;
            if (labelX + labelWidth + 6 * _scale > Width * _scale - Padding.Right * _scale)
                labelX = (float)Width * _scale - (float)Padding.Right * _scale - labelWidth - 6 * _scale;
            HIGH_LOW_PLACEHOLDERS_PAINT_LAZY.Value.Color = boxColor;
            // The low box starts 5 units below the low point and is 18 units tall. The baseline
            // sits 17 units below the point, 12 units into the box.
            canvas.DrawRect(
                labelX,
                lowY + 5 * _scale,
                labelWidth + 6 * _scale,
                18 * _scale,
                HIGH_LOW_PLACEHOLDERS_PAINT_LAZY.Value);
            canvas.DrawText(str,
                new SKPoint(labelX + 3 * _scale, lowY + 17 * _scale),
                PRICE_LABELS_PAINT_LAZY.Value);

            int maxIx = 0;
            for (int i = 0; i < StockChart.Count; i++)
            {
                if (StockChart[i].High > StockChart[maxIx].High)
                    maxIx = i;
                else if (StockChart[i].High == StockChart[maxIx].High
                        && Math.Abs(i - c) < Math.Abs(maxIx - c))
                    maxIx = i;  // If two highs are equal - choose the closest
            }
            decimal high = StockChart[maxIx].High;
            ToX(maxIx, out float highX);
            ToY(high, out float highY);
            if (Stock != null)
                if (Stock.Previous != null)
                {
                    if (high > Stock.Previous)
                    {
                        boxColor = GAIN_DARK_BACKGROUND_LAZY.Value;
                        textColor = GAIN_FOREGROUND_LAZY.Value;
                    }
                    else if (high < Stock.Previous)
                    {
                        boxColor = LOSE_DARK_BACKGROUND_LAZY.Value;
                        textColor = LOSE_FOREGROUND_LAZY.Value;
                    }
                    else
                    {
                        boxColor = UNCHANGED_DARK_BACKGROUND_LAZY.Value;
                        textColor = UNCHANGED_FOREGROUND_LAZY.Value;
                    }
                }
                else
                {
                    boxColor = GAIN_BACKGROUND_LAZY.Value;
                    textColor = SKColors.White;
                }
            else
            {
                boxColor = GAIN_BACKGROUND_LAZY.Value;
                textColor = SKColors.White;
            }
            PRICE_LABELS_PAINT_LAZY.Value.Color = textColor;
            str = $"H: {high:N0}";
            // labelWidth holds the high label's width from here on.
            labelWidth = PRICE_LABELS_PAINT_LAZY.Value.MeasureText(str);
            labelX = highX - labelWidth / 2 - 3 * _scale;
            if (labelX < Padding.Left * _scale)
                labelX = (float)Padding.Left * _scale;
            if (labelX + labelWidth + 6 * _scale > Width * _scale - Padding.Right * _scale)
                labelX = (float)Width * _scale - (float)Padding.Right * _scale - labelWidth - 6 * _scale;
            HIGH_LOW_PLACEHOLDERS_PAINT_LAZY.Value.Color = boxColor;
            // The high box mirrors the low one above the point, spanning from 23 to 5 units above
            // it, with the baseline 11 units above the point.
            canvas.DrawRect(
                labelX,
                highY - 23 * _scale,
                labelWidth + 6 * _scale,
                18 * _scale,
                HIGH_LOW_PLACEHOLDERS_PAINT_LAZY.Value);
            canvas.DrawText(str,
                new SKPoint(labelX + 3 * _scale, highY - 11 * _scale),
                PRICE_LABELS_PAINT_LAZY.Value);
        }

        /// <summary>
        /// Adds one step that grows with the price: 1 below 200, 2 below 500, 5 below 2000, 10
        /// below 5000, and 25 otherwise. These tiers match the grid increments in
        /// CalculatePriceInterval.
        /// </summary>
        private void IncrementPrice(ref decimal price)
        {
            if (price < 200)
                price += 1;
            else if (price < 500)
                price += 2;
            else if (price < 2000)
                price += 5;
            else if (price < 5000)
                price += 10;
            else
                price += 25;
        }

        /// <summary>
        /// Returns the first grid price and the grid step. The step is the smallest multiple of the
        /// tier increment for _minPrice whose two lines sit at least 40 units apart on screen.
        /// Example: a 190-unit band for 90 to 110 gives 9.5 units per price point. Steps 1 to 4 are
        /// then too tight, and 5 gives 47.5 units.
        /// </summary>
        private (decimal, decimal) CalculatePriceInterval()
        {
            decimal increment;

            if (_minPrice < 200)
                increment = 1;
            else if (_minPrice < 500)
                increment = 2;
            else if (_minPrice < 2000)
                increment = 5;
            else if (_minPrice < 5000)
                increment = 10;
            else
                increment = 25;

            decimal dif;
            for (dif = increment; ; dif += increment)
            {
                ToY(_minPrice, out float firstY);
                ToY(_minPrice + dif, out float secondY);
                float h = firstY - secondY;
                // A zero pixel height returns a zero step, which makes DrawPriceLines and
                // DrawPrices draw nothing.
                if (h == 0)
                    return (_minPrice, 0);
                if (h >= 40 * _scale)
                    break;
            }

            // With a previous value, the start becomes the largest price not above _minPrice that
            // lies a whole number of steps below the previous value, so one grid line falls on the
            // previous value. Example: previous 100, _minPrice 90, step 3; the ceiling of 10/3 is
            // 4, so the start is 100 − 12 = 88, below the range.
            if (Stock != null)
                if (Stock.Previous != null)
                    return (
                        Stock.Previous.Value - Math.Ceiling(
                            (Stock.Previous.Value - _minPrice) / dif) * dif,
                        dif);
            return (_minPrice, dif);
        }

        /// <summary>
        /// Column i spans i/_columns to (i+1)/_columns of the width, with left, middle and right at
        /// 0.2, 0.5 and 0.8 of it. The first three lines use the full width; the next three squeeze
        /// the results between the paddings. Example: Width 400, no padding, 20 columns, column 0
        /// gives 4, 10 and 16 units, times _scale.
        /// </summary>
        private void ToCandlestickX(int i, out float left, out float middle, out float right)
        {
            left = (i + (1 - CANDLE_WIDTH_RATIO) / 2) / _columns * (float)Width * _scale;
            middle = (i + 0.5f) / _columns * (float)Width * _scale;
            right = (i + 0.5f + CANDLE_WIDTH_RATIO / 2) / _columns * (float)Width * _scale;

            left = (float)Padding.Left * _scale + left
                * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
            middle = (float)Padding.Left * _scale + middle
                * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
            right = (float)Padding.Left * _scale + right
                * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
        }

        /// <summary>
        /// Gives the same value as middle in ToCandlestickX: the centre of column i between the
        /// paddings.
        /// </summary>
        private void ToX(int i, out float x)
        {
            x = (i + 0.5f) / _columns * (float)Width * _scale;
            x = (float)Padding.Left * _scale + x
               * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
        }

        /// <summary>
        /// Converts all four prices of one bar with the single-price overload.
        /// </summary>
        private void ToY(StockChartTuple tuple, out float openY, out float highY, out float lowY, out float closeY)
        {
            ToY(tuple.Open, out openY);
            ToY(tuple.High, out highY);
            ToY(tuple.Low, out lowY);
            ToY(tuple.Close, out closeY);
        }

        /// <summary>
        /// Maps a price linearly, with _maxPrice at the top padding and _minPrice at the band
        /// bottom, which lies VolumeBarsHeight plus 40 units above the bottom padding. Multiplying
        /// by Height and later dividing by it cancel out. Example: Height 300, top padding 10,
        /// bottom 20, strip 40 gives a 190-unit band; _maxPrice maps to 10, _minPrice to 200 and
        /// the midpoint to 105, times _scale.
        /// </summary>
        private void ToY(decimal price, out float y)
        {
            y = _minPrice == _maxPrice ? (float)Height / 2f * _scale : (float)(_maxPrice - price) / (float)(_maxPrice - _minPrice) * (float)Height * _scale;
            y = (float)Padding.Top * _scale + y
                * (float)(Height - Padding.Top - Padding.Bottom - VolumeBarsHeight - 40) / (float)Height;
        }

        /// <summary>
        /// Example: a 40-unit strip, maximum volume 1000 and volume 250 give (1000 − 250) / 1000 ·
        /// 40 = 30 units below the strip top, which is 10 units above the bottom edge.
        /// </summary>
        private void ToVolumeY(decimal volume, out float y)
        {
            // The largest volume reaches VolumeBarsHeight above the bottom padding. Zero volume, and
            // every volume of a series without any, sits on the bottom edge that DrawVolumeBars uses.
            y = (float)Height * _scale - (float)Padding.Bottom * _scale - (float)VolumeBarsHeight * _scale
                + (_maxVolume == 0 ? 1 : (float)(_maxVolume - volume) / (float)_maxVolume) * (float)VolumeBarsHeight * _scale;
        }
    }
}
