using Xamarin.Forms;

namespace POST.Pages.PortfolioPages
{
    public partial class FundWithdrawalPage : ContentPage
    {
        /// <summary>
        /// The grid has exactly ten fixed 36-unit rows, so each field must use a row index from 0
        /// to 9; adding a field means adding a row.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)FindResource("PageBackgroundColor");

            BtnRefresh = new ToolbarItem { Text = "\uF01E" };
            BtnRefresh.Clicked += BtnRefresh_Clicked;
            ToolbarItems.Add(BtnRefresh);

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };

            var stackLayout = new StackLayout
            {
                Margin = new Thickness(5d, 10d, 5d, 5d)
            };

            grdFundWithdrawal = new Grid();
            for (int row = 0; row < 10; row++)
            {
                grdFundWithdrawal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });
            }
            grdFundWithdrawal.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(98) });
            grdFundWithdrawal.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            AddFieldName("Account ID", 0);

            AddFieldName("PIN", 1);
            entryPin = new Entry
            {
                IsPassword = true,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindResource("DINProBold"),
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            AddToGrid(entryPin, 1, 1);

            AddFieldName("Name", 2);
            lblBankAccountHolderName = CreateFieldValueLabel();
            AddToGrid(lblBankAccountHolderName, 2, 1);

            AddFieldName("Investor Account", 3);
            lblBankAccountNumber = CreateFieldValueLabel();
            AddToGrid(lblBankAccountNumber, 3, 1);

            AddFieldName("Request Date", 4);
            pickerRequestDate = new Picker
            {
                Title = "Choose Date",
                FontFamily = (string)FindResource("DINProBold"),
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            AddToGrid(pickerRequestDate, 4, 1);

            AddFieldName("Amount", 5);
            txtAmount = new Editor
            {
                FontFamily = (string)FindResource("DINProBold"),
                FontSize = 15d,
                Keyboard = Keyboard.Numeric,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            AddToGrid(txtAmount, 5, 1);

            AddFieldName("In Words", 6);
            txtInWords = new Editor
            {
                Placeholder = "Input Amound in Words",
                FontFamily = (string)FindResource("DINProBold"),
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            AddToGrid(txtInWords, 6, 1);

            AddFieldName("Bank Name", 7);
            lblBankName = CreateFieldValueLabel();
            AddToGrid(lblBankName, 7, 1);

            AddFieldName("Account Holder", 8);
            lblAccountHolder = CreateFieldValueLabel();
            AddToGrid(lblAccountHolder, 8, 1);

            AddFieldName("Bank Account", 9);
            lblBankAccount = CreateFieldValueLabel();
            AddToGrid(lblBankAccount, 9, 1);

            stackLayout.Children.Add(grdFundWithdrawal);

            btnExecute = new Button
            {
                Margin = new Thickness(10d, 10d, 10d, 0d),
                Padding = new Thickness(0d),
                Text = "Execute",
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor"),
                BackgroundColor = (Color)FindResource("AccentColor"),
                FontFamily = (string)FindResource("DINProRegular"),
                IsTabStop = false
            };
            btnExecute.Clicked += btnExecute_Clicked;
            stackLayout.Children.Add(btnExecute);

            lblNotice = new Label
            {
                Margin = new Thickness(5d),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontFamily = (string)FindResource("DINProMedium"),
                FontSize = 11d,
                TextColor = (Color)FindResource("FieldNameColor")
            };
            stackLayout.Children.Add(lblNotice);

            scrollView.Content = stackLayout;
            Content = scrollView;
        }

        private static object FindResource(string key)
        {
            // Indexing Resources throws if the key is missing, and every caller casts the result
            // to Color or string, so each key used on this page must exist in the application
            // resources with that type.
            return Application.Current.Resources[key];
        }

        private void AddFieldName(string text, int row)
        {
            var label = new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindResource("DINProMedium"),
                FontSize = 13d,
                TextColor = (Color)FindResource("FieldNameColor")
            };
            // Column 0 holds right-aligned captions, and column 1 holds the values.
            AddToGrid(label, row, 0);
        }

        private static Label CreateFieldValueLabel()
        {
            return new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindResource("DINProBold"),
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
        }

        private void AddToGrid(View view, int row, int column)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grdFundWithdrawal.Children.Add(view);
        }
    }
}
