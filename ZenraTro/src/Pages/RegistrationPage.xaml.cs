using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenraTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// The registration form; RegistrationPageModel does the work.
        /// </summary>
        public RegistrationPage()
        {
            InitializeComponent();
        }
    }
}
