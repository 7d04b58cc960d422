/*
 * Decides at startup where the app goes. It initializes the device through the import manager,
 * then checks any stored registration and either switches the root navigation to "MainContainer",
 * shows a retry message or pushes RegistrationPageModel. ViewIsAppearing runs
 * OnVerifyRegistrationAsync and RetryCommand runs it again, while isDeviceInitialized keeps a
 * successful device initialization from being repeated. State is shared through AppState.Current:
 * DeviceId, RegistrationId, RegistrationInfo and BaseUrl. When the registration page pops,
 * ReverseInit gets its status, and SettingsCommand lets the user change and save the server URL.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZenraTro.Models;
using ZenraTro.Services;
using FreshMvvm;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace ZenraTro.PageModels
{
    public class SplashPageModel : FreshBasePageModel
    {
        #region Constructor
        public SplashPageModel(IMobileImportManager importManager, IUserDialogs userDialogs)
        {
            _importManager = importManager;
            _userDialogs = userDialogs;
        }

        IMobileImportManager _importManager;
        IUserDialogs _userDialogs;
        /// <summary>
        /// True once InitializeDevice has reported success; while it is false, each verification
        /// calls InitializeDevice again. Init and a "DISABLED" result reset it.
        /// </summary>
        bool isDeviceInitialized = false;

        #endregion

        #region Commands

        Command _retryCommand = null;
        /// <summary>
        /// Created on first read and enabled only while not busy. It reruns the whole verification.
        /// </summary>
        public Command RetryCommand
        {
            get
            {
                if (_retryCommand == null)
                {
                    _retryCommand = new Command(async () =>
                    {
                        await OnVerifyRegistrationAsync();
                    },
                    () =>
                    {
                        return !IsBusy;
                    });
                }
                return _retryCommand;
            }
        }


        Command _settingsCommand = null;
        public Command SettingsCommand
        {
            get
            {
                if (_settingsCommand == null)
                {
                    _settingsCommand = new Command(async () =>
                    {
                        await OnSettingsAsync();
                    },
                    () =>
                    {
                        return !IsBusy;
                    });
                }
                return _settingsCommand;
            }

        }
        #endregion

        #region Properties

        private bool _isRetryVisible = false;
        /// <summary>
        /// Shown when verification cannot go on: no device id, or a disabled registration.
        /// OnVerifyRegistrationAsync hides it at the start of each run.
        /// </summary>
        public bool IsRetryVisible
        {
            get
            {
                return _isRetryVisible;
            }
            set
            {
                if (_isRetryVisible != value)
                {
                    _isRetryVisible = value;
                    _retryCommand.ChangeCanExecute();
                    RaisePropertyChanged();
                }
            }
        }

        private bool _isRegistrationRequired = false;
        public bool IsRegistrationRequired
        {
            get
            {
                return _isRegistrationRequired;
            }
            set
            {
                if (_isRegistrationRequired != value)
                {
                    _isRegistrationRequired = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool _isBusy = false;
        /// <summary>
        /// Uses null-conditional calls because either command may not have been read yet, and so
        /// not created.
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
                    _retryCommand?.ChangeCanExecute();
                    _settingsCommand?.ChangeCanExecute();
                    RaisePropertyChanged();
                }
            }
        }

        private string _busyMessage = null;
        /// <summary>
        /// Text shown while busy; LongRunningTask sets it.
        /// </summary>
        public string BusyMessage
        {
            get
            {
                return _busyMessage;
            }
            set
            {
                if (_busyMessage != value)
                {
                    _busyMessage = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _retryMessage = null;
        public string RetryMessage
        {
            get
            {
                return _retryMessage;
            }
            set
            {
                if (_retryMessage != value)
                {
                    _retryMessage = value;
                    RaisePropertyChanged();
                }
            }
        }
        #endregion


        #region Lifecycle
        /// <summary>
        /// Hides retry and forces device initialization on the next verification.
        /// </summary>
        public override void Init(object initData)
        {
            Console.WriteLine("Init");
            base.Init(initData);

            IsRetryVisible = false;
            isDeviceInitialized = false;
        }

        /// <summary>
        /// Receives the value passed back when a pushed page pops. A RegistrationResource and a
        /// plain status string are both handled, upper-cased. "REGISTERED" swaps the root to
        /// "MainContainer"; "DISABLED" stores the message and clears isDeviceInitialized. Other
        /// values do nothing.
        /// </summary>
        public override void ReverseInit(object value)
        {
            Console.WriteLine("ReverseInit");
            if (value is RegistrationResource registration)
            {
                switch (registration.Status?.ToUpper())
                {
                    case "REGISTERED":
                        CoreMethods.SwitchOutRootNavigation("MainContainer");
                        break;
                    case "DISABLED":
                        RetryMessage = registration.StatusMessage;
                        isDeviceInitialized = false;
                        break;
                }

            }

            if (value is string)
            {
                switch (value.ToString().ToUpper())
                {
                    case "REGISTERED":
                        CoreMethods.SwitchOutRootNavigation("MainContainer");
                        break;
                    case "DISABLED":
                        // The string carries no message, so the message is read from
                        // AppState.Current.RegistrationInfo, which RegistrationPageModel checked
                        // before popping with this value.
                        RetryMessage = AppState.Current.RegistrationInfo.StatusMessage;
                        isDeviceInitialized = false;
                        break;

                }
            }
        }

        /// <summary>
        /// Runs the verification each time the page appears; being async void, nothing awaits it.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            Console.WriteLine("ViewIsAppearing");
            base.ViewIsAppearing(sender, e);

            try
            {
                var isReady = await OnVerifyRegistrationAsync();
                // OnVerifyRegistrationAsync already shows retry in its not-ready cases; this sets
                // it again for any false result.
                if (!isReady)
                {
                    IsRetryVisible = true;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Prompts for the server URL, prefilled with the current BaseUrl. On OK the new value is
        /// stored and saved; on cancel nothing changes. Retry and settings are disabled during the
        /// prompt.
        /// </summary>
        public async Task OnSettingsAsync()
        {
            // This sets the backing field directly: IsBusy raises no PropertyChanged and only the
            // two commands are refreshed.
            _isBusy = true;
            _settingsCommand.ChangeCanExecute();
            _retryCommand?.ChangeCanExecute();

            var result = await _userDialogs.PromptAsync(new PromptConfig()
            {
                Title = "Settings",
                Placeholder = "Server URL",
                Text = AppState.Current.BaseUrl
            });
            if (result.Ok)
            {
                AppState.Current.BaseUrl = result.Value;
                await AppState.Current.SaveAsync();
            }

            _isBusy = false;
            _settingsCommand.ChangeCanExecute();
            _retryCommand?.ChangeCanExecute();
        }


        /// <summary>
        /// Device initialization runs first, then the DeviceId check, then the registration check,
        /// each reading AppState.Current. Returns true only when retry is hidden. Example:
        /// RegistrationId 5 with status "DISABLED" sets the retry message and returns false without
        /// pushing the registration page.
        /// </summary>
        public async Task<bool> OnVerifyRegistrationAsync()
        {
            IsRetryVisible = false;
            IsBusy = true;

            // Skipped once an earlier run reported success.
            if (!isDeviceInitialized)
            {
                _userDialogs.ShowLoading("Initializing device");

                try
                {
                    var result = await _importManager.InitializeDevice();
                    if(result.Item1 == ResponseCode.Success)
                    {
                        isDeviceInitialized = true;
                    }
                }
                catch (Exception)
                {
                    // A failure leaves isDeviceInitialized false, as a non-success code does.
                }
                finally
                {
                    _userDialogs.HideLoading();
                    IsBusy = false;
                }
            }

            // A DeviceId of 0 means no device is known, so the user gets the retry option and no
            // registration check runs.
            if (AppState.Current.DeviceId == 0)
            {
                RetryMessage = $"Device registration is required to use this app.{Environment.NewLine}However, the server is not available at the moment.";
                IsRetryVisible = true;
                return false;
            }


            // A non-zero RegistrationId means a registration is stored and is checked with the
            // server; 0 sends the user straight to registration.
            if (AppState.Current.RegistrationId != 0)
            {
                try
                {
                    _userDialogs.ShowLoading("Checking registration");
                    IsBusy = true;

                    // The status is read afterwards from AppState.Current.RegistrationInfo, not
                    // from the result of this call.
                    await _importManager.VerifyRegistration();
                }
                catch (Exception)
                {
                    // A failure leaves the stored registration to decide below.
                }
                finally
                {
                    _userDialogs.HideLoading();
                    IsBusy = false;


                    // Runs in finally, after the loading dialog is hidden. Status is compared
                    // exactly, with no ToUpper, so a lower-case "registered" or a null
                    // RegistrationInfo falls to default.
                    switch(AppState.Current.RegistrationInfo?.Status)
                    {
                        case "REGISTERED":
                            IsRegistrationRequired = false;
                            CoreMethods.SwitchOutRootNavigation("MainContainer");
                            break;
                        case "DISABLED":
                            RetryMessage = AppState.Current.RegistrationInfo.StatusMessage;
                            IsRetryVisible = true;
                            IsRegistrationRequired = false;
                            break;
                        default:
                            IsRegistrationRequired = true;
                            break;
                    }
                }
            }
            else
            {
                IsRegistrationRequired = true;

            }

            if (IsRegistrationRequired)
            {
                // Pushes the form with a prompt that RegistrationPageModel.Init shows. The await
                // covers only the push; the outcome arrives later through ReverseInit.
                await CoreMethods.PushPageModel<RegistrationPageModel>("Registration is required to use this app");
            }

            // Not ready only when the retry option is shown, as for a disabled registration.
            return !IsRetryVisible;
        }

        /// <summary>
        /// Builds a DeviceDto from CrossDeviceInfo and the stored DeviceId, saves it with
        /// SaveDeviceDirect and keeps the returned DeviceId. It then checks the registration with
        /// VerifyRegistrationDirect and acts on the returned object. Exceptions reach the caller
        /// after the finally blocks run, and every path returns false.
        /// </summary>
        public async Task<bool> OnVerifyRegistrationOldAsync()
        {
            IsRetryVisible = false;
            IsBusy = true;

            if (!isDeviceInitialized)
            {
                _userDialogs.ShowLoading("Initializing device");

                // Platform and Idiom are converted to strings with ToString.
                var deviceDto = new DeviceDto()
                {
                    DeviceId = AppState.Current.DeviceId,
                    PlatformDeviceId = CrossDeviceInfo.Current.Id,
                    PlatformVersion = CrossDeviceInfo.Current.Version,
                    PlatformName = CrossDeviceInfo.Current.Platform.ToString(),
                    Manufacturer = CrossDeviceInfo.Current.Manufacturer,
                    ModelName = CrossDeviceInfo.Current.Model,
                    IdiomName = CrossDeviceInfo.Current.Idiom.ToString(),
                    DeviceName = CrossDeviceInfo.Current.DeviceName
                };

                try
                {
                    var device = await _importManager.SaveDeviceDirect(deviceDto);
                    // Only a non-null reply updates the stored DeviceId, which is then saved.
                    if (device != null)
                    {
                        AppState.Current.DeviceId = device.DeviceId;
                        await AppState.Current.SaveAsync();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    _userDialogs.HideLoading();
                    // Set only when a device id is known. Otherwise the DeviceId 0 check below
                    // reports the server as unavailable, and a retry saves the device again.
                    isDeviceInitialized = AppState.Current.DeviceId != 0;
                    IsBusy = false;
                }
            }

            if (AppState.Current.DeviceId == 0)
            {
                RetryMessage = $"Device registration is required to use this app.{Environment.NewLine}However, the server is not available at the moment.";
                IsRetryVisible = true;
                return false;
            }


            if (AppState.Current.RegistrationId != 0)
            {
                try
                {
                    _userDialogs.ShowLoading("Checking registration");
                    IsBusy = true;

                    // Acts on the returned registration rather than on AppState; a null reply
                    // counts as registration required.
                    var registration = await _importManager.VerifyRegistrationDirect(AppState.Current.RegistrationId);
                    if (registration != null)
                    {
                        switch (registration.Status)
                        {
                            case "REGISTERED":
                                IsRegistrationRequired = false;
                                CoreMethods.SwitchOutRootNavigation("MainContainer");
                                break;
                            case "DISABLED":
                                RetryMessage = registration.StatusMessage;
                                IsRetryVisible = true;
                                IsRegistrationRequired = false;
                                break;
                            default:
                                IsRegistrationRequired = true;
                                break;
                        }
                    }
                    else
                    {
                        IsRegistrationRequired = true;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    _userDialogs.HideLoading();
                    IsBusy = false;
                }
            }
            else
            {
                // Unlike OnVerifyRegistrationAsync, RegistrationId 0 pushes the form here directly
                // without setting IsRegistrationRequired.
                await CoreMethods.PushPageModel<RegistrationPageModel>("Registration is required before you can use this app");
                Console.WriteLine("Returned from PushPageModel<RegistrationPageModel>");
            }

            return false;
        }

        /// <summary>
        /// Fills time with delays: one second of loading, then two seconds checking and two more
        /// showing the server message, about five seconds in all, and ends with registration
        /// required. Only the first step is inside the try.
        /// </summary>
        async Task LongRunningTask(int? registrationId)
        {
            try
            {
                BusyMessage = "Loading ... Please wait ...";
                IsBusy = true;
                await Task.Delay(1000);
                BusyMessage = string.Empty;
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"LongRunningTask: {ex.Message}");
            }


            // checking the current registration status, by registration id 

            BusyMessage = "Checking registration status";
            IsBusy = true;
            await Task.Delay(2000);
            BusyMessage = "Unable to communicate with the server";
            await Task.Delay(2000);
            IsBusy = false;
            BusyMessage = string.Empty;

            IsRegistrationRequired = true;
        }
        #endregion
    }
}
