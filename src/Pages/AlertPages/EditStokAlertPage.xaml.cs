/*
 * Lets the user create or edit a price alert for one stock. The constructor fills the labels from
 * the stored RG-market stock and presets the condition and price from the given notice. Save adds
 * a notice and, when editing, deletes the old one afterwards. Delete removes the notice. Both
 * close the page on success and show a toast otherwise.
 */
using POST.DataSources;
using POST.DataSources.AlertMessages.Responses;
using POST.Models;
using POST.Services;
using System;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.AlertPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditStokAlertPage : ContentPage
    {
        readonly string stockCode;
        /// <summary>
        /// Null means a new alert. Only then is the delete button removed, so DeleteButton_Clicked
        /// can rely on notice being set.
        /// </summary>
        readonly Notice notice;

        public EditStokAlertPage()
        {
            InitializeComponent();

            Title = "Edit Alert";
        }

        /// <summary>
        /// An alert of the stock: the notice to edit, or null for a new one. Condition i is noticetype i + 1.
        /// </summary>
        public EditStokAlertPage(string stockCode, Notice notice) : this()
        {
            this.stockCode = stockCode;
            this.notice = notice;
            lblStockCode.Text = stockCode;
            if (Store.StockById.GetState().TryGetValue(new StockId(stockCode, MarketType.RG), out var stock))
            {
                lblStockName.Text = stock.Name;
                lblLastPrice.Text = $"Last {stock.LastOrPrevious:N0}";
            }
            pickerCondition.ItemsSource = new[] { "Price >=", "Price <=" };
            // A noticetype of "2" selects index 1 ("Price <="). Any other value, or no notice,
            // selects index 0.
            pickerCondition.SelectedIndex = notice?.noticetype == "2" ? 1 : 0;
            // Formats the price with the invariant culture, so 1500.5 shows as "1500.5" and 1500
            // shows as "1500". With no notice, the text stays null.
            txtPriceCondition.Text = notice?.price.ToString("0.##", CultureInfo.InvariantCulture);
            if (notice == null)
                ToolbarItems.Remove(DeleteButton);
        }

        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only an exact "true" reply counts as deleted. A thrown exception, including a
                // timeout after 10 seconds, reaches the toast below.
                if (await AlertClient.Default.DeleteNoticeAsync(Store.AthenaSession.GetState().UserId, notice.noticeid, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token) == "true")
                {
                    await Navigation.PopAsync();
                    return;
                }
            }
            catch { }
            DependencyService.Get<IToastMessage>().Show("Alert not deleted.");
        }

        /// <summary>
        /// Adds the alert; an edited one replaces its old notice, which is deleted once the new one is added.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only input is rejected here. Otherwise the trimmed text is sent unparsed.
            if (string.IsNullOrWhiteSpace(txtPriceCondition.Text))
            {
                DependencyService.Get<IToastMessage>().Show("Price can not be empty.");
                return;
            }

            try
            {
                var userId = Store.AthenaSession.GetState().UserId;
                var token = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
                // Picker index 0 sends "1" and index 1 sends "2". Any reply except "false" counts
                // as saved.
                if (await AlertClient.Default.AddNoticeAsync(userId, stockCode, (pickerCondition.SelectedIndex + 1).ToString(), txtPriceCondition.Text.Trim(), token) != "false")
                {
                    if (notice != null)
                        await AlertClient.Default.DeleteNoticeAsync(userId, notice.noticeid, token);
                    await Navigation.PopAsync();
                    return;
                }
            }
            catch { }
            DependencyService.Get<IToastMessage>().Show("Alert not saved.");
        }
    }
}
