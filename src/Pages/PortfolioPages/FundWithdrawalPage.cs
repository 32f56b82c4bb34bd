/*
 * Builds a form that requests a cash withdrawal from the selected broker account to its linked
 * bank account. The controls are created in code in a two-column grid, and the request date picker
 * offers the next five weekdays. While the page is visible, it subscribes to the session store so
 * that each change of account reloads the bank details into labels and the bankAccount field.
 * Execute checks the input and that field, then opens a confirmation popup that is given this
 * page.
 */
using POST.DataSources.AthenaMessages.Responses;
using POST.Dialogs;
using POST.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace POST.Pages.PortfolioPages
{
    public partial class FundWithdrawalPage : ContentPage
    {
        private ToolbarItem BtnRefresh;
        private Grid grdFundWithdrawal;
        private Entry entryPin;
        private Picker pickerRequestDate;
        private Editor txtAmount, txtInWords;
        private Label lblAccountId, lblBankAccountHolderName, lblBankAccountNumber, lblBankName, lblAccountHolder, lblBankAccount, lblNotice;
        private Button btnExecute;
        private List<DateTime> lstRequestDate = new List<DateTime>();
        private BankAccount bankAccount;
        private IDisposable sessionObserver;

        public FundWithdrawalPage()
        {
            // This must run first, because it creates the grid and the other controls that the
            // lines below use. Only lblAccountId is created outside it.
            InitializeComponent();

            lblAccountId = CreateFieldValueLabel();
            AddToGrid(lblAccountId, 0, 1);

            // The next five working days, today first.
            for (var date = DateTime.Today; lstRequestDate.Count < 5; date = date.AddDays(1))
            {
                // Only the day of the week is checked. Started on a Friday, the loop yields Fri,
                // Mon, Tue, Wed and Thu, then stops at five.
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                    lstRequestDate.Add(date);
            }
            // The picker shows formatted strings, and its SelectedIndex is later mapped back to
            // lstRequestDate by position, so both lists must keep the same order.
            pickerRequestDate.ItemsSource = lstRequestDate.Select(date => date.ToString("ddd, dd MMM yyyy")).ToList();

            lblNotice.Text = "The amount is paid to the bank account above and may not exceed the account's withdrawable cash.";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads again whenever another account is chosen.
            sessionObserver = Store.AthenaSession.Subscribe(athenaSession => RefreshPageAsync(false));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            sessionObserver?.Dispose();
        }

        public async void RefreshPageAsync(bool showMessage = true)
        {
            var athenaSession = Store.AthenaSession.GetState();
            lblAccountId.Text = athenaSession?.BrokerAccountId;
            // The name comes from the trading account with the same broker account ID. It is null
            // if there is no match or no list.
            lblBankAccountHolderName.Text = Store.TradingAccounts.GetState()?.FirstOrDefault(account => account.BrokerAccountId == athenaSession?.BrokerAccountId)?.CustomerName;
            // With no account selected, bankAccount is cleared as well, so Execute refuses to
            // proceed.
            if (athenaSession?.BrokerAccountId == null)
            {
                bankAccount = null;
                lblBankAccountNumber.Text = lblBankName.Text = lblAccountHolder.Text = lblBankAccount.Text = null;
                return;
            }

            try
            {
                // The request is cancelled after ten seconds. A timeout or any error goes to the
                // catch, and bankAccount and the bank labels keep their previous values.
                bankAccount = await athenaSession.Client.GetBankAccountAsync(athenaSession.BrokerAccountId, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                lblBankAccountNumber.Text = bankAccount.RdnAccountNumber;
                lblBankName.Text = bankAccount.BankName;
                lblAccountHolder.Text = bankAccount.BankAccountHolderName;
                lblBankAccount.Text = bankAccount.BankAccountNumber;

                if (showMessage)
                    DependencyService.Get<Services.IToastMessage>().Show("Bank Account Loaded.");
            }
            catch
            {
                DependencyService.Get<Services.IToastMessage>().Show("Request failed.");
            }
        }

        void BtnRefresh_Clicked(object sender, EventArgs e)
        {
            RefreshPageAsync();
        }

        async void btnExecute_Clicked(object sender, EventArgs e)
        {
            // The checks run in this order, and the first one that fails shows its toast and
            // stops.
            if (!PIN.IsValid(entryPin.Text ?? ""))
            {
                DependencyService.Get<Services.IToastMessage>().Show("Input 6 Digit PIN!");
                return;
            }
            // The amount must parse as a decimal and be above zero, so "0", "-5" or empty text are
            // rejected.
            if (!decimal.TryParse(txtAmount.Text, out decimal amount) || amount <= 0)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Input Amount!");
                return;
            }
            if (pickerRequestDate.SelectedIndex == -1)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Select Request Date!");
                return;
            }
            if (bankAccount == null)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Bank Account not loaded!");
                return;
            }

            // The picker index selects the DateTime, not the shown string.
            await PopupNavigation.Instance.PushAsync(new FundWithdrawalConfirmation(bankAccount, lblAccountId.Text, entryPin.Text, lstRequestDate[pickerRequestDate.SelectedIndex], amount, txtInWords.Text, this));
        }

        /// <summary>
        /// Clears what the user typed or picked; the account and bank details stay.
        /// </summary>
        public void ClearInput()
        {
            entryPin.Text = "";
            // Setting -1 clears the selection, so Execute asks for a date again.
            pickerRequestDate.SelectedIndex = -1;
            txtAmount.Text = "";
            txtInWords.Text = "";
        }

        /// <summary>
        /// There are ten fixed rows of 36 units and a 98-unit name column. The row numbers passed
        /// below must stay within these rows.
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
                FontFamily = (OnPlatform<string>)FindResource("DINProBold"),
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
                FontFamily = (OnPlatform<string>)FindResource("DINProBold"),
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            AddToGrid(pickerRequestDate, 4, 1);

            AddFieldName("Amount", 5);
            txtAmount = new Editor
            {
                FontFamily = (OnPlatform<string>)FindResource("DINProBold"),
                FontSize = 15d,
                Keyboard = Keyboard.Numeric,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
            AddToGrid(txtAmount, 5, 1);

            AddFieldName("In Words", 6);
            txtInWords = new Editor
            {
                Placeholder = "Input Amound in Words",
                FontFamily = (OnPlatform<string>)FindResource("DINProBold"),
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
                FontFamily = (OnPlatform<string>)FindResource("DINProRegular"),
                IsTabStop = false
            };
            btnExecute.Clicked += btnExecute_Clicked;
            stackLayout.Children.Add(btnExecute);

            lblNotice = new Label
            {
                Margin = new Thickness(5d),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontFamily = (OnPlatform<string>)FindResource("DINProMedium"),
                FontSize = 11d,
                TextColor = (Color)FindResource("FieldNameColor")
            };
            stackLayout.Children.Add(lblNotice);

            scrollView.Content = stackLayout;
            Content = scrollView;
        }

        private static object FindResource(string key)
        {
            // Reads the application-wide resource dictionary, and callers cast the result to the
            // type they expect.
            return Application.Current.Resources[key];
        }

        private void AddFieldName(string text, int row)
        {
            var label = new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)FindResource("DINProMedium"),
                FontSize = 13d,
                TextColor = (Color)FindResource("FieldNameColor")
            };
            // Field names go in column 0, and their values go in column 1.
            AddToGrid(label, row, 0);
        }

        private static Label CreateFieldValueLabel()
        {
            return new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)FindResource("DINProBold"),
                FontSize = 15d,
                TextColor = (Color)FindResource("FieldValueDefaultColor")
            };
        }

        private void AddToGrid(View view, int row, int column)
        {
            // The row and column are set on the view before it is added to the grid.
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grdFundWithdrawal.Children.Add(view);
        }
    }
}
