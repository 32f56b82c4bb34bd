/*
 * Lets a list cell toggle one stock's code in a named group of the running-trade filter store,
 * capped at 20 codes per group. When the cell appears or is tapped, it reads membership from the
 * store and shows the result through IsChecked.
 */
using POST.Constants;
using POST.Models;
using POST.Services;
using static POST.Stores.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells.RunningTradeFilter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunningTradeStockFilterSearchingCell : ViewCell
    {
        /// <summary>
        /// Backing field for IsChecked; assign through the property so the label updates too.
        /// </summary>
        bool isChecked;
        private string strGroupName = "";
        public RunningTradeStockFilterSearchingCell(string strGroupName)
        {
			InitializeComponent();
            // Names the store group this cell reads from and writes to.
            this.strGroupName = strGroupName;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			var item = this.BindingContext as Stock;
			if (item != null)
			{
                // Takes the checked state from the store for the bound stock, not from the cell's
                // own field.
                IsChecked = CustomRunningTradeFilterStockIdsStore.GetState().isAnyStock(strGroupName, item.Id.Code);
				lblStockCode.TextDecorations = item.TextDecoration;
				lblStockName.TextDecorations = item.TextDecoration;
			}
		}

		protected override void OnTapped()
		{
			base.OnTapped();
			var item = this.BindingContext as Stock;
			if (item != null) {
                if (CustomRunningTradeFilterStockIdsStore.GetState().isAnyStock(strGroupName, item.Id.Code))
                {
                    CustomRunningTradeFilterStockIdsStore.RemoveStock(strGroupName,item.Id.Code);
					IsChecked = false;
				}
				else
				{
					// With 20 codes already in the group, count is 20, so nothing is added and the
					// alert shows.
					var count = CustomRunningTradeFilterStockIdsStore.GetState()[strGroupName].Count;
					if (count < 20)
					{
                        CustomRunningTradeFilterStockIdsStore.AddStock(strGroupName,item.Id.Code);
						IsChecked = true;
					}
					else 
					{
						// The alert is not awaited, and IsChecked stays false.
						Application.Current.MainPage.DisplayAlert("Error", "Maximum is 20 Stocks.", "Ok");
					}
				}
			};
		}

		public bool IsChecked 
		{
			get 
			{
				return isChecked;
			}
			set 
			{
				isChecked = value;
				// Every assignment redraws the glyph and its color, even when the value has not
				// changed.
				lblChecked.Text = this.isChecked ? "\uF00C" : "\uF067";
				lblChecked.TextColor = this.isChecked ? Colors.Accent : Colors.FieldNameColor;
			}
		}
    }
}
