namespace POST.Pages.OrdersPages {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using POST.Controls;
    
    
    public partial class OrderListPage : global::Xamarin.Forms.ContentPage {
        /// <summary>
        /// Builds the page in code; each 95 offset matches the row-header column width.
        /// </summary>
        private void InitializeComponent() {
            ResourceDictionary appResources = Application.Current.Resources;

            BackgroundColor = (Color)appResources["PageBackgroundColor"];

            Style HeaderLabelStyle = new Style(typeof(Label));
            HeaderLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            HeaderLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            HeaderLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["AccentColor"] });
            HeaderLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            HeaderLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["DINProMedium"] });
            Resources.Add("HeaderLabelStyle", HeaderLabelStyle);

            Style FieldName = new Style(typeof(KernedLabel));
            FieldName.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            FieldName.Setters.Add(new Setter { Property = KernedLabel.LetterSpacingProperty, Value = 0.04f });
            FieldName.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, -5, 0, 10) });
            FieldName.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#707070") });
            FieldName.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 10d });
            FieldName.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["DINProMedium"] });
            Resources.Add("FieldName", FieldName);

            Style FieldValue = new Style(typeof(KernedLabel));
            FieldValue.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            FieldValue.Setters.Add(new Setter { Property = KernedLabel.LetterSpacingProperty, Value = 0.04f });
            FieldValue.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["FieldValueDefaultColor"] });
            FieldValue.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            FieldValue.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["DINProBold"] });
            Resources.Add("FieldValue", FieldValue);

            GridMain = new Grid();

            Grid contentGrid = new Grid { RowSpacing = 0 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            Grid tableContainer = new Grid {
                RowSpacing = 0,
                Margin = new Thickness(0, 5, 5, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(tableContainer, 0);
            tableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            tableContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            fixedGrid = new Grid { BackgroundColor = (Color)appResources["PageBackgroundColor"] };
            Grid.SetRow(fixedGrid, 0);
            Grid.SetColumn(fixedGrid, 0);
            tableContainer.Children.Add(fixedGrid);

            verticalScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                Orientation = ScrollOrientation.Vertical
            };
            Grid.SetRow(verticalScrollView, 1);
            Grid.SetColumn(verticalScrollView, 0);
            Grid.SetRowSpan(verticalScrollView, 2);

            tableGrid = new Grid();
            tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
            tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            horizontalScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal
            };
            Grid.SetRow(horizontalScrollView, 0);
            Grid.SetColumn(horizontalScrollView, 0);
            Grid.SetColumnSpan(horizontalScrollView, 2);

            columnsGrid = new Grid { Margin = new Thickness(95, 0, 0, 0) };
            horizontalScrollView.Content = columnsGrid;
            tableGrid.Children.Add(horizontalScrollView);

            RowHeaders = new Grid { BackgroundColor = (Color)appResources["PageBackgroundColor"] };
            Grid.SetRow(RowHeaders, 0);
            Grid.SetColumn(RowHeaders, 0);
            tableGrid.Children.Add(RowHeaders);

            verticalScrollView.Content = tableGrid;
            tableContainer.Children.Add(verticalScrollView);

            headerScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(95, 0, 0, 0),
                InputTransparent = false
            };
            Grid.SetRow(headerScrollView, 0);
            Grid.SetColumn(headerScrollView, 0);
            headerGrid = new Grid();
            headerScrollView.Content = headerGrid;
            tableContainer.Children.Add(headerScrollView);

            contentGrid.Children.Add(tableContainer);

            Grid bottomLabelGrid = new Grid {
                Padding = new Thickness(0, 8, 8, 0),
                BackgroundColor = (Color)appResources["PrimaryColor"]
            };
            Grid.SetRow(bottomLabelGrid, 1);
            bottomLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomLabelGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bottomLabelGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            lblBuy = new KernedLabel { Style = FieldValue };
            Grid.SetRow(lblBuy, 0);
            Grid.SetColumn(lblBuy, 0);
            bottomLabelGrid.Children.Add(lblBuy);

            KernedLabel buyCaption = new KernedLabel { Text = "BUY", Style = FieldName };
            Grid.SetRow(buyCaption, 1);
            Grid.SetColumn(buyCaption, 0);
            bottomLabelGrid.Children.Add(buyCaption);

            lblSell = new KernedLabel { Style = FieldValue };
            Grid.SetRow(lblSell, 0);
            Grid.SetColumn(lblSell, 1);
            bottomLabelGrid.Children.Add(lblSell);

            KernedLabel sellCaption = new KernedLabel { Text = "SELL", Style = FieldName };
            Grid.SetRow(sellCaption, 1);
            Grid.SetColumn(sellCaption, 1);
            bottomLabelGrid.Children.Add(sellCaption);

            lblNet = new KernedLabel { Style = FieldValue };
            Grid.SetRow(lblNet, 0);
            Grid.SetColumn(lblNet, 2);
            bottomLabelGrid.Children.Add(lblNet);

            KernedLabel netCaption = new KernedLabel { Text = "NET", Style = FieldName };
            Grid.SetRow(netCaption, 1);
            Grid.SetColumn(netCaption, 2);
            bottomLabelGrid.Children.Add(netCaption);

            contentGrid.Children.Add(bottomLabelGrid);

            Grid bottomButtonGrid = new Grid { Padding = new Thickness(4, 0, 4, 4) };
            Grid.SetRow(bottomButtonGrid, 2);
            bottomButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
            bottomButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());

            BuyButton = new Button {
                Text = "BUY",
                FontFamily = (string)appResources["DINProBold"],
                BackgroundColor = (Color)appResources["DangerColor"],
                TextColor = (Color)appResources["FieldValueDefaultColor"]
            };
            Grid.SetColumn(BuyButton, 0);
            BuyButton.Clicked += new System.EventHandler(this.BuyButton_Clicked);
            bottomButtonGrid.Children.Add(BuyButton);

            SellButton = new Button {
                Text = "SELL",
                FontFamily = (string)appResources["DINProBold"],
                BackgroundColor = (Color)appResources["SuccessColor"],
                TextColor = (Color)appResources["FieldValueDefaultColor"]
            };
            Grid.SetColumn(SellButton, 1);
            SellButton.Clicked += new System.EventHandler(this.SellButton_Clicked);
            bottomButtonGrid.Children.Add(SellButton);

            contentGrid.Children.Add(bottomButtonGrid);

            GridMain.Children.Add(contentGrid);
            this.Content = GridMain;
        }
    }
}
