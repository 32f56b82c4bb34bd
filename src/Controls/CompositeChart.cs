/*
 * Draws a price chart for a bound Index and its IndexChart series onto a SkiaSharp canvas, with a
 * volume strip below it. Each paint pass first sets the price range, largest volume, pixel scale
 * and column count in instance fields. Every Draw and To helper reads those fields, so the helpers
 * only give correct results after OnPaintSurface has set them. The layers go down in a fixed
 * order: grid lines, open-price line, time ticks, volume bars and their label, then an area line
 * or candlesticks as Store.ChartMode chooses, then price and low/high labels on top. Paints are
 * static Lazy instances shared by every chart, so most draws set width, size or color on them
 * before use. The chart redraws when Index or IndexChart changes, when the series' collection
 * changes and when the chart mode changes.
 */
using POST.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using Xamarin.Forms;

namespace POST.Controls
{
    /// <summary>
    /// Padding, VolumeBarsHeight, Width and Height are in layout units, and every coordinate is
    /// multiplied by _scale to reach surface pixels.
    /// </summary>
    public class CompositeChart : SKCanvasView
    {
        /// <summary>
        /// Minimum number of column slots across the width. A shorter series keeps this column
        /// width and leaves empty slots on the right. It also sets the middle used to break ties in
        /// DrawMaxVolume and DrawLowHigh.
        /// </summary>
        private const int MIN_COLUMNS = 20;
        private const float STROKE_WIDTH = 1f;
        /// <summary>
        /// Fraction of a slot taken by a candle body or volume bar: 0.6 leaves 0.2 of the slot
        /// empty on each side.
        /// </summary>
        private const float CANDLE_WIDTH_RATIO = 0.6f;

        /// <summary>
        /// Surface pixels per layout unit, recomputed on each paint as info.Width / Width. For
        /// example, a view 400 units wide on an 800-pixel surface gives 2.
        /// </summary>
        private float _scale;
        /// <summary>
        /// Number of column slots: the larger of MIN_COLUMNS and the point count.
        /// </summary>
        private int _columns;
        /// <summary>
        /// Price range that ToY maps onto the price area. It is set at the start of each paint,
        /// before any helper reads it.
        /// </summary>
        private decimal _minPrice;
        private decimal _maxPrice;
        /// <summary>
        /// Largest volume in the series, which ToVolumeY maps to the top of the volume strip.
        /// </summary>
        private decimal _maxVolume;

        public Index Index
        {
            get => (Index)GetValue(IndexProperty);
            set => SetValue(IndexProperty, value);
        }

        public IndexChart IndexChart
        {
            get => (IndexChart)GetValue(IndexChartProperty);
            set => SetValue(IndexChartProperty, value);
        }

        public IndexChartTimeUnit TimeUnit
        {
            get => (IndexChartTimeUnit)GetValue(TimeUnitProperty);
            set => SetValue(TimeUnitProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public double VolumeBarsHeight
        {
            get => (double)GetValue(VolumeBarsHeightProperty);
            set => SetValue(VolumeBarsHeightProperty, value);
        }

        public static readonly BindableProperty IndexProperty = BindableProperty.Create(nameof(Index),
                                  typeof(Index),
                                  typeof(CompositeChart),
                                  default(Index),
                                  BindingMode.OneWay,
                                  null,
                                  OnPropertyChanged);
        public static readonly BindableProperty IndexChartProperty = BindableProperty.Create(nameof(IndexChart),
                                  typeof(IndexChart),
                                  typeof(CompositeChart),
                                  default(IndexChart),
                                  BindingMode.OneWay,
                                  null,
                                  OnPropertyChanged);
        /// <summary>
        /// TimeUnit, Padding and VolumeBarsHeight register no change callback, so setting them does
        /// not trigger a redraw through this class.
        /// </summary>
        public static BindableProperty TimeUnitProperty = BindableProperty.Create(nameof(TimeUnit),
                                  typeof(IndexChartTimeUnit),
                                  typeof(CompositeChart),
                                  IndexChartTimeUnit.Day);
        public static BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding),
                                  typeof(Thickness),
                                  typeof(CompositeChart),
                                  new Thickness(0), BindingMode.OneWay);
        public static BindableProperty VolumeBarsHeightProperty = BindableProperty.Create("VolumeChartHeight", typeof(double), typeof(CompositeChart), 40.0);


        /// <summary>
        /// Reused path: DrawAreaChart rewinds it before building each of its two shapes, so its
        /// storage carries over between paints.
        /// </summary>
        private readonly SKPath _path = new SKPath();

        /// <summary>
        /// Switching between line and candlestick mode in the store redraws the chart.
        /// </summary>
        public CompositeChart()
        {
            Store.ChartMode.Subscribe(chartMode =>
            {
                InvalidateSurface();
            });
        }

        /// <summary>
        /// Change callback for both Index and IndexChart. Only IndexChart values pass the pattern
        /// checks, so a change of Index just redraws.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CompositeChart c)
            {
                // The store changes the chart in place, so each change of its points redraws too.
                if (oldValue is IndexChart oldChart) oldChart.CollectionChanged -= c.IndexChart_CollectionChanged;
                if (newValue is IndexChart newChart) newChart.CollectionChanged += c.IndexChart_CollectionChanged;
                c.InvalidateSurface();
            }
        }

        /// <summary>
        /// Any add, remove or replace in the bound series repaints the whole chart.
        /// </summary>
        private void IndexChart_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => InvalidateSurface();

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var width = Width - Padding.Left - Padding.Right;
            var height = Height - Padding.Top - Padding.Bottom - VolumeBarsHeight - 40;
            // No room after padding, the volume strip and the 40-unit gap that ToY leaves, or no
            // data, leaves the surface untouched.
            if (width <= 0 || height <= 0 || Index == null || IndexChart == null)
            {
                return;
            }


            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // Converts layout units to surface pixels, because the layout size and the pixel
            // surface differ by screen density.
            _scale = info.Width / (float)Width;


            // The range comes from the Low and High of the points, not from their closes.
            if (IndexChart.Any())
            {
                _minPrice = IndexChart.Min(tuple => tuple.Low);
                _maxPrice = IndexChart.Max(tuple => tuple.High);
                _maxVolume = IndexChart.Max(tuple => tuple.Volume);
            }
            else
            {
                // With no points, the range collapses to the previous price, and the equal-range
                // branch below widens it.
                _minPrice = Index.Previous;
                _maxPrice = Index.Previous;
                _maxVolume = Index.Previous;
            }
            // A flat range would divide by zero in ToY, so it is widened symmetrically by one
            // IncrementPrice step. For example, 150 becomes 149 to 151, and 3000 becomes 2990 to
            // 3010.
            if (_minPrice == _maxPrice)
            {
                IncrementPrice(ref _maxPrice);
                _minPrice -= (_maxPrice - _minPrice);
            }

            // With 8 points this still gives 20 slots, so each column is a twentieth of the plot
            // width and the points fill the left 8 slots.
            _columns = Math.Max(MIN_COLUMNS, IndexChart.Count);

            // No color is given, so the surface is cleared to transparent.
            canvas.Clear();

            (var minPrice, var priceInterval) = CalculatePriceInterval();

            // Grid, Open line, times, volume bars and label go first. The price chart follows, then
            // the price and low/high labels last, so the labels stay on top of the chart.
            DrawPriceLines(canvas, minPrice, priceInterval);
            DrawPreviousLine(canvas);
            DrawTimes(canvas);
            DrawVolumeBars(canvas);
            DrawMaxVolume(canvas);

            // Any other mode draws no price series, only the grid, times, volume and labels.
            switch (Store.ChartMode.GetState())
            {
                case ChartMode.Line:
                    DrawAreaChart(canvas);
                    break;
                case ChartMode.Candlestick:
                    DrawCandlesticks(canvas);
                    break;
            }
            // Passing true colors each price label by comparing it with the previous price.
            DrawPrices(canvas, minPrice, priceInterval, true);
            // This call must follow DrawPrices, because DrawLowHigh uses the label paint's text
            // size as DrawPrices left it.
            DrawLowHigh(canvas);
        }

        /// <summary>
        /// This paint is static and shared by every chart instance. Its stroke width is set on each
        /// draw because the width depends on _scale.
        /// </summary>
        private static readonly Lazy<SKPaint> PRICE_LINE_PAINT_LAZY  = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor(23, 23, 23)
        });

        /// <summary>
        /// Draws full-width horizontal lines at multiples of priceInterval. They start at the first
        /// multiple at or above minPrice and continue while i - _maxPrice &lt; priceInterval, so at
        /// most one line falls above _maxPrice. A non-positive interval draws nothing;
        /// CalculatePriceInterval returns one when a step has no height.
        /// </summary>
        private void DrawPriceLines(SKCanvas canvas, decimal minPrice, decimal priceInterval)
        {
            if (priceInterval <= 0) return;

            for (decimal i = Math.Ceiling(minPrice / priceInterval) * priceInterval; i - _maxPrice < priceInterval; i += priceInterval)
            {
                decimal price;
                // Lines are kept clear of the Open line: a grid value less than one interval below
                // Open is moved onto Open, and one less than an interval above it is dropped. With
                // Open 100.25 and interval 0.3, 99.9 stays, 100.2 moves to 100.25, 100.5 is
                // skipped and 100.8 stays.
                if (i < Index.OHLC.Open)
                {
                    if (Index.OHLC.Open - i < priceInterval)
                    {
                        price = Index.OHLC.Open;
                    }
                    else
                    {
                        price = i;
                    }
                }
                else if (i > Index.OHLC.Open)
                {
                    if (i - Index.OHLC.Open < priceInterval)
                    {
                        continue;
                    }
                    else
                    {
                        price = i;
                    }
                }
                else
                {
                    price = i;
                }

                ToY(price, out var y);
                var paint = PRICE_LINE_PAINT_LAZY.Value;
                paint.StrokeWidth = STROKE_WIDTH * _scale;
                // The line spans from the view's left edge to its right edge and ignores Padding.
                canvas.DrawLine(0, y, (float)Width * _scale, y, paint);
            }
        }

        /// <summary>
        /// The dash pattern is 1 pixel on and 9 off in surface pixels, and unlike the stroke width
        /// it is not scaled.
        /// </summary>
        private static readonly Lazy<SKPaint> PREV_LINE_PAINT_LAZY = new Lazy<SKPaint>(() =>
        {
            return new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                PathEffect = SKPathEffect.CreateDash(new float[] { 1, 9 }, 10),
                Color = new SKColor(85, 85, 85)
            };
        });

        /// <summary>
        /// Draws the dashed reference line at Index.OHLC.Open, the level that DrawPriceLines and
        /// DrawPrices keep their other lines and labels away from.
        /// </summary>
        private void DrawPreviousLine(SKCanvas canvas)
        {
            if (Index != null)
            {
                ToY(Index.OHLC.Open, out var y);
                var paint = PREV_LINE_PAINT_LAZY.Value;
                paint.StrokeWidth = 2f * _scale;
                canvas.DrawLine(0, y, (float)Width * _scale, y, paint);
            }
        }

        private static readonly Lazy<SKPaint> VOL_BARS_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.StrokeAndFill,
            IsAntialias = true
        });

        /// <summary>
        /// Draws one bar per point, from its volume height down to the bottom padding edge. Each
        /// bar has the same slot width as a candle body and is colored by whether the point closed
        /// above, below or at its open.
        /// </summary>
        private void DrawVolumeBars(SKCanvas canvas)
        {
            // Bottom of the volume strip; ToVolumeY measures upward from here.
            var bottom = (float)(Height - Padding.Bottom) * _scale;
            for (int i = 0; i < IndexChart.Count; i++)
            {
                ToCandlestickX(i, out var left, out _, out var right);
                ToVolumeY(IndexChart[i].Volume, out var top);
                SKColor backgroundColor;
                if (IndexChart[i].Close > IndexChart[i].Open)
                {
                    backgroundColor = GAIN_BACKGROUND_LAZY.Value;
                }
                else if (IndexChart[i].Close < IndexChart[i].Open)
                {
                    backgroundColor = LOSE_BACKGROUND_LAZY.Value;
                }
                else
                {
                    backgroundColor = UNCHANGED_BACKGROUND_LAZY.Value;
                }

                var paint = VOL_BARS_PAINT_LAZY.Value;
                paint.StrokeWidth = STROKE_WIDTH * _scale;
                paint.Color = backgroundColor;
                canvas.DrawRect(new SKRect(left, top, right, bottom), paint);
            }
        }

        /// <summary>
        /// The typeface is resolved once, on first use, from Application.Current.Resources, which
        /// must hold DINProBold as an OnPlatform&lt;string&gt; for the casts to succeed.
        /// </summary>
        private static readonly Lazy<SKPaint> TIME_LABELS_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White,
            IsAntialias = true,
            Typeface = SKTypeface.FromFamilyName((string)(OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["DINProBold"], weight: SKFontStyleWeight.Black, width: SKFontStyleWidth.Expanded, slant: SKFontStyleSlant.Upright),
            TextEncoding = SKTextEncoding.Utf32
        });

        private static readonly Lazy<SKPaint> TIME_TICKS_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor(23, 23, 23),
            IsAntialias = true
        });

        /// <summary>
        /// Marks time slots along the bottom with a tick and a label. A point is labeled when it is
        /// the first one labeled, when it is on the hour at least an hour after the last label, or
        /// when it is on the half hour at least 90 minutes after it. With points every 30 minutes
        /// from 9:00, labels fall at 9, 10, 11 and so on.
        /// </summary>
        private void DrawTimes(SKCanvas canvas)
        {
            TimeSpan? previousTime = null;

            var labelPaint = TIME_LABELS_PAINT_LAZY.Value;
            labelPaint.TextSize = 11 * _scale;

            var tickPaint = TIME_TICKS_PAINT_LAZY.Value;
            tickPaint.StrokeWidth = STROKE_WIDTH * _scale;

            for (int i = 0; i < IndexChart.Count; i++)
            {
                var time = IndexChart[i].Time.TimeOfDay;
                // Because && binds tighter than ||, this reads: the first label, or an hour later
                // and on :00, or 90 minutes later and on :30.
                if (previousTime == null || time.Subtract(previousTime.Value) >= TimeSpan.FromHours(1) && time.Minutes == 0 || time.Subtract(previousTime.Value) >= TimeSpan.FromMinutes(90) && time.Minutes == 30)
                {
                    // Points before 9:00 are passed over without becoming the last label, so the
                    // first point at or after 9:00 is labeled.
                    if (time < TimeSpan.FromHours(9))
                    {
                        continue;
                    }

                    // The tick sits halfway between this column's centre and the previous one's,
                    // which is always the left edge of slot i. For i = 0, ToX(-1) gives a centre
                    // half a column left of the slot.
                    ToX(i, out var pointX);
                    ToX(i - 1, out var previousPointX);
                    var middleX = (pointX + previousPointX) / 2f;
                    // The tick runs from the top of the view to 5 units below the bottom padding
                    // edge.
                    canvas.DrawLine(new SKPoint(middleX, 0), new SKPoint(middleX, (float)(Height - Padding.Bottom + 5) * _scale), tickPaint);

                    string text;
                    if (time.Minutes == 0)
                    {
                        // On-the-hour labels show only the hour. At 12:00 the next point's time is
                        // added: a next point at 13:30 gives 12/13:30, and one at 13:00 gives
                        // 12/13.
                        text = $"{time.Hours}";
                        if (time == TimeSpan.FromHours(12))
                        {
                            if (i + 1 < IndexChart.Count)
                            {
                                var nextTime = IndexChart[i + 1].Time.TimeOfDay;
                                if (nextTime.Minutes != 0)
                                {
                                    text += $"/{nextTime.Hours}:{nextTime.Minutes.ToString("00")}";
                                }
                                else
                                {
                                    text += $"/{nextTime.Hours}";
                                }
                            }
                        }
                    }
                    else
                    {
                        text = $"{time.Hours}:{time.Minutes.ToString("00")}";
                    }
                    // After a gap of more than 90 minutes, the previous label's time, rounded up
                    // to the next half hour or hour, is put in front. A previous 11:00 followed by
                    // 13:00 gives 11:30/13; a previous 11:45 gives 12/13.
                    if (previousTime != null && time.Subtract(previousTime.Value) > TimeSpan.FromMinutes(90))
                    {
                        var previousMinute = previousTime.Value;
                        if (previousMinute.Minutes <= 30)
                        {
                            previousMinute = previousMinute.Add(TimeSpan.FromMinutes(30 - previousMinute.Minutes));
                            text = $"{previousMinute.Hours}:{previousMinute.Minutes.ToString("00")}/{text}";
                        }
                        else
                        {
                            previousMinute = previousMinute.Add(TimeSpan.FromMinutes(60 - previousMinute.Minutes));
                            text = $"{previousMinute.Hours}/{text}";
                        }
                    }
                    var textWidth = labelPaint.MeasureText(text);
                    var textLeft = middleX - textWidth / 2;
                    // Only the right edge is clamped, against the right padding.
                    if (textLeft + textWidth > Width * _scale - Padding.Right * _scale)
                    {
                        textLeft = ((float)Width * _scale - (float)Padding.Right * _scale - textWidth);
                    }
                    // A label whose previous label lay after 11:00 and up to 12:00 is not drawn,
                    // because the 12:00 label already names the point after it. Its tick is still
                    // drawn, and it still becomes the last label.
                    if (previousTime == null || !(previousTime > TimeSpan.FromHours(11) && previousTime <= TimeSpan.FromHours(12)))
                    {
                        // The text baseline is the view's bottom edge.
                        canvas.DrawText(text, new SKPoint(textLeft, (float)Height * _scale), labelPaint);
                    }

                    previousTime = time;
                }
            }
        }

        private static readonly Lazy<SKPaint> MAX_VOL_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White,
            IsAntialias = true,
            Typeface = SKTypeface.FromFamilyName((string)(OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["DINProBold"], weight: SKFontStyleWeight.Black, width: SKFontStyleWidth.Expanded, slant: SKFontStyleSlant.Upright),
            TextEncoding = SKTextEncoding.Utf32
        });

        /// <summary>
        /// Labels the largest volume above its bar, centred on the bar and clamped inside the
        /// padding. Ties go to the point nearest middleIndex. Between equally near points the
        /// earlier one wins, since only a strictly smaller distance replaces the choice.
        /// </summary>
        private void DrawMaxVolume(SKCanvas canvas)
        {
            if (IndexChart.Count == 0)
            {
                return;
            }

            //Max occurrence nearest middle

            var middleIndex = Math.Max(IndexChart.Count, MIN_COLUMNS) / 2;
            // middleIndex is half the slot count, not half the point count. With 8 points it is
            // 10, so among equal volumes the latest point wins.
            var maxVolumeI = 0;
            for (int i = 0; i < IndexChart.Count; i++)
            {
                if (IndexChart[i].Volume > IndexChart[maxVolumeI].Volume)
                {
                    maxVolumeI = i;
                }
                else if (IndexChart[i].Volume == IndexChart[maxVolumeI].Volume)
                {
                    if (Math.Abs(i - middleIndex) < Math.Abs(maxVolumeI - middleIndex))
                    {
                        maxVolumeI = i;
                    }
                }
            }

            var maxVolume = IndexChart[maxVolumeI].Volume;
            ToCandlestickX(maxVolumeI, out var maxVolumeX, out var maxVolumeCenterX, out _);
            ToVolumeY(maxVolume, out var maxVolumeY);

            var paint = MAX_VOL_PAINT_LAZY.Value;
            paint.TextSize = 11 * _scale;

            // N3 gives three decimals with the current culture's group separators; for example,
            // 12345.6 becomes 12,345.600 in an English culture.
            var maxVolumeText = string.Format("{0:N3}", maxVolume);
            var measure = paint.MeasureText(maxVolumeText);
            var left = maxVolumeCenterX - measure / 2;
            if (left < Padding.Left * _scale)
            {
                left = (float)Padding.Left * _scale;
            }
            if (left + measure > Width * _scale - Padding.Right * _scale)
            {
                left = ((float)Width * _scale - (float)Padding.Right * _scale - measure);
            }
            // The baseline sits 5 units above the bar top.
            canvas.DrawText(maxVolumeText, new SKPoint(left, maxVolumeY - 5f * _scale), paint);
        }

        /// <summary>
        /// The fill is translucent (alpha 136), so the grid lines drawn earlier show through the
        /// area.
        /// </summary>
        private static readonly Lazy<SKPaint> AREA_FILL_PAINT_LOSE_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(121, 28, 25, 136),
            IsAntialias = true
        });

        private static readonly Lazy<SKPaint> AREA_FILL_PAINT_GAIN_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(10, 89, 55, 136),
            IsAntialias = true
        });

        private static readonly Lazy<SKPaint> AREA_STROKE_PAINT_LOSE_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            Color = Constants.Colors.LoseForeground.ToSKColor(),
            IsAntialias = true
        });

        private static readonly Lazy<SKPaint> AREA_STROKE_PAINT_GAIN_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            Color = Constants.Colors.GainForeground.ToSKColor(),
            IsAntialias = true
        });

        /// <summary>
        /// Builds two shapes in _path: a filled polygon between the open level and the closes, then
        /// a line through the closes alone. The fill starts at Open in column 0, runs through every
        /// close and returns to Open at the last column, shading the area between each close and
        /// the open level. Both shapes are colored by the sign of Index.Change, with zero counted
        /// as a gain.
        /// </summary>
        private void DrawAreaChart(SKCanvas canvas)
        {
            if (Index != null)
            {
                // Rewind empties the path but keeps its storage for reuse.
                _path.Rewind();
                ToX(0, out var x);
                ToY(Index.OHLC.Open, out var y);
                _path.MoveTo(new SKPoint(x, y));
                for (int i = 0; i < IndexChart.Count; i++)
                {
                    ToX(i, out x);
                    ToY(IndexChart[i].Close, out y);
                    _path.LineTo(new SKPoint(x, y));
                }
                // With no points, the path holds only its starting point, so nothing is filled.
                if (IndexChart.Count > 0)
                {
                    ToX(IndexChart.Count - 1, out x);
                    ToY(Index.OHLC.Open, out y);
                    _path.LineTo(new SKPoint(x, y));
                }
                _path.Close();

                if (Index.Change >= 0)
                {
                    canvas.DrawPath(_path, AREA_FILL_PAINT_GAIN_LAZY.Value);
                }
                else
                {
                    canvas.DrawPath(_path, AREA_FILL_PAINT_LOSE_LAZY.Value);
                }
            }
            // The stroke starts at the first close, not at Open, so the vertical edges of the fill
            // are not outlined.
            if (IndexChart.Count > 0)
            {
                _path.Rewind();
                ToX(0, out var x);
                ToY(IndexChart[0].Close, out var y);
                _path.MoveTo(new SKPoint(x, y));
                for (int i = 1; i < IndexChart.Count; i++)
                {
                    ToX(i, out x);
                    ToY(IndexChart[i].Close, out y);
                    _path.LineTo(new SKPoint(x, y));
                }
                if (Index.Change >= 0)
                {
                    var paint = AREA_STROKE_PAINT_GAIN_LAZY.Value;
                    paint.StrokeWidth = STROKE_WIDTH * _scale;
                    canvas.DrawPath(_path, paint);
                }
                else
                {
                    var paint = AREA_STROKE_PAINT_LOSE_LAZY.Value;
                    paint.StrokeWidth = STROKE_WIDTH * _scale;
                    canvas.DrawPath(_path, paint);
                }
            }
        }

        private static readonly Lazy<SKPaint> GREEN_STICK_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.StrokeAndFill,
            StrokeCap = SKStrokeCap.Square,
            StrokeJoin = SKStrokeJoin.Miter,
            Color = Constants.Colors.GainForeground.ToSKColor(),
            IsAntialias = true
        });

        private static readonly Lazy<SKPaint> RED_STICK_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.StrokeAndFill,
            StrokeCap = SKStrokeCap.Square,
            StrokeJoin = SKStrokeJoin.Miter,
            Color = Constants.Colors.LoseForeground.ToSKColor(),
            IsAntialias = true
        });

        private static readonly Lazy<SKPaint> YELLOW_STICK_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Square,
            StrokeJoin = SKStrokeJoin.Miter,
            Color = Constants.Colors.UnchangedForeground.ToSKColor(),
            IsAntialias = true
        });

        /// <summary>
        /// Draws one candle per point in its slot. Screen y grows downward, so the higher price is
        /// the rect's top: closeY for a rise and openY for a fall.
        /// </summary>
        private void DrawCandlesticks(SKCanvas canvas)
        {
            var greenStickPaint = GREEN_STICK_PAINT_LAZY.Value;
            greenStickPaint.StrokeWidth = STROKE_WIDTH * _scale;

            var redStickPaint = RED_STICK_PAINT_LAZY.Value;
            redStickPaint.StrokeWidth = STROKE_WIDTH * _scale;

            var yellowStickPaint = YELLOW_STICK_PAINT_LAZY.Value;
            yellowStickPaint.StrokeWidth = STROKE_WIDTH * _scale;

            for (int i = 0; i < IndexChart.Count; i++)
            {
                ToCandlestickX(i, out var left, out var middle, out var right);
                ToY(IndexChart[i], out var openY, out var highY, out var lowY, out var closeY);
                if (IndexChart[i].Close > IndexChart[i].Open)
                {
                    canvas.DrawRect(new SKRect(left, closeY, right, openY), greenStickPaint);
                    // A rising candle's wick is drawn in two parts, above and below the body. A
                    // falling candle draws one wick from high to low straight through its body, in
                    // the same color.
                    canvas.DrawLine(middle, highY, middle, closeY, greenStickPaint);
                    canvas.DrawLine(middle, openY, middle, lowY, greenStickPaint);
                }
                else if (IndexChart[i].Close < IndexChart[i].Open)
                {
                    canvas.DrawRect(new SKRect(left, openY, right, closeY), redStickPaint);
                    canvas.DrawLine(middle, highY, middle, lowY, redStickPaint);
                }
                else
                {
                    // An unchanged candle has no body: it is a stroke-only horizontal line across
                    // the slot at the open/close level, plus the wick.
                    canvas.DrawLine(left, openY, right, closeY, yellowStickPaint);
                    canvas.DrawLine(middle, highY, middle, lowY, yellowStickPaint);
                }
            }
        }

        private static readonly Lazy<SKPaint> PRICE_LABELS_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Typeface = SKTypeface.FromFamilyName((string)(OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["DINProBold"], weight: SKFontStyleWeight.Black, width: SKFontStyleWidth.Expanded, slant: SKFontStyleSlant.Upright),
            TextEncoding = SKTextEncoding.Utf32
        });

        /// <summary>
        /// Dark translucent box drawn behind each price label so the label reads over the chart.
        /// </summary>
        public static readonly Lazy<SKPaint> PRICE_PLACEHOLDERS_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(0, 0, 0, 136)
        });

        /// <summary>
        /// Labels each grid line at the left edge. It walks the same values, with the same Open
        /// adjustment, as DrawPriceLines, so each label sits on its line. Keep the two loops in
        /// step when changing either.
        /// </summary>
        private void DrawPrices(SKCanvas canvas, decimal minPrice, decimal priceInterval, bool colorCoded = false)
        {
            if (priceInterval <= 0)
            {
                return;
            }

            var labelPaint = PRICE_LABELS_PAINT_LAZY.Value;
            labelPaint.TextSize = 11 * _scale;

            var placeholderPaint = PRICE_PLACEHOLDERS_PAINT_LAZY.Value;

            for (decimal i = Math.Ceiling(minPrice / priceInterval) * priceInterval; i - _maxPrice < priceInterval; i += priceInterval)
            {
                decimal price;
                if (i < Index.OHLC.Open)
                {
                    if (Index.OHLC.Open - i < priceInterval)
                    {
                        price = Index.OHLC.Open;
                    }
                    else
                    {
                        price = i;
                    }
                }
                else if (i > Index.OHLC.Open)
                {
                    if (i - Index.OHLC.Open < priceInterval)
                    {
                        continue;
                    }
                    else
                    {
                        price = i;
                    }
                }
                else
                {
                    price = i;
                }

                ToY(price, out var y);
                var text = string.Format("{0:N3}", price);
                SKColor color;
                // Color-coded labels are compared with Index.Previous, not with the open line they
                // are placed around.
                if (colorCoded && Index != null)
                {
                    if (price > Index.Previous)
                    {
                        color = GAIN_FOREGROUND_LAZY.Value;
                    }
                    else if (price < Index.Previous)
                    {
                        color = LOSE_FOREGROUND_LAZY.Value;
                    }
                    else
                    {
                        color = UNCHANGED_FOREGROUND_LAZY.Value;
                    }
                }
                else
                {
                    color = SKColors.White;
                }
                labelPaint.Color = color;
                var measure = labelPaint.MeasureText(text);
                // The box starts 2 units in and spans the text plus 6 units, so the text starting
                // at 5 has 3 units of margin on each side. It runs from 10 above the line to 8
                // below it, with the baseline 3 below the line.
                canvas.DrawRect(2 * _scale, y - 10 * _scale, measure + 6 * _scale, 18 * _scale, placeholderPaint);
                canvas.DrawText(text, new SKPoint(5 * _scale, y + 3 * _scale), labelPaint);
            }
        }

        /// <summary>
        /// Background colors for the volume bars. The dark backgrounds and foreground colors below
        /// serve the price and low/high labels.
        /// </summary>
        private static readonly Lazy<SKColor> GAIN_BACKGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.GainBackground.ToSKColor());

        private static readonly Lazy<SKColor> LOSE_BACKGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.LoseBackground.ToSKColor());

        private static readonly Lazy<SKColor> UNCHANGED_BACKGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.UnchangedBackground.ToSKColor());

        /// <summary>
        /// Shared fill whose color DrawLowHigh sets before drawing each box.
        /// </summary>
        public static readonly Lazy<SKPaint> HIGH_LOW_PLACEHOLDERS_PAINT_LAZY = new Lazy<SKPaint>(() => new SKPaint
        {
            Style = SKPaintStyle.Fill
        });

        private static readonly Lazy<SKColor> GAIN_DARK_BACKGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.GainDarkBackground.ToSKColor());

        private static readonly Lazy<SKColor> LOSE_DARK_BACKGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.LoseDarkBackground.ToSKColor());

        private static readonly Lazy<SKColor> UNCHANGED_DARK_BACKGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.UnchangedDarkBackground.ToSKColor());

        private static readonly Lazy<SKColor> GAIN_FOREGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.GainForeground.ToSKColor());

        private static readonly Lazy<SKColor> LOSE_FOREGROUND_LAZY = new Lazy<SKColor>(() => Constants.Colors.LoseForeground.ToSKColor());

        private static readonly Lazy<SKColor> UNCHANGED_FOREGROUND_LAZY    = new Lazy<SKColor>(() => Constants.Colors.UnchangedForeground.ToSKColor());

        /// <summary>
        /// Marks the series low below its point and the high above it, each in a colored box kept
        /// within the padding. Each point is picked as in DrawMaxVolume: the extreme value, with
        /// ties going to the point nearest middleIndex. Colors compare the value with
        /// Index.Previous: gain colors above it, lose colors below it, unchanged colors when equal.
        /// </summary>
        public void DrawLowHigh(SKCanvas canvas)
        {
            if (IndexChart.Count == 0)
            {
                return;
            }

            //Min occurrence nearest middle

            var middleIndex = Math.Max(IndexChart.Count, MIN_COLUMNS) / 2;
            var lowI = 0;
            for (int i = 0; i < IndexChart.Count; i++)
            {
                if (IndexChart[i].Low < IndexChart[lowI].Low)
                {
                    lowI = i;
                }
                else if (IndexChart[i].Low == IndexChart[lowI].Low)
                {
                    if (Math.Abs(i - middleIndex) < Math.Abs(lowI - middleIndex))
                    {
                        lowI = i;
                    }
                }
            }

            var low = IndexChart[lowI].Low;
            ToX(lowI, out var lowX);
            ToY(low, out var lowY);

            SKColor lowBackgroundColor;
            SKColor lowTextColor;
            // Without an Index, the label falls back to the light gain background with white text.
            if (Index != null)
            {
                if (low > Index.Previous)
                {
                    lowBackgroundColor = GAIN_DARK_BACKGROUND_LAZY.Value;
                    lowTextColor = GAIN_FOREGROUND_LAZY.Value;
                }
                else if (low < Index.Previous)
                {
                    lowBackgroundColor = LOSE_DARK_BACKGROUND_LAZY.Value;
                    lowTextColor = LOSE_FOREGROUND_LAZY.Value;
                }
                else
                {
                    lowBackgroundColor = UNCHANGED_DARK_BACKGROUND_LAZY.Value;
                    lowTextColor = UNCHANGED_FOREGROUND_LAZY.Value;
                }
            }
            else
            {
                lowBackgroundColor = GAIN_BACKGROUND_LAZY.Value;
                lowTextColor = SKColors.White;
            }

            // Only the color is set here. The text size is whatever the shared paint last
            // received, which DrawPrices sets earlier in the paint pass.
            var labelPaint = PRICE_LABELS_PAINT_LAZY.Value;
            labelPaint.Color = lowTextColor;
            var lowText = string.Format("L: {0:N3}", low);
            var lowMeasure = labelPaint.MeasureText(lowText);
            // The box is the text plus 3 units on each side, centred on the point's column. Both
            // edges are then checked against the padding, and the right check wins when the box is
            // wider than the space.
            var lowTextX = lowX - lowMeasure / 2 - 3 * _scale;
            if (lowTextX < Padding.Left * _scale)
            {
                lowTextX = (float)Padding.Left * _scale;
            }
            if (lowTextX + lowMeasure + 6 * _scale > Width * _scale - Padding.Right * _scale)
            {
                lowTextX = ((float)(Width) * _scale - (float)Padding.Right * _scale - lowMeasure - 6 * _scale);
            }

            var placeholderPaint = HIGH_LOW_PLACEHOLDERS_PAINT_LAZY.Value;
            placeholderPaint.Color = lowBackgroundColor;
            // The low box hangs below the point: its top is 5 units under the point, it is 18
            // units tall, and the baseline is 17 units under the point.
            canvas.DrawRect(lowTextX, lowY + 5 * _scale, lowMeasure + 6 * _scale, 18 * _scale, placeholderPaint);
            canvas.DrawText(lowText, new SKPoint(lowTextX + 3 * _scale, lowY + 17 * _scale), labelPaint);


            //Max occurrence nearest middle

            var highI = 0;
            for (int i = 0; i < IndexChart.Count; i++)
            {
                if (IndexChart[i].High > IndexChart[highI].High)
                {
                    highI = i;
                }
                else if (IndexChart[i].High == IndexChart[highI].High)
                {
                    if (Math.Abs(i - middleIndex) < Math.Abs(highI - middleIndex))
                    {
                        highI = i;
                    }
                }
            }

            var high = IndexChart[highI].High;
            ToX(highI, out var highX);
            ToY(high, out var highY);

            SKColor highBackgroundColor;
            SKColor highTextColor;
            if (Index != null)
            {
                if (high > Index.Previous)
                {
                    highBackgroundColor = GAIN_DARK_BACKGROUND_LAZY.Value;
                    highTextColor = GAIN_FOREGROUND_LAZY.Value;
                }
                else if (high < Index.Previous)
                {
                    highBackgroundColor = LOSE_DARK_BACKGROUND_LAZY.Value;
                    highTextColor = LOSE_FOREGROUND_LAZY.Value;
                }
                else
                {
                    highBackgroundColor = UNCHANGED_DARK_BACKGROUND_LAZY.Value;
                    highTextColor = UNCHANGED_FOREGROUND_LAZY.Value;
                }
            }
            else
            {
                highBackgroundColor = GAIN_BACKGROUND_LAZY.Value;
                highTextColor = SKColors.White;
            }

            labelPaint.Color = highTextColor;
            var highText = string.Format("H: {0:N3}", high);
            var highMeasure = labelPaint.MeasureText(highText);
            var highTextX = highX - highMeasure / 2 - 3 * _scale;
            if (highTextX < Padding.Left * _scale)
            {
                highTextX = (float)Padding.Left * _scale;
            }
            if (highTextX + highMeasure + 6 * _scale > Width * _scale - Padding.Right * _scale)
            {
                highTextX = ((float)(Width) * _scale - (float)Padding.Right * _scale - highMeasure - 6 * _scale);
            }

            placeholderPaint.Color = highBackgroundColor;
            // The high box sits above the point, from 23 to 5 units above it, with the baseline 11
            // units above.
            canvas.DrawRect(highTextX, highY - 23 * _scale, highMeasure + 6 * _scale, 18 * _scale, placeholderPaint);
            canvas.DrawText(highText, new SKPoint(highTextX + 3 * _scale, highY - 11 * _scale), labelPaint);
        }

        /// <summary>
        /// Adds a step that grows with the price: 1 below 200, 2 below 500, 5 below 2000, 10 below
        /// 5000, and 25 otherwise. OnPaintSurface uses it only to widen a flat range.
        /// </summary>
        private void IncrementPrice(ref decimal price)
        {
            if (price < 200)
            {
                price++;
            }
            else if (price < 500)
            {
                price += 2;
            }
            else if (price < 2000)
            {
                price += 5;
            }
            else if (price < 5000)
            {
                price += 10;
            }
            else
            {
                price += 25;
            }
        }

        /// <summary>
        /// Finds the grid spacing. It starts from a base step chosen by _minPrice (0.1 below 200, 1
        /// below 2000, 10 below 20000, else 100) and adds that step until one interval spans at
        /// least 20 layout units of height. For a 149 to 151 range over a 220-unit price area on a
        /// 2x surface, 0.1 is 22 pixels, short of 40, so 0.2 (44 pixels) is returned.
        /// </summary>
        private (decimal minPrice, decimal priceInterval) CalculatePriceInterval()
        {
            decimal step;
            if (_minPrice < 200)
            {
                step = 0.1m;
            }
            else if (_minPrice < 2000)
            {
                step = 1;
            }
            else if (_minPrice < 20000)
            {
                step = 10;
            }
            else
            {
                step = 100;
            }

            var priceInterval = step;
            while (true)
            {
                ToY(_minPrice, out var minPriceY);
                ToY(_minPrice + priceInterval, out var stepPriceY);
                float difference = minPriceY - stepPriceY;
                // With no vertical room per step the gap never grows and the loop would not end,
                // so interval 0 tells the callers to draw no grid or labels.
                if (difference == 0)
                {
                    return (_minPrice, 0);
                }
                else if (difference >= 20 * _scale)
                {
                    if (Index != null)
                    {
                        // The start is the first value at or below _minPrice that lies a whole
                        // number of intervals from Index.Previous. With Previous 100.35, min 99.8
                        // and interval 0.3, it is 100.35 - 2 × 0.3 = 99.75. Callers round it up to
                        // a multiple of the interval before drawing.
                        return (Index.Previous - (Math.Ceiling((Index.Previous - _minPrice) / priceInterval) * priceInterval), priceInterval);
                    }
                    return (_minPrice, priceInterval);
                }
                else
                {
                    priceInterval += step;
                }
            }
        }

        /// <summary>
        /// Gives a slot's body edges and centre, with left and right CANDLE_WIDTH_RATIO/2 of a
        /// column on either side of the centre. The span across the full width is then shrunk into
        /// the space between the paddings. With 20 slots over 400 units, no padding and scale 1,
        /// slot 0 runs from 4 to 16 with its centre at 10.
        /// </summary>
        private void ToCandlestickX(int i, out float left, out float middle, out float right)
        {
            left = (i + (0.5f - CANDLE_WIDTH_RATIO / 2)) / _columns * (float)Width * _scale;
            middle = (i + 0.5f) / _columns * (float)Width * _scale;
            right = (i + 0.5f + CANDLE_WIDTH_RATIO / 2) / _columns * (float)Width * _scale;

            left = (float)Padding.Left * _scale + left * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
            middle = (float)Padding.Left * _scale + middle * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
            right = (float)Padding.Left * _scale + right * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
        }

        /// <summary>
        /// Centre of slot i, the same value as ToCandlestickX's middle; with 20 slots over 400
        /// units, slot 19 is at 390.
        /// </summary>
        private void ToX(int i, out float x)
        {
            x = (i + 0.5f) / _columns * (float)Width * _scale;

            x = (float)Padding.Left * _scale + x * (float)(Width - Padding.Right - Padding.Left) / (float)Width;
        }

        /// <summary>
        /// Maps all four prices of a point with the single-price overload.
        /// </summary>
        private void ToY(IndexChartTuple tuple, out float openY, out float highY, out float lowY, out float closeY)
        {
            ToY(tuple.Open, out openY);
            ToY(tuple.High, out highY);
            ToY(tuple.Low, out lowY);
            ToY(tuple.Close, out closeY);
        }

        /// <summary>
        /// Maps _maxPrice to the top padding edge and _minPrice to the bottom of the price area,
        /// which ends VolumeBarsHeight + 40 units above the bottom padding. With Height 300, no
        /// padding and a 40-unit strip, the area is 220 tall: the max maps to 0, the midpoint to
        /// 110 and the min to 220, before _scale. Prices outside the range land outside that band.
        /// </summary>
        private void ToY(decimal price, out float y)
        {
            // A flat range maps to the middle instead of dividing by zero, although OnPaintSurface
            // widens such a range before drawing.
            if (_minPrice == _maxPrice)
            {
                y = (float)Height / 2f * _scale;
            }
            else
            {
                y = (float)(_maxPrice - price) / (float)(_maxPrice - _minPrice) * (float)Height * _scale;
            }
            y = (float)Padding.Top * _scale + y * (float)(Height - Padding.Top - Padding.Bottom - VolumeBarsHeight - 40) / (float)Height;
        }

        /// <summary>
        /// The volume strip sits directly above the bottom padding. _maxVolume maps to its top and
        /// 0 to its bottom: with Height 200, no padding and strip 40, the max is at 160, half is at
        /// 180 and zero is at 200 (before _scale). A series without any volume sits at the bottom.
        /// </summary>
        private void ToVolumeY(decimal volume, out float y)
        {
            y = (float)Height * _scale - (float)Padding.Bottom * _scale - (float)VolumeBarsHeight * _scale + (_maxVolume == 0 ? 1 : (float)(_maxVolume - volume) / (float)_maxVolume) * (float)VolumeBarsHeight * _scale;
        }
    }
}
