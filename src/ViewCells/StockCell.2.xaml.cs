using Xamarin.Forms;
using XLabs.Forms.Behaviors;
using XLabs.Forms.Controls;
using POST.Controls;

namespace POST.ViewCells
{
    public partial class StockCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Builds the row in code; placeholder and data labels share cells, overlaid.
        /// </summary>
        private void InitializeComponent()
        {
            var boldFont = (string)Application.Current.Resources["DINProBold"];
            var mediumFont = (string)Application.Current.Resources["DINProMedium"];
            var regularFont = (string)Application.Current.Resources["DINProRegular"];
            var defaultColor = (Color)Application.Current.Resources["FieldValueDefaultColor"];
            var semiTransparentColor = (Color)Application.Current.Resources["FieldValueDefaultSemiTransparantColor"];

            var gesturesView = new GesturesContentView();
            gesturesView.SetValue(GesturesContentView.ExcludeChildrenProperty, false);
            gesturesView.GestureRecognized += GesturesContentView_GestureRecognized;

            var interests = new GestureCollection();
            var tapInterest = new GestureInterest();
            tapInterest.SetValue(GestureInterest.GestureTypeProperty, GestureType.SingleTap);
            interests.Add(tapInterest);
            var longPressInterest = new GestureInterest();
            longPressInterest.SetValue(GestureInterest.GestureTypeProperty, GestureType.LongPress);
            interests.Add(longPressInterest);
            gesturesView.SetValue(Gestures.InterestsProperty, interests);

            var mainGrid = new Grid
            {
                Margin = new Thickness(13, 4, 4, 4)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

            gridChangeForeground = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(-13, -2, 0, -2),
                WidthRequest = 2
            };
            Grid.SetRow(gridChangeForeground, 0);
            Grid.SetRowSpan(gridChangeForeground, 3);
            Grid.SetColumn(gridChangeForeground, 0);
            mainGrid.Children.Add(gridChangeForeground);

            lblStockCode = new Label
            {
                FontSize = 13,
                FontFamily = boldFont,
                TextColor = defaultColor
            };
            Grid.SetRow(lblStockCode, 0);
            Grid.SetColumn(lblStockCode, 0);
            mainGrid.Children.Add(lblStockCode);

            lblVolNull = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                Text = "Vol: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor
            };
            Grid.SetRow(lblVolNull, 1);
            Grid.SetColumn(lblVolNull, 0);
            mainGrid.Children.Add(lblVolNull);

            lblVolData = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                FontFamily = regularFont
            };
            Grid.SetRow(lblVolData, 1);
            Grid.SetColumn(lblVolData, 0);
            mainGrid.Children.Add(lblVolData);

            lblValNull = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                Text = "Val: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor
            };
            Grid.SetRow(lblValNull, 2);
            Grid.SetColumn(lblValNull, 0);
            mainGrid.Children.Add(lblValNull);

            lblValData = new Label
            {
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 10,
                FontFamily = regularFont
            };
            Grid.SetRow(lblValData, 2);
            Grid.SetColumn(lblValData, 0);
            mainGrid.Children.Add(lblValData);

            ChartIntradaySparkLine = new IntradaySparkLine
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                HeightRequest = 24
            };

            lblSparkLine = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            lblSparkLine.SetBinding(Label.TextProperty, new Binding("LabelText", source: ChartIntradaySparkLine));
            lblSparkLine.SetBinding(Label.TextColorProperty, new Binding("LabelTextColor", source: ChartIntradaySparkLine));
            Grid.SetRow(lblSparkLine, 0);
            Grid.SetColumn(lblSparkLine, 1);
            mainGrid.Children.Add(lblSparkLine);

            Grid.SetRow(ChartIntradaySparkLine, 1);
            Grid.SetRowSpan(ChartIntradaySparkLine, 2);
            Grid.SetColumn(ChartIntradaySparkLine, 1);
            mainGrid.Children.Add(ChartIntradaySparkLine);

            lblOpenNull = new Label
            {
                FontSize = 10,
                Text = "Open: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblOpenNull, 0);
            Grid.SetColumn(lblOpenNull, 2);
            mainGrid.Children.Add(lblOpenNull);

            lblOpenData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblOpenData, 0);
            Grid.SetColumn(lblOpenData, 2);
            mainGrid.Children.Add(lblOpenData);

            lblHighNull = new Label
            {
                FontSize = 10,
                Text = "High: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblHighNull, 1);
            Grid.SetColumn(lblHighNull, 2);
            mainGrid.Children.Add(lblHighNull);

            lblHighData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblHighData, 1);
            Grid.SetColumn(lblHighData, 2);
            mainGrid.Children.Add(lblHighData);

            lblLowNull = new Label
            {
                FontSize = 10,
                Text = "Low: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblLowNull, 2);
            Grid.SetColumn(lblLowNull, 2);
            mainGrid.Children.Add(lblLowNull);

            lblLowData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblLowData, 2);
            Grid.SetColumn(lblLowData, 2);
            mainGrid.Children.Add(lblLowData);

            lblPrev = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(lblPrev, 0);
            Grid.SetColumn(lblPrev, 3);
            mainGrid.Children.Add(lblPrev);

            lblBidNull = new Label
            {
                FontSize = 10,
                Text = "Bid: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblBidNull, 1);
            Grid.SetColumn(lblBidNull, 3);
            mainGrid.Children.Add(lblBidNull);

            lblBidData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblBidData, 1);
            Grid.SetColumn(lblBidData, 3);
            mainGrid.Children.Add(lblBidData);

            lblAskNull = new Label
            {
                FontSize = 10,
                Text = "Ask: -",
                FontFamily = regularFont,
                TextColor = semiTransparentColor,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblAskNull, 2);
            Grid.SetColumn(lblAskNull, 3);
            mainGrid.Children.Add(lblAskNull);

            lblAskData = new Label
            {
                FontSize = 10,
                FontFamily = regularFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblAskData, 2);
            Grid.SetColumn(lblAskData, 3);
            mainGrid.Children.Add(lblAskData);

            var highlightGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(highlightGrid, 3);
            Grid.SetColumn(highlightGrid, 4);

            frameHighlight = new Frame
            {
                IsVisible = false,
                CornerRadius = 3,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            highlightGrid.Children.Add(frameHighlight);
            mainGrid.Children.Add(highlightGrid);

            lblLastOrPrevious = new Label
            {
                FontSize = 13,
                Margin = new Thickness(3, 3, 3, 0),
                FontFamily = boldFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblLastOrPrevious, 0);
            Grid.SetColumn(lblLastOrPrevious, 4);
            mainGrid.Children.Add(lblLastOrPrevious);

            lblChangePercent = new Label
            {
                FontSize = 10,
                Margin = new Thickness(3, 0, 3, 0),
                FontFamily = mediumFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblChangePercent, 1);
            Grid.SetColumn(lblChangePercent, 4);
            mainGrid.Children.Add(lblChangePercent);

            lblChangePoint = new Label
            {
                FontSize = 10,
                Margin = new Thickness(3, 0, 3, 3),
                FontFamily = mediumFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(lblChangePoint, 2);
            Grid.SetColumn(lblChangePoint, 4);
            mainGrid.Children.Add(lblChangePoint);

            gesturesView.Content = mainGrid;
            View = gesturesView;
        }
    }
}
