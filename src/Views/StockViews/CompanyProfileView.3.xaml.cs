using POST.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Views.StockViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyProfileView : ContentView, IContentView_Stock
    {
        /// <summary>
        /// Builds one management row: position in the left column, name in the right, both bound to
        /// the row's item so the same cell works for every list entry.
        /// </summary>
        private ViewCell CreateManagementCell()
        {
            var grid = new Grid();
            // Two equal star columns split the row width in half.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var positionLabel = new Label
            {
                FontSize = 12,
                FontFamily = (string)FindResource("DINProMedium"),
                TextColor = (Color)FindResource("FieldValueDefaultColor"),
                VerticalOptions = LayoutOptions.Center
            };
            positionLabel.SetBinding(Label.TextProperty, "Jabatan");
            Grid.SetColumn(positionLabel, 0);
            grid.Children.Add(positionLabel);

            var nameLabel = new Label
            {
                FontSize = 12,
                FontFamily = (string)FindResource("DINProMedium"),
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            nameLabel.SetBinding(Label.TextProperty, "Nama");
            Grid.SetColumn(nameLabel, 1);
            grid.Children.Add(nameLabel);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Looks in this view's own resources first, then falls back to the application resources;
        /// the fallback indexer throws if the key is missing there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
