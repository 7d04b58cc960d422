/*
 * Builds a page whose layout comes from its XAML, and labels the back button that leads back to
 * it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FreshMvvm;
using ZenraTro.Models;
using ZenraTro.PageModels;
using FFImageLoading.Forms;

namespace ZenraTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportSetListPage : ContentPage
    {
        public ImportSetListPage ()
        {
            InitializeComponent();
            // This title shows on the back button of pages pushed above this one, not on this page
            // itself.
            NavigationPage.SetBackButtonTitle(this, "Imports");
        }
    }
}
