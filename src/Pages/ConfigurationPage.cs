/*
 * Edits two settings, and both controls start from the stored values. The switch stores the string
 * "1" or "0" in AppSettings on each toggle, and the picker stores the chart mode as the enum
 * member at the picked index.
 */
using System;
using POST.Models;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Configuration" page: whether the order dialog shows its confirmation step
    /// (AppSettings.ShowAddedConfirmationDialog) and the chart mode (Store.ChartMode); each change persists.
    /// </summary>
    public class ConfigurationPage : ContentPage
    {
        private readonly Switch switchOrderConfirmation = new Switch { IsToggled = AppSettings.ShowAddedConfirmationDialog == "1" };
        /// <summary>
        /// The picker lists the enum names in declaration order, so SelectedIndex and the cast to
        /// ChartMode line up only while the members keep their default 0, 1, 2 values.
        /// </summary>
        private readonly Picker pickerChartMode = new Picker { Title = "Chart mode", ItemsSource = Enum.GetNames(typeof(ChartMode)), SelectedIndex = (int)Store.ChartMode.GetState() };

        public ConfigurationPage()
        {
            Title = "Configuration";
            switchOrderConfirmation.Toggled += (sender, e) => AppSettings.ShowAddedConfirmationDialog = e.Value ? "1" : "0";
            pickerChartMode.SelectedIndexChanged += (sender, e) => Store.ChartMode.SetChartMode((ChartMode)pickerChartMode.SelectedIndex);

            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { new Label { Text = "Confirm each order before sending", VerticalOptions = LayoutOptions.Center }, switchOrderConfirmation }
                    },
                    pickerChartMode,
                }
            };
        }
    }
}
