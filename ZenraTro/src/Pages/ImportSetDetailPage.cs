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
    }
}
