/*
 * Shows the company profile of one stock: labels for main business, address, sector and
 * sub-sector, plus three lists for shareholders, commissioners and directors. The stock is held in
 * the bindable StockId, which SetStock sets. OnAppearing then clears the view, fetches the profile
 * by stock code from CompanyProfileClient and hands it to Show, which fills every label and list.
 * The list rows use templates built in code in the constructor, and their fonts and colors come
 * from FindResource, which checks this view's resources before the application's.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Models;

namespace POST.Views.StockViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyProfileView : ContentView, IContentView_Stock
    {
        /// <summary>
        /// Stock whose profile is shown; while it is null OnAppearing returns at once and nothing
        /// is fetched.
        /// </summary>
        public StockId? StockId
        {
            get => (StockId?)GetValue(StockIdProperty);
            set => SetValue(StockIdProperty, value);
        }
        /// <summary>
        /// Defaults to null and binds one way, so a binding can supply the stock but the view never
        /// writes a value back to the source.
        /// </summary>
        public static BindableProperty StockIdProperty = BindableProperty.Create("StockId", typeof(StockId?), typeof(CompanyProfileView), null, BindingMode.OneWay, null);

        public CompanyProfileView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because that call creates the list views. Each
            // CreateOfficerTemplate call builds a separate template, so the commissioner and
            // director lists do not share one instance.
            ShareholderListView.ItemTemplate = CreateShareholderItemTemplate();
            BocListView.ItemTemplate = CreateOfficerTemplate();
            BodListView.ItemTemplate = CreateOfficerTemplate();
        }

        /// <summary>
        /// Only stores the stock; nothing loads until OnAppearing is called.
        /// </summary>
        public void SetStock(StockId? stockId)
        {
            StockId = stockId;
        }

        public async void OnAppearing()
        {
            if (StockId == null) return;
            // Captured before the await so that the later check can compare the current stock
            // against the one this request was made for.
            var stockId = StockId.Value;
            // Blanks the previous stock's values while the request runs, so they are never shown
            // under a newly selected stock.
            Show(null);
            try
            {
                // If this call throws, the empty catch below swallows the exception and the view
                // stays blank from the earlier Show(null).
                var profile = await CompanyProfileClient.Default.GetCompanyProfileAsync(stockId.Code, CancellationToken.None);
                // A reply for a stock no longer shown is dropped.
                if (StockId == stockId) Show(profile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every value goes through ?., so passing null sets all four labels to null text and all
        /// three item sources to null.
        /// </summary>
        private void Show(CompanyProfile profile)
        {
            lblMainBusiness.Text = profile?.MainBusiness;
            lblAddress.Text = profile?.Address;
            lblSector.Text = profile?.Sector;
            lblSubSector.Text = profile?.SubSector;
            ShareholderListView.ItemsSource = profile?.Shareholders;
            BocListView.ItemsSource = profile?.Commissioners;
            BodListView.ItemsSource = profile?.Directors;
        }

        public void OnDisappearing()
        {
        }

        private void BuyButton_Clicked(object sender, EventArgs e) => OrderBookView.OpenOrderDialog(Navigation, OrderAction.Buy, StockId, null);

        private void SellButton_Clicked(object sender, EventArgs e) => OrderBookView.OpenOrderDialog(Navigation, OrderAction.Sell, StockId, null);

        private DataTemplate CreateShareholderItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The description fills the remaining width, and the percentage gets a fixed
                // 56-unit column with its text aligned to the end.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });

                var descriptionLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (OnPlatform<string>)FindResource("DINProMedium"),
                    TextColor = (Color)FindResource("FieldValueDefaultColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                // Binds by property name on each row's item, so the bound item type must expose a
                // property with exactly this name.
                descriptionLabel.SetBinding(Label.TextProperty, "Deskripsi");
                Grid.SetColumn(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var percentageLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (OnPlatform<string>)FindResource("DINProMedium"),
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

        private DataTemplate CreateOfficerTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Two equal star columns split each row in half, with the position text on the
                // left and the name aligned to the end on the right.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var positionLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (OnPlatform<string>)FindResource("DINProMedium"),
                    TextColor = (Color)FindResource("FieldValueDefaultColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                positionLabel.SetBinding(Label.TextProperty, "Jabatan");
                Grid.SetColumn(positionLabel, 0);
                grid.Children.Add(positionLabel);

                var nameLabel = new Label
                {
                    FontSize = 12,
                    FontFamily = (OnPlatform<string>)FindResource("DINProMedium"),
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

        private object FindResource(string key)
        {
            object value;
            // The view's own resources are searched first, so a local entry overrides an
            // application-wide entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // Null is returned when neither dictionary holds the key.
            return null;
        }
    }
}
