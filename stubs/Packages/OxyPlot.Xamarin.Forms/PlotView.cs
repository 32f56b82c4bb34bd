// Stand-in for the OxyPlot.Xamarin.Forms package: PlotView holds a PlotModel and draws it to PNG for the
// host (OxyPlot.SkiaSharp, no HarfBuzz text shaping: its native library is absent); the Android Init does nothing.
using System.IO;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : global::Xamarin.Forms.View
    {
        public static readonly global::Xamarin.Forms.BindableProperty ModelProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public void SavePng(string path, int width, int height)
        {
            using (var stream = File.Create(path))
                new PngExporter { Width = width, Height = height, UseTextShaping = false }.Export(Model ?? new PlotModel(), stream);
        }
    }
}

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public static class PlotViewRenderer
    {
        public static void Init() { }
    }
}
