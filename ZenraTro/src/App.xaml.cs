/*
 * Starts the Xamarin.Forms app. It initializes the app state and its API base URL, registers
 * shared services in the FreshMvvm container, and records a fixed demo registration. It then opens
 * on a splash page inside a named navigation container. The lifecycle overrides subscribe to and
 * unsubscribe from the import and registration messages.
 */
using System;

using Xamarin.Forms;
using FreshMvvm;
using ZenraTro.PageModels;
using ZenraTro.Services;
using Acr.UserDialogs;
using ZenraTro.Models;

namespace ZenraTro
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            DLToolkit.Forms.Controls.FlowListView.Init();

            AppState.Current.Initialize();
            // The environment variable wins when it is set; otherwise the fixed fallback URL is
            // used.
            AppState.Current.BaseUrl = Environment.GetEnvironmentVariable("ZENRATRO_BASE_URL") ?? "https://192.168.133.65:44308/api";

            AppState.Current.SaveAsync();

            // This must run before any page model is resolved, because FreshMvvm injects these
            // registrations into page model constructors.
            SetupIOC();

            AppState.Current.DeviceId = 1;
            AppState.Current.RegistrationId = 1;
            AppState.Current.UpdateRegistrationInfo(new RegistrationResource() { DeviceId = 1, RegistrationId = 1, Status = "REGISTERED", SiteCode = "DEMO", UserName = "demo",
                ProfileHeader = "Demo User", ProfileInfo = "Sample Agency", ProfileFooter = "Demo Site" });
            AppState.Current.SaveAsync();
            // Set before the ResolvePageModel calls so that pages are looked up through this
            // mapper.
            FreshPageModelResolver.PageModelMapper = new MyFreshPageModelMapper();

            var homePage = FreshPageModelResolver.ResolvePageModel<HomePageModel>();
            // This container is not assigned to MainPage. FreshMvvm registers it under its name,
            // so navigation can switch to it later.
            FreshNavigationContainer container = new FreshNavigationContainer(homePage, "MainContainer");

            var splashPage = FreshPageModelResolver.ResolvePageModel<SplashPageModel>();
            FreshNavigationContainer navigationContainer = new FreshNavigationContainer(splashPage, "SplashContainer");
            MainPage = navigationContainer;
        }

        protected override void OnStart()
        {
            AppState.Current.CompletedUploadCount = 0;

            MessagingCenter.Subscribe<App, String>(this, AppMessages.ImportSetCompleted, (sender, arg) =>
            {
            });

            MessagingCenter.Subscribe<App>(this, AppMessages.RegistrationCompleted, (sender) =>
            {
            });
        }

        protected override void OnSleep()
        {
            // Pairs with the subscriptions made in OnStart, which runs them again when the app
            // restarts.
            MessagingCenter.Unsubscribe<App, String>(this, AppMessages.ImportSetCompleted);
            MessagingCenter.Unsubscribe<App>(this, AppMessages.RegistrationCompleted);
        }

        protected override void OnResume()
        {
        }


        void SetupIOC()
        {
            // The repository is built once with the platform's database path and registered as a
            // single instance, whereas the import manager is registered by type.
            LocalRepository repository = new LocalRepository(DependencyService.Get<IFileHelper>().GetLocalDatabaseFilePath(AppConstants.LocalDatabaseFileName), false);
            FreshIOC.Container.Register<ILocalRepository>(repository);
            FreshIOC.Container.Register<IMobileImportManager, MobileImportManager>();
            FreshIOC.Container.Register<IUserDialogs>(UserDialogs.Instance);
            FreshIOC.Container.Register(AppState.Current);
            

        }
    }
}
