/*
 * Draws a small intraday price line for one stock. Setting StockCode clears the view and starts an
 * async Refresh. Refresh fetches pooled data and passes it to Show, which stores it in _data, sets
 * the change label and its colour, and asks for a repaint. OnPaintSurface then draws only from
 * _data and LabelTextColor, so the line always uses the label's colour.
 */
using POST.Constants;
using POST.DataSources;
using POST.DataSources.ApiResponses;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace POST.Controls
{
    /// <summary>
    /// Today's ten-minute closes of StockCode (IntradaySparkLineClient) drawn over a dashed
    /// previous-close line; LabelText is the last close's change from the previous close.
    /// </summary>
    public class IntradaySparkLine : SKCanvasView
    {
        /// <summary>
        /// Bindable so a separate label can show the change; the "" and grey defaults match the
        /// empty state Show sets for null data.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(IntradaySparkLine), "");

        public static readonly BindableProperty LabelTextColorProperty =
            BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(IntradaySparkLine), Colors.UndeterminedForeground);

        private string _stockCode;
        /// <summary>
        /// The data last passed to Show; null paints an empty canvas.
        /// </summary>
        private IntradaySparkLineData _data;

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public Color LabelTextColor
        {
            get => (Color)GetValue(LabelTextColorProperty);
            set => SetValue(LabelTextColorProperty, value);
        }

        /// <summary>
        /// Setting another code clears the line and loads that stock's.
        /// </summary>
        public string StockCode
        {
            get => _stockCode;
            set
            {
                _stockCode = value;
                // Clearing first stops the old stock's line and label from showing while the new
                // one loads.
                Show(null);
                Refresh();
            }
        }

        public async void Refresh()
        {
            // Copied to a local so the await below can be checked against a StockCode that changed
            // in the meantime; a null code leaves the view cleared.
            var stockCode = _stockCode;
            if (stockCode == null) return;
            var data = await IntradaySparkLineClient.Default.GetSparkLinePooledAsync(stockCode, CancellationToken.None);
            // A recycled cell may have moved on to another stock meanwhile.
            if (stockCode == _stockCode) Show(data);
        }

        private void Show(IntradaySparkLineData data)
        {
            _data = data;
            // The last non-null slot; a null Closes array or one with only nulls gives null here.
            var last = data?.Closes?.LastOrDefault(close => close != null);
            // A zero Previous would divide by zero below, so it is treated like having no close.
            if (last == null || data.Previous == 0)
            {
                LabelText = "";
                LabelTextColor = Colors.UndeterminedForeground;
            }
            else
            {
                // E.g. Previous 1000 and last 1025 give 25 / 1000 * 100 = 2.5, shown as "+2.50%";
                // the three format sections cover positive, negative and zero.
                LabelText = ((last.Value - data.Previous) / data.Previous * 100).ToString("+0.00\\%;-0.00\\%;0.00\\%");
                // The colour compares raw prices, not the rounded percentage.
                LabelTextColor = last > data.Previous ? Colors.GainForeground : last < data.Previous ? Colors.LoseForeground : Colors.UnchangedForeground;
            }
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            // Each close keeps its slot index so X spaces points by time; null slots are dropped
            // and the line joins across them.
            var closes = _data?.Closes?.Select((close, i) => (close, i)).Where(p => p.close != null).ToList();
            if (closes == null || closes.Count == 0) return;

            float width = e.Info.Width, height = e.Info.Height;
            decimal min = closes.Min(p => p.close.Value), max = closes.Max(p => p.close.Value);
            // A positive Previous widens the range so the dashed line stays inside the canvas.
            if (_data.Previous > 0)
            {
                if (_data.Previous < min) min = _data.Previous;
                if (_data.Previous > max) max = _data.Previous;
            }
            // X spreads the whole Closes array across the width, so slots not yet traded leave the
            // right side empty. E.g. 4 slots on a width of 301 give 0, 100, 200, 300; a single
            // slot sits at the centre.
            float X(int i) => _data.Closes.Length > 1 ? i * (width - 1) / (_data.Closes.Length - 1) : width / 2;
            // The highest price maps to y 1 and the lowest to height - 1, leaving a one-pixel
            // margin. E.g. height 42, range 100–110, price 105 gives 0.5 * 40 + 1 = 21. A flat
            // range is drawn at mid-height.
            float Y(decimal price) => max == min ? height / 2 : (float)((max - price) / (max - min)) * (height - 2) + 1;

            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeWidth = 1, Color = new SKColor(0x55, 0x55, 0x55) })
            using (var path = new SKPath())
            {
                if (_data.Previous > 0)
                {
                    // Dashes of 2 on and 2 off; the effect is cleared afterwards so the price line
                    // is solid.
                    paint.PathEffect = SKPathEffect.CreateDash(new float[] { 2, 2 }, 0);
                    canvas.DrawLine(0, Y(_data.Previous), width, Y(_data.Previous), paint);
                    paint.PathEffect = null;
                }
                path.MoveTo(X(closes[0].i), Y(closes[0].close.Value));
                foreach (var (close, i) in closes.Skip(1))
                    path.LineTo(X(i), Y(close.Value));
                paint.Color = LabelTextColor.ToSKColor();
                paint.StrokeWidth = 1.5f;
                canvas.DrawPath(path, paint);
            }
        }
    }
}
