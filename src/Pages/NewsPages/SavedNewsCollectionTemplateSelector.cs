using POST.DataSources.ApiResponses;
using Xamarin.Forms;

namespace POST.Pages.NewsPages
{
    /// <summary>
    /// The saved list's row for each kind of news: internal items, and external snippets or articles.
    /// </summary>
    public class SavedNewsCollectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InternalNewsTemplate { get; set; }
        public DataTemplate ExternalNewsTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
            item is InternalNews ? InternalNewsTemplate : ExternalNewsTemplate;
    }
}
