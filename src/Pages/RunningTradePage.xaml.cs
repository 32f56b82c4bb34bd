/*
 * Builds a stock running-trade page in code and hands its lifecycle and button events to a
 * RunningTradePageContext. The title view shows a stock code, the last price split into whole and
 * decimal labels, and the change in points and percent. The body is a four-row grid: a filter
 * picker with an edit button, column headers, a star-height row, and buy and sell buttons. Store
 * is only assigned in OnAppearing, so every forwarding method needs the page to have appeared
 * first.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using POST.ViewCells;
using Rg.Plugins.Popup.Services;
using Redux;

namespace POST.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunningTradePage : ContentPage
    {
        public RunningTradePageContext Store { get; set; }
        public const string RunningTradeGroup = "RunningTradeGroup";

        private Label StockCodeLabel;
        private Label FlooredLastLabel;
        private Label LastDecimalLabel;
        private Label StockChangeGlyphLabel;
        private Label StockChangePointLabel;
        private Label StockChangePercentLabel;
        private Grid grdRunningTrade;
        private Grid grdPicker;
        private Button EditFilterGroupButton;
        private ColumnDefinition Column0;
        private ColumnDefinition Column1;
        private ColumnDefinition Column2;
        private ColumnDefinition Column3;
        private ColumnDefinition Column4;
        private ColumnDefinition Column5;
        private ColumnDefinition Column6;
        private ColumnDefinition Column7;
        private Label Header0;
        private Label Header1;
        private Label Header2;
        private Label Header3;
        private Label Header4;
        private Label Header5;
        private Label Header6;
        private Label Header7;
        private Button BuyButton;
        private Button SellButton;

        private class ClientState
        {
        }

        public RunningTradePage()
        {
            InitializeComponent();

            // These widths replace the ones set in InitializeComponent, which must run first
            // because it creates the ColumnDefinition objects. All eight columns become
            // proportional: the stars total 4.4, so TIME gets 0.4/4.4, about 9% of the width.
            Column0.Width = new GridLength(0.4, GridUnitType.Star);
            Column1.Width = new GridLength(1.1, GridUnitType.Star);
            Column2.Width = new GridLength(0.6, GridUnitType.Star);
            Column3.Width = new GridLength(0.6, GridUnitType.Star);
            Column4.Width = new GridLength(0.6, GridUnitType.Star);
            Column5.Width = new GridLength(0.5, GridUnitType.Star);
            Column6.Width = new GridLength(0.3, GridUnitType.Star);
            Column7.Width = new GridLength(0.3, GridUnitType.Star);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance builds a fresh context that replaces the previous one.
            // OnPageAppearing runs before the popup check.
            Store = new RunningTradePageContext(this);
            Store.OnPageAppearing();

            // Pops the top popup without animation; the returned task is not awaited.
            if (Store.HasPopUpPages())
                PopupNavigation.Instance.PopAsync(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Store.OnPageDisappearing();
        }

        /// <summary>
        /// Page resources are checked before application resources. A key missing from both throws,
        /// because the application lookup uses the indexer. An OnPlatform&lt;string&gt; is
        /// converted to its value for the current platform.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            value = Application.Current.Resources[key];
            return value is OnPlatform<string> font ? (string)font : value;
        }

        private void InitializeComponent()
        {
            BackgroundColor = (Color)GetResource("PageBackgroundColor");

            Style headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("AccentColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = GetResource("DINProMedium") });
            Resources.Add("HeaderLabelStyle", headerLabelStyle);

            //Title view
            StackLayout stkHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0d), Padding = new Thickness(0d) };

            StockCodeLabel = new Label();
            StockCodeLabel.StyleId = "StockCodeLabel";
            StockCodeLabel.Text = "COMPOSITE";
            StockCodeLabel.FontFamily = (string)GetResource("DINProMedium");
            StockCodeLabel.FontSize = 14;
            StockCodeLabel.HorizontalOptions = LayoutOptions.Start;
            StockCodeLabel.HorizontalTextAlignment = TextAlignment.Start;
            StockCodeLabel.VerticalOptions = LayoutOptions.Center;
            StockCodeLabel.TextColor = (Color)GetResource("TitleViewDefaultColor");
            stkHeader.Children.Add(StockCodeLabel);

            StackLayout stkLast = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
            FlooredLastLabel = new Label();
            FlooredLastLabel.StyleId = "FlooredLastLabel";
            FlooredLastLabel.FontSize = 14;
            FlooredLastLabel.FontFamily = (string)GetResource("DINProBold");
            FlooredLastLabel.VerticalOptions = LayoutOptions.Center;
            FlooredLastLabel.HorizontalOptions = LayoutOptions.Start;
            FlooredLastLabel.HorizontalTextAlignment = TextAlignment.Start;
            FlooredLastLabel.TextColor = (Color)GetResource("FieldValueDefaultColor");
            stkLast.Children.Add(FlooredLastLabel);
            LastDecimalLabel = new Label();
            LastDecimalLabel.StyleId = "LastDecimalLabel";
            LastDecimalLabel.FontSize = 9;
            LastDecimalLabel.FontFamily = (string)GetResource("DINProBold");
            LastDecimalLabel.TextColor = new Color(0.8156862854957581, 0.8156862854957581, 0.8156862854957581, 1.0);
            LastDecimalLabel.VerticalOptions = LayoutOptions.Center;
            LastDecimalLabel.HorizontalOptions = LayoutOptions.Start;
            LastDecimalLabel.HorizontalTextAlignment = TextAlignment.Start;
            LastDecimalLabel.Margin = new Thickness(-5.0, 0.0, 0.0, -4.0);
            stkLast.Children.Add(LastDecimalLabel);
            stkHeader.Children.Add(stkLast);

            Grid grdChange = new Grid { RowSpacing = 0d };
            grdChange.RowDefinitions.Add(new RowDefinition());
            grdChange.RowDefinitions.Add(new RowDefinition());

            StackLayout stkChangePoint = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.End };
            Grid.SetRow(stkChangePoint, 0);

            Grid grdGlyph = new Grid();

            Label lblChangeGlyph = new Label();
            lblChangeGlyph.FontFamily = (string)GetResource("FontAwesomeProSolid");
            lblChangeGlyph.FontSize = 14;
            lblChangeGlyph.TextColor = new Color(1.0, 1.0, 1.0, 0.09019608050584793);
            lblChangeGlyph.Text = "\uf0dc";
            lblChangeGlyph.VerticalOptions = LayoutOptions.End;
            lblChangeGlyph.HorizontalOptions = LayoutOptions.End;
            grdGlyph.Children.Add(lblChangeGlyph);

            StockChangeGlyphLabel = new Label();
            StockChangeGlyphLabel.StyleId = "StockChangeGlyphLabel";
            StockChangeGlyphLabel.FontFamily = (string)GetResource("FontAwesomeProSolid");
            StockChangeGlyphLabel.FontSize = 14;
            StockChangeGlyphLabel.VerticalOptions = LayoutOptions.End;
            StockChangeGlyphLabel.HorizontalOptions = LayoutOptions.End;
            grdGlyph.Children.Add(StockChangeGlyphLabel);
            stkChangePoint.Children.Add(grdGlyph);

            StockChangePointLabel = new Label();
            StockChangePointLabel.StyleId = "StockChangePointLabel";
            StockChangePointLabel.FontFamily = (string)GetResource("DINProBold");
            StockChangePointLabel.FontSize = 11;
            StockChangePointLabel.VerticalOptions = LayoutOptions.End;
            StockChangePointLabel.HorizontalOptions = LayoutOptions.End;
            stkChangePoint.Children.Add(StockChangePointLabel);

            grdChange.Children.Add(stkChangePoint);

            StockChangePercentLabel = new Label();
            StockChangePercentLabel.StyleId = "StockChangePercentLabel";
            Grid.SetRow(StockChangePercentLabel, 1);
            StockChangePercentLabel.FontFamily = (string)GetResource("DINProBold");
            StockChangePercentLabel.FontSize = 11;
            StockChangePercentLabel.VerticalOptions = LayoutOptions.Start;
            StockChangePercentLabel.HorizontalOptions = LayoutOptions.End;
            grdChange.Children.Add(StockChangePercentLabel);

            stkHeader.Children.Add(grdChange);
            NavigationPage.SetTitleView(this, stkHeader);

            grdRunningTrade = new Grid();
            grdRunningTrade.StyleId = "grdRunningTrade";
            grdRunningTrade.RowSpacing = 0d;
            grdRunningTrade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grdRunningTrade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            grdRunningTrade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grdRunningTrade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            //Header
            StackLayout stkEditButton = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 0, 5, 0) };
            Grid.SetRow(stkEditButton, 0);

            grdPicker = new Grid { StyleId = "grdPicker", Margin = new Thickness(0d), Padding = new Thickness(0d), HorizontalOptions = LayoutOptions.FillAndExpand };
            stkEditButton.Children.Add(grdPicker);

            EditFilterGroupButton = new Button()
            {
                StyleId = "EditFilterGroupButton",
                WidthRequest = 38,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Text = "Edit",
                FontFamily = (string)GetResource("FontAwesomeProLight")
            };
            EditFilterGroupButton.Clicked += EditFilterGroupButton_Clicked;
            stkEditButton.Children.Add(EditFilterGroupButton);
            grdRunningTrade.Children.Add(stkEditButton);

            //Title
            Grid grdTitle = new Grid
            {
                Padding = new Thickness(0d),
                Margin = new Thickness(5, 0, 5, 0),
                ColumnSpacing = 2d,
                RowSpacing = 0d,
            };
            Grid.SetRow(grdTitle, 1);
            Column0 = new ColumnDefinition { Width = new GridLength(60) };
            Column1 = new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) };
            Column2 = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            Column3 = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            Column4 = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            Column5 = new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) };
            Column6 = new ColumnDefinition { Width = new GridLength(30) };
            Column7 = new ColumnDefinition { Width = new GridLength(30) };
            grdTitle.ColumnDefinitions.Add(Column0);
            grdTitle.ColumnDefinitions.Add(Column1);
            grdTitle.ColumnDefinitions.Add(Column2);
            grdTitle.ColumnDefinitions.Add(Column3);
            grdTitle.ColumnDefinitions.Add(Column4);
            grdTitle.ColumnDefinitions.Add(Column5);
            grdTitle.ColumnDefinitions.Add(Column6);
            grdTitle.ColumnDefinitions.Add(Column7);

            Header0 = new Label { StyleId = "Header0", Text = "TIME", Style = headerLabelStyle };
            Grid.SetColumn(Header0, 0);
            grdTitle.Children.Add(Header0);

            Header1 = new Label { StyleId = "Header1", Text = "CODE", Style = headerLabelStyle };
            Grid.SetColumn(Header1, 1);
            grdTitle.Children.Add(Header1);

            Header2 = new Label { StyleId = "Header2", Text = "PRICE", Style = headerLabelStyle, HorizontalOptions = LayoutOptions.End };
            Grid.SetColumn(Header2, 2);
            grdTitle.Children.Add(Header2);

            Header3 = new Label { StyleId = "Header3", Text = "+/-", Style = headerLabelStyle, HorizontalOptions = LayoutOptions.End };
            Grid.SetColumn(Header3, 3);
            grdTitle.Children.Add(Header3);

            Header4 = new Label { StyleId = "Header4", Text = "%", Style = headerLabelStyle, HorizontalOptions = LayoutOptions.End };
            Grid.SetColumn(Header4, 4);
            grdTitle.Children.Add(Header4);

            Header5 = new Label { StyleId = "Header5", Text = "LOT", Style = headerLabelStyle, HorizontalOptions = LayoutOptions.End };
            Grid.SetColumn(Header5, 5);
            grdTitle.Children.Add(Header5);

            Header6 = new Label { StyleId = "Header6", Text = "BUY", Style = headerLabelStyle, HorizontalOptions = LayoutOptions.Center };
            Grid.SetColumn(Header6, 6);
            grdTitle.Children.Add(Header6);

            Header7 = new Label { StyleId = "Header7", Text = "SELL", Style = headerLabelStyle, Margin = new Thickness(0, 0, -5, -2), HorizontalOptions = LayoutOptions.Center };
            Grid.SetColumn(Header7, 7);
            grdTitle.Children.Add(Header7);

            grdRunningTrade.Children.Add(grdTitle);

            Grid grdContent = new Grid
            {
                Padding = new Thickness(4, 0, 4, 4),
            };
            Grid.SetRow(grdContent, 3);
            grdContent.ColumnDefinitions.Add(new ColumnDefinition());
            grdContent.ColumnDefinitions.Add(new ColumnDefinition());

            //Buy
            BuyButton = new Button
            {
                StyleId = "BuyButton",
                Text = "BUY",
                FontFamily = (string)GetResource("DINProBold"),
                BackgroundColor = (Color)GetResource("DangerColor"),
                TextColor = (Color)GetResource("FieldValueDefaultColor"),
            };
            Grid.SetColumn(BuyButton, 0);
            BuyButton.Clicked += BuyButton_Clicked;
            grdContent.Children.Add(BuyButton);

            //Sell
            SellButton = new Button
            {
                StyleId = "SellButton",
                Text = "SELL",
                FontFamily = (string)GetResource("DINProBold"),
                BackgroundColor = (Color)GetResource("SuccessColor"),
                TextColor = (Color)GetResource("FieldValueDefaultColor"),
            };
            Grid.SetColumn(SellButton, 1);
            SellButton.Clicked += SellButton_Clicked;
            grdContent.Children.Add(SellButton);

            grdRunningTrade.Children.Add(grdContent);

            Content = grdRunningTrade;
        }

        /// <summary>
        /// All three button handlers pass the page to the matching Store method.
        /// </summary>
        public void EditFilterGroupButton_Clicked(object sender, EventArgs e)
        {
            Store.EditFilterGroupButton_Clicked(this);
        }

        public void BuyButton_Clicked(object sender, EventArgs e)
        {
            Store.BuyButton_Clicked(this);
        }

        public void SellButton_Clicked(object sender, EventArgs e)
        {
            Store.SellButton_Clicked(this);
        }
    }
}
