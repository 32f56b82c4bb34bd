/*
 * A list cell for an internal news item that shows a save or saved label, adds or removes the item
 * from the saved-news store on tap, and shares it through a platform share dialog. The labels are
 * refreshed from the item's Saved flag when the cell appears and after each save tap.
 */
namespace POST.ViewCells {
    using System;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class InternalNewsCell : global::Xamarin.Forms.ViewCell {
        
        public InternalNewsCell() {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.UpdateSaveButton();
        }

        private void UpdateSaveButton()
        {
            // A null or non-news binding context leaves the labels as they are.
            if (!(this.BindingContext is DataSources.ApiResponses.InternalNews item))
                return;

            // The chained assignment gives the saved label the Saved value and the save label its
            // opposite, so only one of them is shown.
            this.SaveButtonLabel.IsVisible = !(this.SavedButtonLabel.IsVisible = item.Saved);
        }

        private void SaveButton_Clicked(object sender, EventArgs e)
        {
            if (!(this.BindingContext is DataSources.ApiResponses.InternalNews item))
                return;

            if (item.Saved)
            {
                Store.SavedNewsCollection.RemoveNews(item);
            }
            else
            {
                Store.SavedNewsCollection.AddNews(item);
            }

            // Re-reading Saved here makes the labels follow whatever state the store call leaves
            // on the item.
            this.UpdateSaveButton();
        }

        private async void ShareButton_Clicked(object sender, EventArgs e)
        {
            if (!(this.BindingContext is DataSources.ApiResponses.InternalNews item))
                return;

            // The item's file name is appended to a fixed base address, and the result goes
            // through Rewrite before being shared.
            await global::Xamarin.Forms.DependencyService.Get<POST.Services.IShareDialog>().ShowAsync(item.Title, item.Notes, DataSources.ServerAddress.Rewrite("http://chart.example:8080" + item.FileName));
        }
    }
}
