/*
 * Page model for the registration form: the user enters a name, password and email and picks a
 * site, and RegisterCommand submits them through IMobileImportManager. The outcome is then read
 * from AppState.Current.RegistrationInfo. A registered device notifies the app and pops with
 * "REGISTERED", and a disabled one pops with "DISABLED". Any other status shows an alert and the
 * page stays open. IsBusy and IsValid decide whether the command can run.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZenraTro.Models;
using ZenraTro.Services;
using FreshMvvm;
using Xamarin.Forms;

namespace ZenraTro.PageModels
{
    public class RegistrationPageModel : FreshBasePageModel
    {
        private readonly IMobileImportManager _apiService;
        private readonly IUserDialogs _userDialogs;
        RegistrationResource currentRegistration = null;


        #region Constructor
        /// <summary>
        /// Starts with one built-in site and selects it, so a site is selected before the user
        /// picks one.
        /// </summary>
        public RegistrationPageModel(IMobileImportManager apiService, IUserDialogs userDialogs)
        {
            _apiService = apiService;
            _userDialogs = userDialogs;

            _sites = new System.Collections.Generic.List<SiteResource>()
            {
                new SiteResource(){Code = "BRILALIN_CrimeScene", Description = "BRILALIN CrimeScene Repository" }
            };
            _selectedSite = _sites[0];
        }


        #endregion

        #region Lifecycle
        /// <summary>
        /// A string passed on push, such as the prompt SplashPageModel sends, becomes the message
        /// shown on the form.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if(initData is string message)
            {
                RegistrationMessage = message;
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
        }
        #endregion

        #region Properties
        private bool _isBusy;
        /// <summary>
        /// Each change re-evaluates RegisterCommand, whose CanExecute needs the page to be not busy
        /// and valid.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    _registerCommand.ChangeCanExecute();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts true, so RegisterCommand can run before any validation.
        /// </summary>
        private bool _isValid = true;
        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if(_isValid != value)
                {
                    _isValid = value;
                    _registerCommand.ChangeCanExecute();
                    RaisePropertyChanged();
                }
            }
        }

        private bool _isRegistrationRequired = true;
        public bool IsRegistrationRequired
        {
            get
            {
                return _isRegistrationRequired;
            }
            set
            {
                if(_isRegistrationRequired != value)
                {
                    _isRegistrationRequired = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _registrationMessage = string.Empty;
        public string RegistrationMessage
        {
            get
            {
                return _registrationMessage;
            }
            set
            {
                if(_registrationMessage != value)
                {
                    _registrationMessage = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _UserName = string.Empty;
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if(_UserName != value)
                {
                    _UserName = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _Password = string.Empty;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if(_Password != value)
                {
                    _Password = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _Email = string.Empty;
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                if(_Email != value)
                {
                    _Email = value;
                    RaisePropertyChanged();
                }
            }
        }

        System.Collections.Generic.List<SiteResource> _sites = null;
        public System.Collections.Generic.List<SiteResource> Sites
        {
            get
            {
                return _sites;
            }
            set
            {
                if(_sites != value)
                {
                    _sites = value;
                    RaisePropertyChanged();
                }
            }
        }

        SiteResource _selectedSite = null;
        public SiteResource SelectedSite
        {
            get
            {
                return _selectedSite;
            }
            set
            {
                if(_selectedSite != value)
                {
                    _selectedSite = value;
                    RaisePropertyChanged();
                }
            }
        }
        #endregion

        #region Commands
        Command _registerCommand = null;
        /// <summary>
        /// Created on first read. CanExecute is false while busy or invalid, which blocks a second
        /// submit while a call is running.
        /// </summary>
        public Command RegisterCommand
        {
            get
            {
                if(_registerCommand == null)
                {
                    _registerCommand = new Command(async()=>{
                        await OnRegisterAsync();
                    },
                    ()=>{
                        return !IsBusy && IsValid;
                    });
                }
                return _registerCommand;
            }
        }

        /// <summary>
        /// Sets _isBusy directly rather than through IsBusy, so bound views get no PropertyChanged.
        /// Only the command's CanExecute is refreshed, at the start and on the failure and normal
        /// exits.
        /// </summary>
        public async Task OnRegisterAsync()
        {
            IProgressDialog progressDialog = null;
            _isBusy = true;
            _registerCommand.ChangeCanExecute();

            progressDialog = _userDialogs.Loading("Verifying registration - Please wait...");

            try
            {
                // The email goes out twice, as UserEmail and as the "Email" entry of Fields.
                var profile = new Models.NewRegistrationDto()
                {
                    DeviceId = AppState.Current.DeviceId,
                    UserName = this.UserName,
                    UserPassword = this.Password,
                    UserEmail = this.Email
                };
                profile.Fields = new System.Collections.Generic.Dictionary<string, string>() { { "Email", this.Email } };

                var result = await _apiService.SubmitRegistration(profile);
                // Item1 is the response code and Item2 the message shown to the user. The dialog
                // is hidden before the alert, and the finally block still disposes it on this
                // return.
                if (result.Item1 != ResponseCode.Success)
                {
                    progressDialog.Hide();
                    await _userDialogs.AlertAsync(result.Item2, "Registration Problem");
                    _isBusy = false;
                    _registerCommand.ChangeCanExecute();
                    return;
                }
            }
            finally
            {
                // Runs on every exit from the try, including an exception from SubmitRegistration,
                // which then propagates out of this method.
                if (progressDialog != null)
                {
                    progressDialog.Dispose();
                }
            }

            progressDialog = null;
            // The result of SubmitRegistration is not read here; the decision uses the status
            // stored in AppState, upper-cased so letter case does not matter. A null
            // RegistrationInfo or a null status falls to default.
            switch (AppState.Current.RegistrationInfo?.Status?.ToUpper())
            {
                case "REGISTERED":
                    // send message to root app container so app can be restarted to re-initialize user
                    MessagingCenter.Send<App>((App)Application.Current, AppMessages.RegistrationCompleted);

                    // FreshMvvm passes this string to the previous page model's ReverseInit.
                    // SplashPageModel switches the root navigation on "REGISTERED" and stores the
                    // message on "DISABLED".
                    await CoreMethods.PopPageModel("REGISTERED");
                    break;
                case "DISABLED":
                    await CoreMethods.PopPageModel("DISABLED");
                    break;
                default:
                    var statusMessage = AppState.Current.RegistrationInfo?.StatusMessage;
                    // Example: a null or empty StatusMessage gives "Unable to complete
                    // registration"; otherwise the server's text is shown and the page stays open
                    // for another try.
                    var message = string.IsNullOrEmpty(statusMessage) ? "Unable to complete registration" : AppState.Current.RegistrationInfo.StatusMessage;
                    await _userDialogs.AlertAsync(message, "Registration Problem");
                    break;
            }
            // Reached after every switch case, including the pops, so the flags are reset even
            // after the page has left.
            _isBusy = false;
            _registerCommand.ChangeCanExecute();
        }
        #endregion
    }
}
