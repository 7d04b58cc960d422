/*
 * Lists the current registration's import sets, lets the user filter them by status, groups them
 * by the first letter of their status and keeps a count for each status, and lets the user open a
 * set or create a new one. ReloadData reads the sets from the local repository into one list of
 * ImportSetViewModel. The filtered, grouped and count properties are recomputed from that list
 * each time they are read, so a reload only has to raise change notifications for them. A
 * _reloadRequired flag, set by Init, ReverseInit and opening a set, makes the next ViewIsAppearing
 * reload. New sets come from an inline form whose save command is enabled only while the case id
 * input passes HandleNewImportSetChanged, and saving creates the set through the import manager
 * and then pushes its page.
 */
using Acr.UserDialogs;
using ZenraTro.Helpers;
using ZenraTro.Services;
using FreshMvvm;
using Newtonsoft.Json;
using Plugin.DeviceInfo.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenraTro.PageModels
{
    class ImportSetListPageModel : FreshBasePageModel
    {
        private readonly IMobileImportManager _importManager;
        private readonly ILocalRepository _localRepository;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Set by Init, ReverseInit and OnShowImportSet, and cleared at the start of ReloadData, so
        /// ViewIsAppearing reloads only after one of those has run.
        /// </summary>
        protected bool _reloadRequired;
        private bool _isBusy;
        private List<ImportSetViewModel> _importSetViewModelList;
        private ImportSetViewModel _selectedImportSet;
        private bool _isRefreshing;
        private bool _isVisibleNewImportDataView;
        private string _newCaseId;
        private string _newConfirmCaseId;
        private string _newImportSetDescription;
        private bool _canExecuteSaveNewImportSet;
        /// <summary>
        /// Empty means no status filter. Otherwise it holds a status string that ImportSetList
        /// compares exactly, case included.
        /// </summary>
        private string _importSetListStatusFilter = string.Empty;

        public ImportSetListPageModel(IMobileImportManager importManager, ILocalRepository localRepository, IUserDialogs userDialogs)
        {
            _importManager = importManager;
            _localRepository = localRepository;
            _userDialogs = userDialogs;

            // Each FreshAwaitCommand body completes its TaskCompletionSource after the handler
            // finishes. AddCommand's predicate is always true, while SaveNewImportSetCommand is
            // gated by CanExecuteSaveNewImportSet.
            AddCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                await OnAdd(p);
                tcs.SetResult(true);
            }, s => CanExecuteAdd);
            RefreshImportSetListCommand = new Command(async () => await OnRefreshImportSetList());
            ShowImportSetCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                await OnShowImportSet(p);
                tcs.SetResult(true);
            });
            StatusFilterTappedCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                await OnStatusFilterTapped(p);
                tcs.SetResult(true);
            });

            CancelNewImportSetCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                await OnCancelNewImportSet(p);
                tcs.SetResult(true);
            });

            SaveNewImportSetCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                await OnSaveNewImportSet(p);
                tcs.SetResult(true);
            }, s => CanExecuteSaveNewImportSet);


            _importSetListStatusFilter = string.Empty;
            ImportSetViewModels = new List<ImportSetViewModel>();



            // Re-runs save validation whenever the case id, confirmation or description changes.
            this.WhenAny(
                HandleNewImportSetChanged,
                x => x.NewCaseId,
                x => x.NewConfirmCaseId,
                x => x.NewImportSetDescription);
        }

        /// <summary>
        /// Turns the form inputs into CanExecuteSaveNewImportSet. For a watched property, the case
        /// id must be non-empty. If the confirmation field is shown, the confirmation must match it
        /// ignoring case, so "ab12" and "AB12" pass. If a CaseIdPattern is configured, the case id
        /// must also match that regex, ignoring case.
        /// </summary>
        private void HandleNewImportSetChanged(string propertyName)
        {
            var canExecute = true;
            if(propertyName == nameof(NewCaseId) || propertyName == nameof(NewConfirmCaseId) || propertyName == nameof(NewImportSetDescription))
            {
                canExecute = canExecute && !string.IsNullOrEmpty(NewCaseId);
                if (canExecute && IsVisibleConfirmCaseId)
                {
                    canExecute = canExecute && !string.IsNullOrEmpty(NewConfirmCaseId) && string.Compare(NewCaseId, NewConfirmCaseId, ignoreCase: true) == 0;
                }
                if (canExecute && !string.IsNullOrEmpty(AppConfig.Current.CaseIdPattern))
                {
                    var rgx = new Regex(AppConfig.Current.CaseIdPattern, RegexOptions.IgnoreCase);
                    // Regex.IsMatch succeeds on a match anywhere in the input, so the configured
                    // pattern must carry its own anchors if the whole id has to fit.
                    canExecute = canExecute && rgx.IsMatch(NewCaseId);
                }
            }

            CanExecuteSaveNewImportSet = canExecute;
        }

        /// <summary>
        /// Clears the form and, when the navigation data is a string, uses it as the starting
        /// status filter. Any other data leaves the filter as it was.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            NewCaseId = string.Empty;
            NewConfirmCaseId = string.Empty;
            NewImportSetDescription = string.Empty;

            if (initData is string statusFilter)
            {
                this._importSetListStatusFilter = statusFilter;
            }
            
            _reloadRequired = true;
        }

        /// <summary>
        /// Runs when a page pushed from here pops back. The form is cleared and a reload is
        /// flagged, so that sets created or changed on that page are read again on the next
        /// appearance.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            NewCaseId = string.Empty;
            NewConfirmCaseId = string.Empty;
            NewImportSetDescription = string.Empty;
            _reloadRequired = true;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (_reloadRequired)
            {
                // Started without awaiting, so the page appears at once while ReloadData shows its
                // own loading dialog.
                ReloadData().RunForget();
            }

            // These subscriptions are paired with the Unsubscribe calls in ViewIsDisappearing, so
            // the handlers run only while this page is on screen.
            MessagingCenter.Subscribe<App, string>(this, AppMessages.ImportSetCompleted, async (s, a) =>
            {
                // The message may come from another thread, so the reload starts on the main thread.
                await DeviceHelper.RunOnMainThreadAsync(ReloadData);
            });

            MessagingCenter.Subscribe<HomePageModel, string>(this, AppMessages.ImportSetSummaryUpdated, async (m, x) =>
            {
                await CoreMethods.DisplayAlert("Notice", "Summary data needs to be refreshed", "Close");
            });
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Unsubscribe<App, string>(this, AppMessages.ImportSetCompleted);
            MessagingCenter.Unsubscribe<HomePageModel, string>(this, AppMessages.ImportSetSummaryUpdated);           
           
        }

        /// <summary>
        /// Clears the reload flag before loading, which keeps later appearances from starting a
        /// second load unless something sets the flag again. The repository's Initialization task
        /// is awaited before any query, so the read waits until the repository is ready.
        /// </summary>
        private async Task ReloadData()
        {
            IsBusy = true;
            _reloadRequired= false;
            using (_userDialogs.Loading("Loading - Please wait...", null, null, true))
            {
                await _localRepository.Initialization;
                
                var importSetList = (await _localRepository.GetImportSetsByRegistrationIdAsync(AppState.Current.RegistrationId)).Select(m => new ImportSetViewModel(m));

                // Fills the existing list in place, so the ImportSetViewModels setter does not run
                // and SelectedImportSet keeps its value. The list and its derived properties do
                // not notify on their own, which is why the RaisePropertyChanged calls follow.
                ImportSetViewModels.Clear();
                ImportSetViewModels.AddRange(importSetList);
                RaisePropertyChanged(nameof(ImportSetList));
                RaisePropertyChanged(nameof(ImportSetListGrouped));
                RaisePropertyChanged(nameof(NewImportSetsCount));
                RaisePropertyChanged(nameof(CompletedImportSetsCount));
                RaisePropertyChanged(nameof(PendingImportSetsCount));
                RaisePropertyChanged(nameof(AllImportSetsCount));
            }
            IsBusy = false;
        }

        public bool IsBusy
        {
            get { return this._isBusy; }
            // Besides its own notification, a change asks the show and filter commands to re-query
            // whether they can run.
            set
            {
                if (this._isBusy != value)
                {
                    this._isBusy = value;

                    ((FreshAwaitCommand)ShowImportSetCommand).ChangeCanExecute();
                    ((FreshAwaitCommand)StatusFilterTappedCommand).ChangeCanExecute();

                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }


        public List<ImportSetViewModel> ImportSetViewModels
        {
            get => _importSetViewModelList;
            // Replacing the list selects its first item, or null when the list is empty. No
            // property change is raised for the list itself.
            set {
                if (_importSetViewModelList != value)
                {
                    _importSetViewModelList = value;
                    SelectedImportSet = _importSetViewModelList.Count > 0 ? _importSetViewModelList.First() : null;
                }
            }
        }

        public IEnumerable<Grouping<string, ImportSetViewModel>> ImportSetListGrouped
        {
            // Builds a new collection on every read, keyed by the first character of Status, so
            // "NEW", "PENDING" and "COMPLETED" fall under "N", "P" and "C". The groups take their
            // order from ImportSetList, newest first.
            get
            {
                var observableList = new ObservableCollection<Grouping<string, ImportSetViewModel>>(
                ImportSetList
                    .GroupBy(importSet => importSet.Status[0].ToString())
                    .Select(importSetGroup => new Grouping<string, ImportSetViewModel>(importSetGroup.Key, importSetGroup)));
                return observableList;
            }
        }
        public IEnumerable<ImportSetViewModel> ImportSetList
        {
            // With no filter this returns every set; with a filter, only sets whose Status equals
            // it exactly. Both are ordered by DT_Created, newest first.
            get {
                if (string.IsNullOrEmpty(this._importSetListStatusFilter))
                {
                    return this._importSetViewModelList.OrderByDescending(x => x.DT_Created);
                }

                return this._importSetViewModelList.Where(x => x.Status == this._importSetListStatusFilter).OrderByDescending(y => y.DT_Created);
            }
        }
        public ImportSetViewModel SelectedImportSet
        {
            get => _selectedImportSet;
            set
            {
                if (_selectedImportSet != value)
                {
                    _selectedImportSet = value; 
                    RaisePropertyChanged(nameof(SelectedImportSet));
                }
            }
        }

        public string ImportSetListStatusFilter
        {
            get => this._importSetListStatusFilter;
            // Raises changes for the filtered and grouped views. The counts are left alone because
            // they are taken from the unfiltered list.
            set
            {
                if(this._importSetListStatusFilter != value )
                {
                    this._importSetListStatusFilter = value;
                    RaisePropertyChanged(nameof(ImportSetListStatusFilter));
                    RaisePropertyChanged(nameof(ImportSetList));
                    RaisePropertyChanged(nameof(ImportSetListGrouped));
                }
            }
        }

        /// <summary>
        /// The count properties read the whole unfiltered list and compare status strings exactly,
        /// so the filter does not change them.
        /// </summary>
        public int
            AllImportSetsCount => _importSetViewModelList.Count;

        public int
            NewImportSetsCount => _importSetViewModelList.Count(x => x.Status == "NEW");

        public int
            PendingImportSetsCount => _importSetViewModelList.Count(x => x.Status == "PENDING");

        public int
            CompletedImportSetsCount => _importSetViewModelList.Count(x => x.Status == "COMPLETED");

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if(_isRefreshing != value)
                {
                    _isRefreshing = value;
                    RaisePropertyChanged(nameof(IsRefreshing));                    
                }
            }
        }


        public bool IsVisibleNewImportDataView
        {
            get => _isVisibleNewImportDataView;
            set
            {
                if(_isVisibleNewImportDataView != value)
                {
                    _isVisibleNewImportDataView = value;
                    RaisePropertyChanged(nameof(IsVisibleNewImportDataView));
                }
            }
        }

        public String NewCaseId {
            get => _newCaseId;
            set
            {
                if(_newCaseId!=value)
                {
                    _newCaseId = value;
                    RaisePropertyChanged(nameof(NewCaseId));
                }
            }
        }

        public String NewConfirmCaseId
        {
            get => _newConfirmCaseId;
            set
            {
                if (_newConfirmCaseId != value)
                {
                    _newConfirmCaseId = value;
                    RaisePropertyChanged(nameof(NewConfirmCaseId));
                }
            }
        }


        public String NewImportSetDescription
        {
            get => _newImportSetDescription;
            set
            {
                if (_newImportSetDescription != value)
                {
                    _newImportSetDescription = value;
                    RaisePropertyChanged(nameof(NewImportSetDescription));
                }
            }
        }

        public String CaseIdLabel => AppConfig.Current.CaseIdLabel;
        public String ConfirmCaseIdLabel => AppConfig.Current.ConfirmCaseIdLabel;
        public String ImportSetDescriptionLabel => AppConfig.Current.ImportSetDescriptionLabel;

        public String CaseIdPlaceholder => AppConfig.Current.CaseIdPlaceholder;

        public bool IsVisibleConfirmCaseId => AppConfig.Current.IsVisibleConfirmCaseId;

        public bool IsVisibleImportSetDescription => AppConfig.Current.IsVisibleImportSetDescription;

        public ICommand AddCommand { get; }

        /// <summary>
        /// Opens the form with save disabled. Save is enabled again only when
        /// HandleNewImportSetChanged approves an edit.
        /// </summary>
        private async Task OnAdd(object p) {

            CanExecuteSaveNewImportSet = false;
            IsVisibleNewImportDataView = true;

            await Task.Delay(50);
        }

        public bool CanExecuteAdd => true;

        public ICommand CancelNewImportSetCommand { get; }

        /// <summary>
        /// Clears all three inputs before hiding the form, so the next time it opens it starts
        /// empty.
        /// </summary>
        private async Task OnCancelNewImportSet(object p)
        {
            NewCaseId = string.Empty;
            NewConfirmCaseId = string.Empty;
            NewImportSetDescription = string.Empty;
            IsVisibleNewImportDataView = false;

            await Task.Delay(50);
        }


        public ICommand SaveNewImportSetCommand { get; }

        /// <summary>
        /// Adds the created set to the list without raising change notifications. The list
        /// refreshes when the pushed page returns, because ReverseInit flags a reload and
        /// ViewIsAppearing then runs ReloadData. The form is cleared and hidden before the push,
        /// and the push is neither modal nor unanimated.
        /// </summary>
        private async Task OnSaveNewImportSet(object p)
        {
            var importSet = await _importManager.CreateImportSet(NewCaseId, NewImportSetDescription);
           
            this._importSetViewModelList.Add(new ImportSetViewModel(importSet));
            NewCaseId = string.Empty;
            NewConfirmCaseId = string.Empty;
            NewImportSetDescription = string.Empty;
            IsVisibleNewImportDataView = false;

            await CoreMethods.PushPageModel<NewImportSetPageModel>(importSet,false,true);
        }

        public bool CanExecuteSaveNewImportSet
        {
            get => _canExecuteSaveNewImportSet; 
            set
            {
                // Notifies bindings and re-queries SaveNewImportSetCommand, so the button's
                // enabled state follows every validation result.
                if( _canExecuteSaveNewImportSet != value)
                {
                    _canExecuteSaveNewImportSet = value;
                    RaisePropertyChanged(nameof(CanExecuteSaveNewImportSet));
                    ((FreshAwaitCommand)SaveNewImportSetCommand).ChangeCanExecute();
                }
            }
        }

        public ICommand ShowImportSetCommand { get; private set; }

        /// <summary>
        /// Ignores any parameter that is not an ImportSetViewModel. A set with status "NEW" opens
        /// on the creation page and any other status opens on the detail page. The reload flag is
        /// set after the push, so the list is read again when this page next appears.
        /// </summary>
        private async Task OnShowImportSet(object p)
        {
            var importSetVM = p as ImportSetViewModel;
            if (importSetVM != null)
            {
                var importSet = importSetVM.Model;
                if (importSetVM.Status == "NEW")
                {
                    await CoreMethods.PushPageModel<NewImportSetPageModel>(importSet, false, true);
                }
                else
                {
                    await CoreMethods.PushPageModel<ImportSetDetailPageModel>(importSet, false, true);
                }
                _reloadRequired= true;
            }
        }


        public Command RefreshImportSetListCommand { get; private set; }

        /// <summary>
        /// Returns at once while a refresh is already running, so repeated pulls cannot start
        /// overlapping reloads. Exceptions from ReloadData are discarded, and the finally block
        /// always clears IsRefreshing, which stops the refresh indicator.
        /// </summary>
        private async Task OnRefreshImportSetList()
        {
            if (IsRefreshing)
            {
                return;
            }
            IsRefreshing = true;

            try
            {
                await ReloadData();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public ICommand StatusFilterTappedCommand { get; private set; }

        /// <summary>
        /// Every branch stores the tapped value as the new filter, and the default branch casts it
        /// to string. The backing field is written directly, so the ImportSetListStatusFilter
        /// setter's notifications do not run, and the list and grouped views are raised by hand
        /// after the await. IsBusy is cleared in finally even if the update throws.
        /// </summary>
        private async Task OnStatusFilterTapped(object p)
        {
            IsBusy = true;
            try
            {
                await Task.Run(() =>
                {

                    switch (p)
                    {
                        case "PENDING":
                            _importSetListStatusFilter = "PENDING";
                            break;

                        case "COMPLETED":
                            this._importSetListStatusFilter = "COMPLETED";
                            break;

                        case "NEW":
                            this._importSetListStatusFilter = "NEW";
                            break;
                        
                        default:
                            this._importSetListStatusFilter = (string)p;
                            break;
                    }
                });

                // Raised after the await, back on the main thread.
                RaisePropertyChanged(nameof(ImportSetList));
                RaisePropertyChanged(nameof(ImportSetListGrouped));
            }
            finally
            {
                IsBusy = false;
            }
        }


    }

}
