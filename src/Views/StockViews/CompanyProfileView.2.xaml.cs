using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using POST.Models.Auth;
using POST.Utils;

namespace POST.Views.StockViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyProfileView : ContentView, IContentView_Stock
    {
        public CompanyProfileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each row is wrapped in a ViewCell, so the template only suits a ListView or TableView,
        /// not a bare layout.
        /// </summary>
        private DataTemplate CreateOfficerTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Two equal star columns split the row width half and half between position and
                // name.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var positionLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (string)FindResource("DINProMedium"),
                    TextColor = (Color)FindResource("FieldValueDefaultColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                // Bindings resolve against each officer item's "Jabatan" and "Nama" properties, so
                // renaming those breaks display silently.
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
            });
        }

        /// <summary>
        /// Looks up a resource in this view's own dictionary first, then falls back to the
        /// application dictionary. If neither holds the key, the application indexer throws rather
        /// than returning null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
