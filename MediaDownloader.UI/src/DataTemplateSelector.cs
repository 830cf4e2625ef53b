using System;
using System.Windows;
using System.Windows.Controls;

namespace MediaDownloader.UI.Controls
{
    /// <summary>
    /// The phone has no template selector: this content control takes its template from
    /// SelectTemplate each time its content changes.
    /// </summary>
    public class DataTemplateSelector: ContentControl
    {
        public virtual DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            return null;
        }

        protected override void OnContentChanged(Object oldContent, Object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            ContentTemplate = SelectTemplate(newContent, this);
        }
    }
}
