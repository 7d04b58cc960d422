/*
 * Shows one import set and the files it holds. Init takes either an ImportSetModel or an
 * ImportSetViewModel, copies the case id and description into this page model's own fields, and
 * marks a reload as needed. ViewIsAppearing then reads the set's file records from the local
 * repository into FileList when the model reports files. The type lists, counts and visibility
 * flags are recomputed from FileList on every get, so they refresh only when their names are
 * raised. Tapping an image opens a photo browser over the image files, a double tap toggles
 * selection, and audio items play through a platform IAudioPlayback that is stopped when the view
 * disappears.
 */
using System;
using Xamarin.Forms;
using FreshMvvm;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using ZenraTro.Services;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using ZenraTro.Helpers;
using Plugin.Media;
using ZenraTro.Models;
using Plugin.Media.Abstractions;
using System.Collections.Specialized;
using Stormlion.PhotoBrowser;
using System.Collections.Generic;

namespace ZenraTro.PageModels
{
    class ImportSetDetailPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Set only by Init. It must be non-null before ViewIsAppearing and before the DT_Created,
        /// Status, count and progress getters run, because all of them dereference it.
        /// </summary>
        protected ImportSetModel _importSetModel;
        protected ILocalRepository _localRepository;
        protected IMobileImportManager _importManager;
        protected Acr.UserDialogs.IUserDialogs _userDialogs;
        protected IAudioPlayback _audioPlayback;

        /// <summary>
        /// Set by Init and cleared at the start of ReloadData, so later appearances of the page do
        /// not reload again until Init runs again.
        /// </summary>
        protected bool _reloadRequired;
        protected string _initAction = string.Empty;

        bool _isBusy;
        bool _isVisibleAudioPlayer;
        /// <summary>
        /// Starts at "IMAGE", so the photo list is the one shown before any type is chosen. The
        /// visibility getters compare it against the literals "IMAGE", "AUDIO" and "VIDEO".
        /// </summary>
        string _selectedFileType = "IMAGE";
        string _expandHideDetailText;
        bool _isVisibleDetail;
        string _caseIdPlaceholder;
        string _caseIdLabel;
        string _confirmCaseIdLabel;
        string _importSetDescriptionLabel;
        string _caseId;
        string _confirmCaseId;
        string _importSetDescription;
        string _selectedAudioFilePath = string.Empty;

        public ImportSetDetailPageModel(IMobileImportManager importManager, ILocalRepository localRepository, Acr.UserDialogs.IUserDialogs userDialogs)
        {
            this._importManager = importManager;
            this._localRepository = localRepository;
            this._userDialogs = userDialogs;

            // Resolved through DependencyService and not injected; the PlaybackFinished handler
            // hides the player when a recording ends, until the page is popped.
            _audioPlayback = DependencyService.Get<IAudioPlayback>();
            _audioPlayback.PlaybackFinished += HandlePlaybackFinished;
            // The event keeps a delegate that targets this page model, so the handler is detached
            // when the page is popped. Until then, a finished recording hides the player.
            PageWasPopped += (sender, args) => { _audioPlayback.PlaybackFinished -= HandlePlaybackFinished; };

            // Each command can always execute. The async handlers are started from the command
            // lambdas, and the commands do not await them.
            FileItemTappedCommand = new Command(async (x) => await OnFileItemTapped(x), s => { return true; });
            FileItemDoubleTappedCommand = new Command(async (x) => await OnFileItemDoubleTapped(x), s => { return true; });
            PlayAudioCommand = new Command(async (x) => await OnPlayAudio(x), s => { return true; });
            FileTypeChangedCommand = new Command(x => OnFileTypeChanged(x), s => { return true; });

            // FileList is created here, before Init, so Init can append a passed-in file list to
            // it.
            FileList = new ObservableRangeCollection<ImportFileViewModel>();
            FieldList = new ObservableCollection<UploadFieldViewModel>();
        }

        void HandlePlaybackFinished(object sender, EventArgs args)
        {
            IsVisibleAudioPlayer = false;
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // The labels are copied from AppConfig once per Init. The visibility flags further
            // down read AppConfig on every get instead.
            CaseIdLabel = AppConfig.Current.CaseIdLabel;
            ConfirmCaseIdLabel = AppConfig.Current.ConfirmCaseIdLabel;
            CaseIdPlaceholder = AppConfig.Current.CaseIdPlaceholder;
            ImportSetDescriptionLabel = AppConfig.Current.ImportSetDescriptionLabel;

            if (initData is ImportSetModel importSetModel)
            {
                _importSetModel = importSetModel;
            }

            // An ImportSetViewModel brings its own files, which are appended to FileList and do
            // not replace it. A reload on appearance clears that list and fills it from the
            // repository when the model's FileCount is above 0.
            if (initData is ImportSetViewModel importSetViewModel)
            {
                _importSetModel = importSetViewModel.Model;
                FileList.AddRange(importSetViewModel.FileList, NotifyCollectionChangedAction.Add);
            }

            // If initData is neither type and no earlier Init set the model, _importSetModel is
            // null here and this line throws a NullReferenceException.
            CaseId = _importSetModel.CaseId;
            ImportSetDescription = _importSetModel.Description;

            if (FileList == null) FileList = new ObservableRangeCollection<ImportFileViewModel>();
            // Flags a reload, so the next ViewIsAppearing fetches the file records from the
            // repository.
            _reloadRequired = true;
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // The reload runs only when it is flagged and the model reports files; for an empty
            // set, FileList keeps whatever Init put there. RunForget starts the reload without
            // awaiting it, so the page appears before loading finishes.
            if (_reloadRequired && _importSetModel.FileCount > 0)
            {
                ReloadData().RunForget();
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // If no playback service was resolved, the null-conditional yields false and nothing
            // is stopped. Playback is stopped and closed only while IsPlaying is true.
            if (_audioPlayback?.IsPlaying ?? false)
            {
                _audioPlayback.StopPlayback();
                _audioPlayback.ClosePlayback();

            }
        }

        private async Task ReloadData()
        {
            IsBusy = true;
            // The flag is cleared before the first await, so the page appearing again while this
            // load is still running does not start a second load.
            _reloadRequired = false;

            // The loading dialog stays up for the whole block and is dismissed when the using
            // statement disposes it.
            using (_userDialogs.Loading("Loading - Please wait...", null, null, true))
            {
                // Waits for the repository's initialization task before querying it.
                await _localRepository.Initialization;
                // Each record is wrapped in a new ImportFileViewModel, so selection state held by
                // the earlier view models is dropped on reload.
                var fileViewModels = from m in await _localRepository.GetImportFilesByLocalImportSetId(_importSetModel.LocalImportSetId)
                                     select new ImportFileViewModel(m);

                FileList.Clear();
                FileList.AddRange(fileViewModels, NotifyCollectionChangedAction.Add);

                // The derived lists and counts hold no notifications of their own, so they are
                // raised by name here. SelectedPhotoCount and IsVisiblePhotoSelector are not in
                // this set.
                RaisePropertyChanged("FileList");
                RaisePropertyChanged("FileCount");
                RaisePropertyChanged("PhotoFilesCount");
                RaisePropertyChanged("AudioFilesCount");
                RaisePropertyChanged("VideoFilesCount");
                RaisePropertyChanged("AudioFileList");
                RaisePropertyChanged("PhotoFileList");
                RaisePropertyChanged("VideoFileList");
            }
            IsBusy = false;
        }

        #region "Commands"

        public ICommand PlayAudioCommand { get; private set; }

        /// <summary>
        /// Playback starts only for an AUDIO item with a non-empty local path, and only when
        /// InitPlaybackAsync reports success. Any exception thrown on the way ends the handler
        /// silently.
        /// </summary>
        private async Task OnPlayAudio(object sender)
        {
            if (sender is ImportFileViewModel vm)
            {
                try
                {
                    if (vm.FileType == "AUDIO" && _audioPlayback != null)
                    {
                        bool success = !string.IsNullOrEmpty(vm.Model.LocalFilePath);
                        if (success)
                        {
                            success = await _audioPlayback.InitPlaybackAsync(vm.Model.LocalFilePath);
                        }
                        if (success)
                        {
                            _audioPlayback.StartPlayback();
                        }
                    }
                    await Task.Delay(10);
                }
                catch (Exception)
                {
                }
            }
        }

        public ICommand FileItemTappedCommand { get; private set; }

        private async Task OnFileItemTapped(object sender)
        {
            if (sender is ImportFileViewModel vm)
            {
                try
                {
                    switch (vm.FileType)
                    {
                        case "IMAGE":
                            List<Photo> items = FileList
                                    .Where(f => ((f.ImageUrl != string.Empty) && (f.FileType == "IMAGE")))
                                    .Select(f => new Photo { URL = string.Format("file:///{0}", f.Model.LocalFilePath), Title = f.FileName })
                                    .ToList();
                            // The start index is found by matching titles. If two images share a
                            // file name, the browser opens at the first of them; if the tapped
                            // item was filtered out, the index is -1.
                            int index = items.FindIndex(p => p.Title == vm.FileName);
                            new PhotoBrowser()
                            {
                                Photos = items,
                                ActionButtonPressed = (buttonIndex) => { Stormlion.PhotoBrowser.PhotoBrowser.Close(); },
                                StartIndex = index
                            }.Show();
                            break;
                        case "AUDIO":
                            // do nothing
                            break;
                        case "VIDEO":
                            // do nothing
                            break;
                        default:
                            // do nothing
                            break;
                    }
                    await Task.Delay(10);
                }
                catch (Exception)
                {
                }
            }
        }

        public ICommand FileItemDoubleTappedCommand { get; private set; }

        private async Task OnFileItemDoubleTapped(object sender)
        {
            if (sender is ImportFileViewModel vm)
            {
                // Toggles selection; the selector's count and visibility derive from it.
                vm.IsSelected = !vm.IsSelected;
                RaisePropertyChanged(nameof(SelectedPhotoCount));
                RaisePropertyChanged(nameof(IsVisiblePhotoSelector));
            }
            await Task.Delay(10);
        }

        public ICommand FileTypeChangedCommand { get; private set; }

        /// <summary>
        /// The SelectedFileType setter raises only its own name, so the list and selector flags
        /// that derive from it are raised here.
        /// </summary>
        private void OnFileTypeChanged(object p)
        {
            RaisePropertyChanged(nameof(IsVisibleAudioFileList));
            RaisePropertyChanged(nameof(IsVisiblePhotoFileList));
            RaisePropertyChanged(nameof(IsVisibleVideoFileList));
            RaisePropertyChanged(nameof(IsVisiblePhotoSelector));
        }

        #endregion

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if(_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        #region "VISIBILITY BINDABLE PROPERTIES"

        public bool IsVisibleCameraButton { get { return AppConfig.Current.IsVisiblePhotoCamera; } }
        public bool IsVisibleGalleryButton { get { return AppConfig.Current.IsVisiblePhotoGallery; } }
        public bool IsVisibleAudioButton { get { return AppConfig.Current.IsVisibleAudio; } }
        public bool IsVisibleAudioFileType { get { return AppConfig.Current.IsVisibleAudio; } }
        public bool IsVisibleVideoFileType { get { return AppConfig.Current.IsVisibleVideo; } }
        /// <summary>
        /// These getters compare SelectedFileType against string literals, so any other value hides
        /// all three lists.
        /// </summary>
        public bool IsVisiblePhotoFileList { get { return "IMAGE" == SelectedFileType; } }
        public bool IsVisibleAudioFileList { get { return "AUDIO" == SelectedFileType; } }
        public bool IsVisibleVideoFileList { get { return "VIDEO" == SelectedFileType; } }
        public bool IsVisibleActionLabel { get { return true; } }

        public bool IsVisibleAudioPlayer
        {
            get { return _isVisibleAudioPlayer; }
            set
            {
                if (_isVisibleAudioPlayer != value)
                {
                    _isVisibleAudioPlayer = value;
                    RaisePropertyChanged(nameof(IsVisibleAudioPlayer));
                }
            }
        }

        public string ExpandHideDetailText
        {
            get { return _expandHideDetailText; }
            set
            {
                if (_expandHideDetailText != value)
                {
                    _expandHideDetailText = value;
                    RaisePropertyChanged(nameof(ExpandHideDetailText));
                }
            }
        }

        public bool IsVisibleDetail
        {
            get { return _isVisibleDetail; }
            set
            {
                if (_isVisibleDetail != value)
                {
                    _isVisibleDetail = value;
                    RaisePropertyChanged(nameof(IsVisibleDetail));
                }
            }
        }

        /// <summary>
        /// Reads the page model's own fields, not the ImportSetModel. Both ids must be non-empty
        /// and equal when case is ignored: "ab12" and "AB12" pass, while "ab12" and an empty
        /// confirmation fail.
        /// </summary>
        public bool IsModelValid
        {
            get
            {
                return !string.IsNullOrEmpty(_caseId)
                    && !string.IsNullOrEmpty(_confirmCaseId)
                    && (string.Compare(_caseId, _confirmCaseId, true) == 0);
            }
        }

        #endregion

        public ImportSetModel ImportSetModel
        {
            get { return _importSetModel; }
        }

        #region "Import Set Properties Page Variables"

        public string CaseIdPlaceholder
        {
            get { return _caseIdPlaceholder; }
            set
            {
                if (_caseIdPlaceholder != value)
                {
                    _caseIdPlaceholder = value;
                    RaisePropertyChanged(nameof(CaseIdPlaceholder));
                }
            }
        }

        public string CaseIdLabel
        {
            get { return _caseIdLabel; }
            set
            {
                if (_caseIdLabel != value)
                {
                    _caseIdLabel = value;
                    RaisePropertyChanged(nameof(CaseIdLabel));
                }
            }
        }

        public string ConfirmCaseIdLabel
        {
            get { return _confirmCaseIdLabel; }
            set
            {
                if (_confirmCaseIdLabel != value)
                {
                    _confirmCaseIdLabel = value;
                    RaisePropertyChanged(nameof(ConfirmCaseIdLabel));
                }
            }
        }

        public string ImportSetDescriptionLabel
        {
            get { return _importSetDescriptionLabel; }
            set
            {
                if (_importSetDescriptionLabel != value)
                {
                    _importSetDescriptionLabel = value;
                    RaisePropertyChanged(nameof(ImportSetDescriptionLabel));
                }
            }
        }

        public string CaseId
        {
            get { return _caseId; }
            set
            {
                if (_caseId != value)
                {
                    _caseId = value;
                    RaisePropertyChanged(nameof(CaseId));
                }
            }
        }

        public string ConfirmCaseId
        {
            get { return _confirmCaseId; }
            set
            {
                if (_confirmCaseId != value)
                {
                    _confirmCaseId = value;
                    RaisePropertyChanged(nameof(ConfirmCaseId));
                }
            }
        }

        public string ImportSetDescription
        {
            get { return _importSetDescription; }
            set
            {
                if (_importSetDescription != value)
                {
                    _importSetDescription = value;
                    RaisePropertyChanged(nameof(ImportSetDescription));
                }
            }
        }

        public ObservableCollection<UploadFieldViewModel> FieldList { get; set; }

        public ObservableRangeCollection<ImportFileViewModel> FileList { get; set; }

        /// <summary>
        /// Each get filters FileList into a new list, so a binding sees changes only when this name
        /// is raised.
        /// </summary>
        public IList<ImportFileViewModel> PhotoFileList
        {
            get { return FileList.Where(f => f.FileType == "IMAGE").ToList(); }
        }

        public IList<ImportFileViewModel> AudioFileList
        {
            get { return FileList.Where(f => f.FileType == "AUDIO").ToList(); }
        }

        public IList<ImportFileViewModel> VideoFileList
        {
            get { return FileList.Where(f => f.FileType == "VIDEO").ToList(); }
        }

        public DateTimeOffset DT_Created { get { return _importSetModel.DT_Created; } }
        public string Status { get { return _importSetModel.Status; } }
        /// <summary>
        /// These counts are recomputed from the loaded FileList on each get, while the progress
        /// values use the model's stored FileCount, and the two can differ.
        /// </summary>
        public int FileCount { get { return FileList.Count(); } }
        public int PhotoFilesCount { get { return FileList.Where(f => f.FileType == "IMAGE").Count(); } }
        public int AudioFilesCount { get { return FileList.Where(f => f.FileType == "AUDIO").Count(); } }
        public int VideoFilesCount { get { return FileList.Where(f => f.FileType == "VIDEO").Count(); } }

        public int UploadedFileCount { get { return _importSetModel.UploadedCount; } }
        public int ImportedFileCount { get { return _importSetModel.ImportedCount; } }

        /// <summary>
        /// This is the fraction of files uploaded: for example, 3 uploaded out of 12 gives 0.25.
        /// When the model's FileCount is 0, the result is 0 and no division takes place.
        /// </summary>
        public double UploadProgress
        {
            get
            {
                double p = 0;
                if (_importSetModel.FileCount > 0)
                {
                    p = (double)_importSetModel.UploadedCount / _importSetModel.FileCount;
                }

                return p;
            }
        }

        /// <summary>
        /// This is the same ratio for imported files: for example, 6 imported out of 12 gives 0.5,
        /// and a FileCount of 0 gives 0.
        /// </summary>
        public double VerifyProgress
        {
            get
            {
                double p = 0;
                if (_importSetModel.FileCount > 0)
                {
                    p = (double)_importSetModel.ImportedCount / _importSetModel.FileCount;
                }

                return p;
            }
        }

        public bool HasProgress
        {
            // This is an exact, case-sensitive match on "PENDING", and a null Status throws here.
            get { return Status.Equals("PENDING"); }
        }

        public bool IsVisibleConfirmCaseId { get { return AppConfig.Current.IsVisibleConfirmCaseId; } }

        public bool IsVisibleImportSetDescription { get { return AppConfig.Current.IsVisibleImportSetDescription; } }

        #endregion

        public string SelectedFileType
        {
            get { return _selectedFileType; }
            set
            {
                if (_selectedFileType != value)
                {
                    _selectedFileType = value;
                    RaisePropertyChanged(nameof(SelectedFileType));
                }
            }
        }

        public string SelectedAudioFilePath
        {
            get { return _selectedAudioFilePath; }
            set
            {
                if (_selectedAudioFilePath != value)
                {
                    _selectedAudioFilePath = value;
                    RaisePropertyChanged(nameof(SelectedAudioFilePath));
                }
            }
        }

        public IAudioPlayback AudioPlayback
        {
            get { return _audioPlayback; }
        }

        public double ScrollPosition { get; set; }

        public int SelectedPhotoCount
        {
            // Counts the image items toggled on by a double tap; audio and video selections are
            // not counted.
            get { return PhotoFileList.Where(f => f.IsSelected).Count(); }
        }

        public bool IsVisiblePhotoSelector
        {
            // The selector shows only when at least one image is selected and the image list is
            // the one currently shown.
            get { return SelectedPhotoCount > 0 && SelectedFileType == "IMAGE"; }
        }
    }
}
