/*
 * Lets the user change an open order's price and lot count, or withdraw it, in a card built by
 * OrderInformationDialog.GetCardView with two entry fields under the order's details. Amend and
 * Withdraw each hand a server call to SendAsync, which runs it with a 20-second timeout, shows the
 * reply as a toast and closes the dialog only on success. BrokerAccountId is read from the session
 * when the call is made, not when the dialog opens.
 */
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static POST.Dialogs.OrderInformationDialog;

namespace POST.Dialogs
{
    /// <summary>
    /// Changes the price or lots of an open order, or withdraws it. The server closes the order as Amended or
    /// Withdrawn; an amendment goes on as a new order under the same tracking code.
    /// </summary>
    public class AmendWithdrawDialog : PopupPage
    {
        private readonly Order order;
        private readonly Entry entryPrice, entryLot;

        /// <summary>
        /// price is the stock's open or previous price (0 when unknown), shown for reference.
        /// </summary>
        public AmendWithdrawDialog(Order order, decimal price, long sharesPerLot)
        {
            this.order = order;
            // Prefilled with the order's price formatted with no decimal places and its remaining
            // volume, not its original volume, so the user edits from the current values.
            entryPrice = new Entry { Placeholder = "New Price", Text = order.Price.ToString("0"), Keyboard = Keyboard.Numeric, FontSize = 13, TextColor = Constants.Colors.PageTextDialogColor };
            entryLot = new Entry { Placeholder = "New Lot", Text = order.RemainingVolume.ToString(), Keyboard = Keyboard.Numeric, FontSize = 13, TextColor = Constants.Colors.PageTextDialogColor };
            var inputs = new Grid { Padding = new Thickness(10, 0), ColumnSpacing = 10 };
            inputs.Children.Add(GetLabel("Open/Prev", "DINProRegular"), 0, 0);
            inputs.Children.Add(GetLabel($"{price:N0}", "DINProMedium"), 1, 0);
            inputs.Children.Add(GetLabel("New Price", "DINProRegular"), 0, 1);
            inputs.Children.Add(entryPrice, 1, 1);
            inputs.Children.Add(GetLabel("New Lot", "DINProRegular"), 0, 2);
            inputs.Children.Add(entryLot, 1, 2);
            Content = GetCardView("AMEND / WITHDRAW", order, sharesPerLot, new[] { inputs },
                GetButton("AMEND", Amend),
                GetButton("WITHDRAW", Withdraw),
                GetButton("TRACKING", async () => await PopupNavigation.Instance.PushAsync(new OrderTrackingDialog(order, sharesPerLot))),
                GetButton("CLOSE", async () => await PopupNavigation.Instance.RemovePageAsync(this)));
        }

        /// <summary>
        /// Sends the amendment only when both fields parse and are above zero; text such as "abc",
        /// a price of "0" or a negative lot shows the toast and sends nothing.
        /// </summary>
        private async void Amend()
        {
            if (!decimal.TryParse(entryPrice.Text, out var price) || !long.TryParse(entryLot.Text, out var lot) || price <= 0 || lot <= 0)
            {
                DependencyService.Get<IToastMessage>().Show("Enter the new price and lot.");
                return;
            }
            await SendAsync(token => AthenaClient.Current.AmendOrderAsync(Store.AthenaSession.GetState().BrokerAccountId, order.OrderId, price, lot, token), "Order amended.");
        }

        private async void Withdraw()
        {
            // The withdrawal is sent only after the user answers Yes; No leaves the order and the
            // dialog as they are.
            if (await DisplayAlert("Withdraw", $"Withdraw order {order.OrderId}?", "Yes", "No"))
                await SendAsync(token => AthenaClient.Current.WithdrawOrderAsync(Store.AthenaSession.GetState().BrokerAccountId, order.OrderId, token), "Order withdrawn.");
        }

        /// <summary>
        /// Shows the server's answer as a toast; the dialog closes when the change is done.
        /// </summary>
        private async Task SendAsync(Func<CancellationToken, Task<OperationResponse>> call, string done)
        {
            try
            {
                // The token cancels after 20 seconds; a timeout or any other exception from the
                // call lands in the catch below, and the dialog stays open.
                var response = await call(new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
                // A refused reply whose Message is "8" or "9" is shown as the matching text; any
                // other Message is shown as it comes.
                DependencyService.Get<IToastMessage>().Show(response.IsSuccessStatusMessage ? done
                    : response.Message == "8" ? "Not enough volume." : response.Message == "9" ? "Not enough trading limit." : response.Message);
                if (response.IsSuccessStatusMessage)
                    await PopupNavigation.Instance.RemovePageAsync(this);
            }
            catch (Exception)
            {
                DependencyService.Get<IToastMessage>().Show("Please Refresh and Check your Order List.");
            }
        }
    }
}
