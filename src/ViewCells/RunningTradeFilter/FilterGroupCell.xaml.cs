/*
 * A list cell bound to a filter group name string that shows how many stocks the group holds and
 * offers three tap actions. Tapping the name opens that group's stock filter page, tapping remove
 * asks for confirmation and then deletes the group from the custom filter store, and tapping edit
 * opens a rename popup. The stock count is read from the same store each time the cell appears.
 */
using POST.Dialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells.RunningTradeFilter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterGroupCell : ViewCell
    {
        public FilterGroupCell()
        {
            InitializeComponent();

            gridGroupName.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // Taps are ignored unless the cell is bound to a string, since that string is
                    // the group's key.
                    if (BindingContext is string strGroupName)
                    {
                        Pages.RunningTradeFilterPages.StockFilterPage stockFilterPage = new Pages.RunningTradeFilterPages.StockFilterPage(strGroupName);
                        stockFilterPage.Title = strGroupName;

                        await MainPage.NavigationPage.PushAsync(stockFilterPage);
                    }
                })
            });

            gridRemoveGroup.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // The store must hold at least one group, or the tap does nothing and no
                    // dialog is shown.
                    if (BindingContext is string strGroupName && Store.CustomRunningTradeFilterStockIdsStore.GetState().Keys.Count > 0)
                    {
                        bool bChoose = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Clear Confirmation", $"Are you sure want to remove {strGroupName}?", "Ok", "Cancel");

                        // On Cancel the handler returns and the store is left unchanged.
                        if (bChoose == false)
                        {
                            return;
                        }

                        Store.CustomRunningTradeFilterStockIdsStore.RemoveGroup(strGroupName);
                    }
                })
            });

            gridEditGroup.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    if (BindingContext is string strGroupName)
                    {
                        RenameFilterGroupDialog renameFilterGroupDialog = new RenameFilterGroupDialog(strGroupName);

                        // The rename dialog goes on the popup stack, not the page navigation
                        // stack.
                        await PopupNavigation.Instance.PushAsync(renameFilterGroupDialog);
                    }
                })
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is string strBindingContext)
            {
                // The group name indexes the store state. For example, a group holding 3 stock ids
                // shows "3 Stocks", and an empty group shows "0 Stock".
                if(Store.CustomRunningTradeFilterStockIdsStore.GetState()[strBindingContext].Count() > 0)
                {
                    lblStockNumber.Text = Store.CustomRunningTradeFilterStockIdsStore.GetState()[strBindingContext].Count().ToString() + " Stocks";
                }
                else
                {
                    lblStockNumber.Text = "0 Stock";
                }

            }
        }
    }
}
