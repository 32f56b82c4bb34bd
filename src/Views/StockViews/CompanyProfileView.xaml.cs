using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using POST.Models;

namespace POST.Views.StockViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyProfileView : ContentView, IContentView_Stock
    {
        public StockId? StockId { get; set; }
        public static BindableProperty StockIdProperty = BindableProperty.Create("StockId", typeof(StockId?), typeof(StockOverviewView), null, BindingMode.OneWay, null);

        public CompanyProfileView()
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates ShareholderListView.
            ShareholderListView.ItemTemplate = CreateShareholderItemTemplate();
        }

        private DataTemplate CreateShareholderItemTemplate()
        {
            // The factory runs once for each cell the list creates, so the resource lookups repeat
            // for every row.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The percentage column is fixed at 56 units and the description takes the
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });

                var descriptionLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (string)FindResource("DINProMedium"),
                    TextColor = (Color)FindResource("FieldValueDefaultColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Deskripsi");
                Grid.SetColumn(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var percentageLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (string)FindResource("DINProMedium"),
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("FieldValueDefaultColor")
                };
                percentageLabel.SetBinding(Label.TextProperty, "Persentase");
                Grid.SetColumn(percentageLabel, 1);
                grid.Children.Add(percentageLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Looks in this view's own resources first, then in the application's, so a local entry
        /// overrides an app-wide one. Returns null when neither has the key.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
