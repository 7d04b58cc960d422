using System;
using FreshMvvm;
using System.Windows.Input;
using System.Threading.Tasks;
using ZenraTro.Services;
using ZenraTro.Models;

namespace ZenraTro.PageModels
{
    /// <summary>
    /// Page model for adding a new import set or editing an existing one; Init decides which mode
    /// applies from the data passed in.
    /// </summary>
    class ImportSetDataPageModel : FreshBasePageModel
    {
        protected ILocalRepository _localRepository;
        protected IMobileImportManager _importManager;
        protected Acr.UserDialogs.IUserDialogs _userDialogs;
        bool _isNewImportSet;
        string _confirmCaseId = string.Empty;
        string _saveActionText = string.Empty;
        (string CaseId, string Description) _originalValues;

        public ImportSetDataPageModel(IMobileImportManager importManager, ILocalRepository localRepository, Acr.UserDialogs.IUserDialogs userDialogs)
        {
            _localRepository = localRepository;
            _importManager = importManager;
            _userDialogs = userDialogs;

            // FreshAwaitCommand waits on the task source, so the command stays busy until the save
            // has finished and the completion result is set, also when the save fails.
            SaveCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                try
                {
                    await OnSave(p);
                }
                catch (Exception ex)
                {
                    await _userDialogs.AlertAsync(ex.Message, "Save Problem");
                }
                tcs.SetResult(true);
            }, s => CanExecuteSave);

            CancelCommand = new FreshAwaitCommand(async (p, tcs) =>
            {
                await OnCancel(p);
                tcs.SetResult(true);
            }, s => CanExecuteCancel);
        }

        public ImportSetModel ImportSet { get; set; }

        #region "Setting labels"

        public string CaseIdLabel { get { return AppConfig.Current.CaseIdLabel; } }
        public string CaseIdPlaceholder { get { return AppConfig.Current.CaseIdPlaceholder; } }
        public string ConfirmCaseIdLabel { get { return AppConfig.Current.ConfirmCaseIdLabel; } }
        public string ImportSetDescriptionLabel { get { return AppConfig.Current.ImportSetDescriptionLabel; } }

        public bool IsVisibleConfirmCaseId { get { return AppConfig.Current.IsVisibleConfirmCaseId; } }
        public bool IsVisibleImportSetDescription { get { return AppConfig.Current.IsVisibleImportSetDescription; } }

        #endregion

        #region "Model Fields"

        /// <summary>
        /// Reads and writes go straight through to ImportSet; Cancel puts back the values that an
        /// edited set came with.
        /// </summary>
        public string CaseId
        {
            get { return ImportSet.CaseId; }
            set
            {
                if (ImportSet.CaseId != value)
                {
                    ImportSet.CaseId = value;
                    RaisePropertyChanged(nameof(CaseId));
                    ((FreshAwaitCommand)SaveCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Held only on the page model and never copied to ImportSet; Save needs it to match the
        /// case id when it is shown.
        /// </summary>
        public string ConfirmCaseId
        {
            get { return _confirmCaseId; }
            set
            {
                if (_confirmCaseId != value)
                {
                    _confirmCaseId = value;
                    RaisePropertyChanged(nameof(ConfirmCaseId));
                    ((FreshAwaitCommand)SaveCommand).ChangeCanExecute();
                }
            }
        }

        public string ImportSetDescription
        {
            get { return ImportSet.Description; }
            set
            {
                if (ImportSet.Description != value)
                {
                    ImportSet.Description = value;
                    RaisePropertyChanged(nameof(ImportSetDescription));
                }
            }
        }

        #endregion

        #region "Save and Cancel Buttons"

        public string SaveActionText
        {
            get { return _saveActionText; }
            set
            {
                if (_saveActionText != value)
                {
                    _saveActionText = value;
                    RaisePropertyChanged(nameof(SaveActionText));
                }
            }
        }

        public bool IsNewImportSet
        {
            get { return _isNewImportSet; }
            set
            {
                if (_isNewImportSet != value)
                {
                    _isNewImportSet = value;
                    RaisePropertyChanged(nameof(IsNewImportSet));
                }
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // A null init means a new, empty set with the "Add" caption; an ImportSetModel means
            // editing that instance in place with "Save", its case id already confirmed. Any other
            // type leaves ImportSet null, and the CaseId and description getters would then throw.
            if (initData == null)
            {
                ImportSet = new ImportSetModel();
                IsNewImportSet = true;
                SaveActionText = "Add";
            }
            else if (initData is ImportSetModel importSet)
            {
                this.ImportSet = importSet;
                _originalValues = (ImportSet.CaseId, ImportSet.Description);
                ConfirmCaseId = ImportSet.CaseId;
                IsNewImportSet = false;
                SaveActionText = "Save";
            }
        }

        #endregion

        #region "Cancel"

        public ICommand CancelCommand { get; private set; }

        private async Task OnCancel(object p)
        {
            // Pops without returning data, so the caller's ReverseInit receives nothing on cancel.
            if (!IsNewImportSet)
                (ImportSet.CaseId, ImportSet.Description) = _originalValues;
            await CoreMethods.PopPageModel(false, true);
        }

        public bool CanExecuteCancel { get { return true; } }

        #endregion

        #region "Save"

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// A new set is created through the import manager, and the created model becomes
        /// ImportSet, while an existing set is written straight to the local repository; both
        /// paths then pop with ImportSet as the returned data.
        /// </summary>
        private async Task OnSave(object p)
        {
            if (IsNewImportSet)
            {
                ImportSet = await _importManager.CreateImportSet(ImportSet.CaseId, ImportSet.Description);
            }
            else
            {
                await _localRepository.SaveImportSetAsync(ImportSet);
            }

            await CoreMethods.PopPageModel(ImportSet, false, true);
        }

        public bool CanExecuteSave { get { return !IsVisibleConfirmCaseId || string.Compare(CaseId, ConfirmCaseId, true) == 0; } }

        #endregion
    }
}
