/*
 * Shows one stock in a running-trade filter group and lets the user remove it from that group
 * after confirming. The group name given to the constructor decides which group a tap on the
 * remove area changes. When the cell appears, it copies the bound stock's text decoration onto
 * both labels.
 */
using System;
using Plugin.Settings;
using POST.Models;
using static POST.Stores.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells.RunningTradeFilter
{
    /// <summary>
    ///     Defines the <see cref="RunningTradeStockFilterCell" />
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunningTradeStockFilterCell : ViewCell
    {
        /// <summary>
        /// Group the stock is removed from; it is set once, in the constructor.
        /// </summary>
        string strGroupName = "";

        /// <summary>
        ///     Initializes a new instance of the <see cref="RunningTradeStockFilterCell" /> class.
        /// </summary>
        public RunningTradeStockFilterCell(string strGroupName)
        {
            InitializeComponent();
            this.strGroupName = strGroupName;
            gridRemoveStock.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    var data = BindingContext;

                    // A binding context that is not a Stock makes the tap do nothing.
                    if (data is Stock)
                    {
                        Stock stock = data as Stock;
                        // The prompt and removal run only when the store holds at least one key,
                        // so an empty store ignores the tap.
                        if(CustomRunningTradeFilterStockIdsStore.GetState().Keys.Count > 0)
                        {
                            var result = await Application.Current.MainPage.DisplayAlert("Clear Confirmation", "Are you sure want to remove " + stock.Id.Code + "?", "Ok", "Cancel");
                            // Choosing Cancel leaves the store unchanged.
                            if (!result) return;

                            CustomRunningTradeFilterStockIdsStore.RemoveStock(strGroupName, stock.Id.Code);
                        }
                    }
                })
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Stock stock = BindingContext as Stock;


            // A null or non-Stock binding context leaves the labels' decorations as they are.
            if(stock != null)
            {
                lblStockCode.TextDecorations = stock.TextDecoration;
                lblStockName.TextDecorations = stock.TextDecoration;
            }
        }

      
    }
}
