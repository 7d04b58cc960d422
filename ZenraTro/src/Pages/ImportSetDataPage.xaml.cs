/*
 * Code-behind for a XAML-compiled Xamarin.Forms page; its constructor only builds the page from
 * its markup.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenraTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportSetDataPage : ContentPage
    {
        public ImportSetDataPage()
        {
            InitializeComponent();
        }
    }
}
