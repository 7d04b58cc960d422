using Acr.UserDialogs;

using ZenraTro.BusinessLogic;
using ZenraTro.BusinessLogic.LocalModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Stormlion.PhotoBrowser;

using static ZenraTro.BusinessLogic.Constants;

namespace ZenraTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportSetDetailPage : ContentPage
    {
        /// <summary>
        /// Page for one import set; fields, photo and audio controls are declared in the XAML, not
        /// here.
        /// </summary>
        public ImportSetDetailPage()
        {
            // Builds the controls declared in XAML; any use of named elements must come after this
            // call.
            InitializeComponent ();
        }
    }
}
