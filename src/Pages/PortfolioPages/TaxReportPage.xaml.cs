/*
 * Lets the user pick a trading account, a report type and a year, then request a tax report
 * through a confirmation popup. Each time the page appears it builds the account picker in code,
 * places it in the grid and starts loading accounts from the session client. A change of account
 * fills the email and name labels from the loaded accounts. The execute handler validates the
 * choices, builds a TaxReportMessageReq and pushes a dialog that gets this page.
 * UpdateAccountAsync writes to the picker, so it can only run after OnAppearing has created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using POST.Constants;
using POST.DataSources.AthenaMessages;
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.TaxReportMessages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.PortfolioPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxReportPage : ContentPage
    {
        /// <summary>
        /// Set at the start of each refresh so a cancellation can be checked against the full
        /// 10-second timeout.
        /// </summary>
        private DateTime lastRefresh = DateTime.Now;
        private List<int> lstYear = new List<int>();
        private List<string> lstAccountId = new List<string>();
        private List<string> lstReportType = new List<string>();
        private Picker pickerAccountId;
        /// <summary>
        /// Kept in the same order as lstAccountId, so a picker index is also an index into this
        /// array.
        /// </summary>
        TradingAccount[] tradingAccounts;
        public TaxReportPage()
        {
            InitializeComponent();

            lstAccountId = new List<string>();

            int currentYear = DateTime.Now.Year;
            lstYear = new List<int>();
            // If the current year is Y, the list holds Y-1 down to Y-4, and the current year
            // itself is not offered.
            for (int i = 1; i <= 4; i++)
            {
                lstYear.Add(currentYear - i);
            }

            lstReportType = new List<string>();
            // The order matters, because btnExecute_Clicked maps indexes 0 to 3 to request fields.
            lstReportType.Add("Transaction Report (Sell)");
            lstReportType.Add("Transaction Report (Buy)");
            lstReportType.Add("Transaction Report (All)");
            lstReportType.Add("Dividend Report");

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            pickerRequestYear.ItemsSource = lstYear;
            pickerReportType.ItemsSource = lstReportType;

            // A new picker is made on every appearance, because OnDisappearing removes the old one
            // and sets it to null.
            var pickerAccountIdTmp = new Picker
            {
                TextColor = Colors.FieldValueDefaultColor,
                Title = "Choose Account",
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                
                FontSize = 15,
            };
            pickerAccountIdTmp.SelectedIndexChanged += PickerAccountIdTmp_SelectedIndexChanged;
            pickerAccountId = pickerAccountIdTmp;
            // Placed at column 1, row 0 of gridReport.
            gridReport.Children.Add(pickerAccountIdTmp, 1, 0);

            // With false, a successful load shows no toast, but failures still do.
            RefreshPageAsync(false);
        }

        private void PickerAccountIdTmp_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDetailAccountAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The null check covers a disappear with no picker, for example a second disappear
            // without an appear in between.
            if(pickerAccountId != null)
            {
                gridReport.Children.Remove(pickerAccountId);
                // Unhooked so that the detached picker no longer updates the labels.
                pickerAccountId.SelectedIndexChanged -= PickerAccountIdTmp_SelectedIndexChanged;
                pickerAccountId = null;
            }
            
        }

        /// <summary>
        /// Returns a status code that RefreshPageAsync turns into a toast: 1 loaded, 2 null answer,
        /// 3 cancelled, 4 any other exception.
        /// </summary>
        private async Task<int> UpdateAccountAsync()
        {
            try
            {
                
                // The token source times out after 10 seconds; a timeout surfaces as
                // OperationCanceledException and maps to result 3.
                // A null answer keeps the accounts already shown, which the picker still lists.
                var accounts = await Store.AthenaSession.GetState().Client.GetTradingAccountsAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                if (accounts != null)
                {
                    tradingAccounts = accounts;
                    // A new list, so the picker takes the new items rather than keeping the old.
                    lstAccountId = new List<string>();

                    // The shared store gets the same accounts that this page shows.
                    Store.TradingAccounts.SetTradingAccounts(tradingAccounts.ToList());

                    for (var i = 0; i < tradingAccounts.Count(); i++)
                    {
                        // A null id becomes an empty string, so each account still has one picker
                        // entry and the indexes stay aligned.
                        lstAccountId.Add(tradingAccounts[i].BrokerAccountId ?? "");
                    }

                    pickerAccountId.ItemsSource = lstAccountId;
                    // Setting the index raises SelectedIndexChanged when the value changes, and
                    // that handler fills the labels.
                    if(lstAccountId.Count > 0)
                        pickerAccountId.SelectedIndex = 0;

                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            catch (OperationCanceledException)
            {
                return  3;
            }
            catch
            {
                return 4;
            }
        }

        private void UpdateDetailAccountAsync()
        {
            // Clears each label when no accounts are loaded, nothing is selected or the value is
            // empty. The selected index must be valid in tradingAccounts.
            if (tradingAccounts != null && pickerAccountId.SelectedIndex >= 0 && !string.IsNullOrEmpty(tradingAccounts[pickerAccountId.SelectedIndex].Email))
                lblRegEmail.Text = tradingAccounts[pickerAccountId.SelectedIndex].Email;
            else
                lblRegEmail.Text = "";

            if (tradingAccounts != null && pickerAccountId.SelectedIndex >= 0 && !string.IsNullOrEmpty(tradingAccounts[pickerAccountId.SelectedIndex].CustomerName))
                lblName.Text = tradingAccounts[pickerAccountId.SelectedIndex].CustomerName;
            else
                lblName.Text = "";

        }

        async void btnExecute_Clicked(System.Object sender, System.EventArgs e)
        {
            if (pickerAccountId.SelectedIndex == -1)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Select Account ID!");
                return;
            }
            if (pickerReportType.SelectedIndex == -1)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Select Report Type!");
                return;
            }
            // The email label is filled only by UpdateDetailAccountAsync, so an account with no
            // email cannot go on.
            if (string.IsNullOrEmpty(lblRegEmail.Text))
            {
                DependencyService.Get<Services.IToastMessage>().Show("No Email Registered for this account! Call Customer Care for further information.");
                return;
            }
            if (pickerRequestYear.SelectedIndex == -1)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Select Year!");
                return;
            }

            TaxReportMessageReq req = new TaxReportMessageReq();

            // The picker's ItemsSource is lstYear, so the selected index gives the year directly.
            req.ReportYear = lstYear[pickerRequestYear.SelectedIndex];

            // Indexes 0 to 2 send ReportType 0 with OrderType 'S', 'B' or 'A'. Index 3 sends
            // ReportType 1 and leaves OrderType unset.
            if (pickerReportType.SelectedIndex == 0)
            {
                req.ReportType = 0;
                req.OrderType = 'S';
            }
            else if(pickerReportType.SelectedIndex == 1)
            {
                req.ReportType = 0;
                req.OrderType = 'B';
            }
            else if (pickerReportType.SelectedIndex == 2)
            {
                req.ReportType = 0;
                req.OrderType = 'A';
            }
            else if (pickerReportType.SelectedIndex == 3)
            {
                req.ReportType = 1;
            }

            // The broker id must parse as an int. For example, "12345" becomes 12345, while a
            // non-numeric or empty id stops with a toast.
            if (int.TryParse(tradingAccounts[pickerAccountId.SelectedIndex].BrokerAccountId, out int id))
            {
                req.CustomerNo = id;
            }
            else
            {
                DependencyService.Get<Services.IToastMessage>().Show("Invalid Account Id!");
                return;
            }

            Dialogs.TaxReportRequestConfirmation dialog = new Dialogs.TaxReportRequestConfirmation(req, this, tradingAccounts[pickerAccountId.SelectedIndex].Email, tradingAccounts[pickerAccountId.SelectedIndex].CustomerName);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(dialog);
        }

        /// <summary>
        /// Resets the year and report type but keeps the chosen account.
        /// </summary>
        public void ClearInput()
        {
            pickerRequestYear.SelectedIndex = -1;
            pickerReportType.SelectedIndex = -1;
        }

        /// <summary>
        /// As async void, callers cannot await it. Exceptions from the call are already turned into
        /// codes by UpdateAccountAsync.
        /// </summary>
        public async void RefreshPageAsync(bool showMessage = true)
        {
            lastRefresh = DateTime.Now;
            var result = await UpdateAccountAsync();
            if (result == 1)
            {
                if (showMessage)
                    DependencyService.Get<Services.IToastMessage>().Show("Account ID Loaded.");
                    
            }
            else if (result == 2)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Null Data.");
            }
            else if (result == 3)
            {
                // Shows the timeout toast only when at least 10 seconds have passed since
                // lastRefresh. A cancellation after, for example, 4 seconds shows nothing.
                if (DateTime.Now.CompareTo(lastRefresh.AddSeconds(10)) >= 0)
                    DependencyService.Get<Services.IToastMessage>().Show("Request timeout.");
            }
            else if (result == 4)
            {
                DependencyService.Get<Services.IToastMessage>().Show("Request failed.");
            }

        }

        void BtnRefresh_Clicked(System.Object sender, System.EventArgs e)
        {
            // Uses the default showMessage of true, so a manual refresh also shows the success
            // toast.
            RefreshPageAsync();
        }
    }
}
