/*
 * Splash screen page that loads its XAML layout, then sets its back-button title.
 */
using Xamarin.Forms;

namespace ZenraTro.Pages
{
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
            // Gives pages pushed above this one a back button labelled "Back".
            NavigationPage.SetBackButtonTitle(this, "Back");
        }
    }
}
