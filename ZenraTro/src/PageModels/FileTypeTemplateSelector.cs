/*
 * Holds two settable data templates, one for image items and one for audio items, on a
 * Xamarin.Forms template selector.
 */
using ZenraTro.Models;
using Xamarin.Forms;

namespace ZenraTro.PageModels
{
    public class FileTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate AudioTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return null;
        }
    }
}
