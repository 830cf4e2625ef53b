/*
 * Picks the Video or Audio data template for a search result list item by the item's runtime type,
 * falling back to the base selector for other results.
 */
using System;
using System.Windows;
using MediaDownloader.Search;

namespace MediaDownloader.UI.Controls
{
    public class SearchTemplateSelector: DataTemplateSelector
    {
        public DataTemplate Audio
        {
            get;
            set;
        }

        public DataTemplate Video
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            // The cast throws InvalidCastException for a non-SearchResult item; a null item passes
            // it and reaches the base call.
            SearchResult result = (SearchResult)item;

            if (result is VideoSearchResult)
            {
                return Video;
            }
            if (result is AudioSearchResult)
            {
                return Audio;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
