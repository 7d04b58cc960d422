/*
 * Page model for the home page, built with FreshMvvm. It holds the case id, its confirmation and a
 * description as fields whose setters raise change notifications, while labels, visibility flags
 * and the case id pattern come from AppConfig.Current and the profile lines from the registration
 * in AppState.Current. Each time the view appears it re-raises the profile properties, reloads the
 * four import set counts from the import manager and then sends a summary-updated message. The
 * new-set command creates a set, clears the form and pushes the new-set page; the other commands
 * open a list, sign out or edit the server URL.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Xamarin.Forms;
using ZenraTro.Services;

namespace ZenraTro.PageModels
{
    /// <summary>
    /// Home page: the registration's profile, a quick new import set and the import set counts by
    /// status, which are loaded again each time the page shows.
    /// </summary>
    public class HomePageModel : FreshBasePageModel
    {
        readonly IMobileImportManager _importManager;
        readonly IUserDialogs _userDialogs;

        string _caseId = string.Empty;
        string _confirmCaseId = string.Empty;
        string _importSetDescription = string.Empty;
        int _newImportSetsCount;
        int _pendingImportSetsCount;
        int _completedImportSetsCount;
        int _allImportSetsCount;

        public HomePageModel(IMobileImportManager importManager, IUserDialogs userDialogs)
        {
            _importManager = importManager;
            _userDialogs = userDialogs;

            // The parameter is the action string handed on to the new-set page; CanExecute reads
            // IsNewImportSetValid each time it is queried.
            NewImportSetCommand = new Command(async x => await OnNewImportSet((string)x), x => IsNewImportSetValid);
            ShowImportSetListCommand = new Command(async x => await CoreMethods.PushPageModel<ImportSetListPageModel>(x));
            RegistrationCommand = new Command(async () => await OnRegistration());
            SettingsCommand = new Command(async () => await OnSettings());

            // Passes ChangeCanExecute with the CaseId and ConfirmCaseId selectors; these are the
            // only properties of this model that IsNewImportSetValid reads, and
            // ImportSetDescription is not one of them.
            this.WhenAny(x => NewImportSetCommand.ChangeCanExecute(), x => x.CaseId, x => x.ConfirmCaseId);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // The profile properties have no backing fields, so they are re-raised to make the
            // view read AppState again on every appearance.
            RaisePropertyChanged(nameof(ProfileHeader));
            RaisePropertyChanged(nameof(ProfileInfo));
            RaisePropertyChanged(nameof(ProfileFooter));

            // The counts are set only after the summary arrives; Set raises a change only for
            // counts that differ from the last load.
            var summary = await _importManager.GetImportSetStatusSummary();
            NewImportSetsCount = summary.CreatedCount;
            PendingImportSetsCount = summary.PendingCount;
            CompletedImportSetsCount = summary.CompletedCount;
            AllImportSetsCount = summary.AllCount;
            // Sent after all four counts are set, with an empty string as its payload.
            MessagingCenter.Send(this, AppMessages.ImportSetSummaryUpdated, string.Empty);
        }

        public string ProfileHeader => AppState.Current.RegistrationInfo?.ProfileHeader;
        public string ProfileInfo => AppState.Current.RegistrationInfo?.ProfileInfo;
        public string ProfileFooter => AppState.Current.RegistrationInfo?.ProfileFooter;

        public string CaseIdLabel => AppConfig.Current.CaseIdLabel;
        public string ConfirmCaseIdLabel => AppConfig.Current.ConfirmCaseIdLabel;
        public string ImportSetDescriptionLabel => AppConfig.Current.ImportSetDescriptionLabel;
        public string CaseIdPlaceholder => AppConfig.Current.CaseIdPlaceholder;
        public bool IsVisibleConfirmCaseId => AppConfig.Current.IsVisibleConfirmCaseId;
        public bool IsVisibleImportSetDescription => AppConfig.Current.IsVisibleImportSetDescription;
        public bool IsNewImportSetCameraVisible => AppConfig.Current.IsVisiblePhotoCamera;
        public bool IsNewImportSetGalleryVisible => AppConfig.Current.IsVisiblePhotoGallery;
        public bool IsNewImportSetAudioVisible => AppConfig.Current.IsVisibleAudio;

        /// <summary>
        /// Writing a case id goes through Set, which raises nothing when the value is unchanged.
        /// </summary>
        public string CaseId { get => _caseId; set => Set(ref _caseId, value); }
        public string ConfirmCaseId { get => _confirmCaseId; set => Set(ref _confirmCaseId, value); }
        public string ImportSetDescription { get => _importSetDescription; set => Set(ref _importSetDescription, value); }

        public int NewImportSetsCount { get => _newImportSetsCount; set => Set(ref _newImportSetsCount, value); }
        public int PendingImportSetsCount { get => _pendingImportSetsCount; set => Set(ref _pendingImportSetsCount, value); }
        public int CompletedImportSetsCount { get => _completedImportSetsCount; set => Set(ref _completedImportSetsCount, value); }
        public int AllImportSetsCount { get => _allImportSetsCount; set => Set(ref _allImportSetsCount, value); }

        /// <summary>
        /// The case id is given, confirmed (ignoring case) when confirmation is shown, and matches
        /// the configured pattern.
        /// </summary>
        public bool IsNewImportSetValid =>
            !string.IsNullOrEmpty(CaseId)
            && (!IsVisibleConfirmCaseId || string.Compare(CaseId, ConfirmCaseId, true) == 0)
            && (string.IsNullOrEmpty(AppConfig.Current.CaseIdPattern) || Regex.IsMatch(CaseId, AppConfig.Current.CaseIdPattern, RegexOptions.IgnoreCase));

        /// <summary>
        /// For example, CaseId "ab12" with ConfirmCaseId "AB12" passes confirmation because the
        /// compare ignores case; it still has to match CaseIdPattern when one is set.
        /// </summary>
        public Command NewImportSetCommand { get; }
        public Command ShowImportSetListCommand { get; }
        public Command RegistrationCommand { get; }
        public Command SettingsCommand { get; }

        /// <summary>
        /// Creates the set and opens it with the action ("Camera", "Gallery" or "Audio") to run.
        /// </summary>
        async Task OnNewImportSet(string action)
        {
            // The form is cleared only after creation returns; if CreateImportSet throws, the
            // entered values stay.
            var importSet = await _importManager.CreateImportSet(CaseId, ImportSetDescription);
            CaseId = string.Empty;
            ConfirmCaseId = string.Empty;
            ImportSetDescription = string.Empty;
            // The two trailing arguments are FreshMvvm's modal and animate flags: a non-modal,
            // animated push.
            await CoreMethods.PushPageModel<NewImportSetPageModel>(new NewImportSetPageModel.InitOptions { Model = importSet, InitAction = action }, false, true);
        }

        /// <summary>
        /// Signs out: the registration is ended on the server and the app starts over.
        /// </summary>
        async Task OnRegistration()
        {
            await _importManager.Unregister();
            // Replaces the whole root navigation with the one registered as "SplashContainer", so
            // this page's stack is not kept.
            CoreMethods.SwitchOutRootNavigation("SplashContainer");
        }

        async Task OnSettings()
        {
            // The prompt is prefilled with the current base URL.
            var result = await _userDialogs.PromptAsync(new PromptConfig() { Title = "Settings", Placeholder = "Server URL", Text = AppState.Current.BaseUrl });
            // Cancelling leaves the URL as it was; OK with an empty entry still saves that value.
            if (result.Ok)
            {
                AppState.Current.BaseUrl = result.Value;
                await AppState.Current.SaveAsync();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so CaseId's setter raises
        /// "CaseId"; equal values raise nothing.
        /// </summary>
        void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }
    }
}
