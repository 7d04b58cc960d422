/*
 * Drives the screen where one import set is assembled, reviewed and then either uploaded or
 * discarded. Init receives the set in one of three shapes. ViewIsAppearing reloads its files from
 * the local repository when the set already has files, and runs any one-shot start action. Camera,
 * gallery and audio commands register new files through the import manager and append them to
 * FileList. FileList is the single master list: the per-type lists, counts and selection counts
 * are recomputed from it on every read, so every mutation is followed by RaisePropertyChanged for
 * those derived names and by ChangeCanExecute on the commands whose guards may have changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ZenraTro.Helpers;
using ZenraTro.Models;
using ZenraTro.Services;
using DLToolkit.Forms.Controls;
using FreshMvvm;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Stormlion.PhotoBrowser;
using Xamarin.Forms;

namespace ZenraTro.PageModels
{
    internal class NewImportSetPageModel : FreshBasePageModel
    {
        // Init Params
        public ImportSetModel _importSetModel;

        /// <summary>
        /// One-shot start action taken from InitOptions ("CAMERA", "GALLERY" or "AUDIO", compared
        /// without case). ViewIsAppearing runs it on the first appearance and then resets it to
        /// empty.
        /// </summary>
        protected string _initAction = string.Empty;
        // References to Services
        protected ILocalRepository _localRepository;
        protected IMobileImportManager _importManager;
        protected IUserDialogs _userDialogs;
        protected IAudioPlayback _audioPlayback;
        protected IAudioRecorderApp _audioRecorder;

        // Page Control
        protected bool _reloadRequired;
        /// <summary>
        /// Starts true. CanExecuteCancelImport combines it with the edit view being hidden.
        /// </summary>
        protected bool _canExecuteCancelImport = true;
        bool _canExecuteSaveEditImport;
        /// <summary>
        /// Result of the last HandleEditImportSetChanged run, or forced false by OnEditImport. It
        /// gates both the Save command and OnSaveEditImport itself.
        /// </summary>
        bool _isEditModelValid;
        bool _isBusy;
        bool _isVisibleAudioPlayer;
        string _expandHideDetailText;
        bool _isVisibleEditImportDataView;

        /// <summary>
        /// Caption texts copied from AppConfig in Init. They are also used as the first line of the
        /// confirm dialogs.
        /// </summary>
        string _caseIdPlaceholder;
        string _caseIdLabel;
        string _confirmCaseIdLabel;
        string _importSetDescriptionLabel;

        /// <summary>
        /// Committed case id and its confirmation. CanExecuteCamera compares these fields, not the
        /// Edit* buffers.
        /// </summary>
        string _caseId;
        string _confirmCaseId;
        string _importSetDescription;

        /// <summary>
        /// Edit buffers filled by OnEditImport and validated on change. They reach _importSetModel
        /// only through OnSaveEditImport.
        /// </summary>
        string _editCaseId;
        string _editConfirmCaseId;
        string _editImportSetDescription;

        /// <summary>
        /// Chooses which per-type list and selector the view shows ("IMAGE", "AUDIO" or "VIDEO").
        /// The add commands switch it to the type they add, so the new file is visible.
        /// </summary>
        string _selectedFileType = "IMAGE";
        string _selectedAudioFilePath = string.Empty;


        /// <summary>
        /// Only the import manager, repository and dialogs are injected. Playback and recording are
        /// platform services resolved through DependencyService.
        /// </summary>
        public NewImportSetPageModel(IMobileImportManager importManager, ILocalRepository localRepository, IUserDialogs userDialogs)
        {
            _importManager = importManager;
            _localRepository = localRepository;
            _userDialogs = userDialogs;

            // Dereferenced right below to subscribe, so an IAudioPlayback implementation must be
            // registered for this constructor to complete.
            _audioPlayback = DependencyService.Get<IAudioPlayback>();
            _audioRecorder = DependencyService.Get<IAudioRecorderApp>();
            // Hides the player once a clip ends, so the view never shows a player with nothing
            // playing. The handler is removed when the page is popped.
            _audioPlayback.PlaybackFinished += HandlePlaybackFinished;

            // Each CanExecute lambda reads its guard property only when the command is queried, so
            // state changes take effect only after the matching Command.ChangeCanExecute call
            // elsewhere in this class.
            EditImportCommand = new Command(x => OnEditImport(x), (s) => CanExecuteEditImport);
            SaveEditImportCommand = new Command(async x => await OnSaveEditImport(x), (s) => CanExecuteSaveEditImport);
            CancelEditImportCommand = new Command(async x => await OnCancelEditImport(x), (s) => CanExecuteCancelEditImport);
            SubmitImportCommand = new Command(async x => await OnSubmitImport(x), (s) => CanExecuteSubmitImport);
            CancelImportCommand = new Command(async x => await OnCancelImport(x), (s) => CanExecuteCancelImport);
            CameraCommand = new Command(async x => await OnCamera(x), (s) => CanExecuteCamera);
            GalleryCommand = new Command(async x => await OnGallery(x), (s) => CanExecuteGallery);
            AudioCommand = new Command(async x => await OnAudio(x), (s) => CanExecuteAudio);
            VideoCommand = new Command(async x => await OnVideo(x), (s) => CanExecuteVideo);
            // These always report executable. Their handlers check that the parameter is an
            // ImportFileViewModel and do nothing otherwise.
            FileItemTappedCommand = new Command(async x => await OnFileItemTapped(x), (s) => true);
            FileItemDoubleTappedCommand = new Command(async x => await OnFileItemDoubleTapped(x), (s) => true);
            PlayAudioCommand = new Command(async x => await OnPlayAudio(x), (s) => true);
            EditAudioCommand = new Command(async x => await OnEditAudio(x), (s) => true);
            RemoveAudioCommand = new Command(async x => await OnRemoveAudio(x), (s) => true);
            FileTypeChangedCommand = new Command(x => OnFileTypeChanged(x), (s) => true);

            PhotoSelectionChangedCommand = new Command(x => OnPhotoSelectionChangedCommand(x), (s) => true);
            PhotoSelectAllCommand = new Command(x => OnPhotoSelectAllCommand(x), (s) => true);
            PhotoUnselectAllCommand = new Command(x => OnPhotoUnselectAllCommand(x), (s) => true);
            PhotoDeleteSelectedCommand = new Command(x => OnPhotoDeleteSelectedCommand(x), (s) => true);
            PhotoEditSelectedCommand = new Command(x => OnPhotoEditSelectedCommand(x), (s) => true);

            AudioSelectionChangedCommand = new Command(x => OnAudioSelectionChangedCommand(x), (s) => true);
            AudioSelectAllCommand = new Command(x => OnAudioSelectAllCommand(x), (s) => true);
            AudioUnselectAllCommand = new Command(x => OnAudioUnselectAllCommand(x), (s) => true);
            AudioDeleteSelectedCommand = new Command(x => OnAudioDeleteSelectedCommand(x), (s) => true);
            AudioEditSelectedCommand = new Command(x => OnAudioEditSelectedCommand(x), (s) => true);

            // Created here so that Init can AddRange into it when given an ImportSetViewModel.
            FileList = new ObservableRangeCollection<ImportFileViewModel>();
            FieldList = new ObservableCollection<UploadFieldViewModel>();

            // Re-validates the edit form when any of the three Edit* properties changes. The
            // handler receives the property name.
            this.WhenAny(HandleEditImportSetChanged, x => x.EditCaseId, x => x.EditConfirmCaseId, x => x.EditImportSetDescription);
            // Pairs with the PlaybackFinished subscription above.
            PageWasPopped += HandlePageWasPopped;
        }

        /// <summary>
        /// Sets IsEditModelValid from the edit buffers. The case id must be non-empty. When the
        /// confirm field is shown, the confirmation must be non-empty and equal to the case id
        /// ignoring case. When AppConfig supplies a pattern, the case id must match it. Example:
        /// EditCaseId "ab12" with EditConfirmCaseId "AB12" passes the confirm check, because
        /// string.Compare is called with ignoreCase true.
        /// </summary>
        void HandleEditImportSetChanged(string propertyName)
        {
            // Starts true, so a call with any other property name marks the model valid without
            // checking anything.
            bool isValid = true;

            if (propertyName == "EditCaseId" || propertyName == "EditConfirmCaseId" || propertyName == "EditImportSetDescription")
            {
                isValid = isValid && (!string.IsNullOrEmpty(this.EditCaseId));
                // The confirmation is only checked when the configuration shows the confirm field.
                // Otherwise its value is ignored.
                if (isValid && IsVisibleConfirmCaseId)
                {
                    isValid = isValid && (!string.IsNullOrEmpty(this.EditConfirmCaseId) && string.Compare(this.EditCaseId, this.EditConfirmCaseId, true) == 0);
                }

                // An empty pattern means no format check. The Regex is rebuilt on each call and
                // matched ignoring case, and IsMatch finds the pattern anywhere in the id unless
                // the pattern anchors itself.
                if (isValid && !string.IsNullOrEmpty(AppConfig.Current.CaseIdPattern))
                {
                    Regex re = new Regex(AppConfig.Current.CaseIdPattern, RegexOptions.IgnoreCase);
                    isValid = isValid && (re.IsMatch(EditCaseId));
                }
            }

            // Going through the property setter refreshes SaveEditImportCommand when validity
            // flips.
            this.IsEditModelValid = isValid;
        }

        void HandlePageWasPopped(object sender, EventArgs e)
        {
            // After the page is popped, finishing a clip no longer touches this page model.
            _audioPlayback.PlaybackFinished -= HandlePlaybackFinished;
        }

        /// <summary>
        /// Hides the player view once the playback service reports the clip has ended.
        /// </summary>
        void HandlePlaybackFinished(object sender, EventArgs args)
        {
            IsVisibleAudioPlayer = false;
        }

        /// <summary>
        /// Reads AppConfig captions, resolves the model from initData, copies the model's case id
        /// and description into the displayed fields, and refreshes the camera guard, which depends
        /// on those fields.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            _reloadRequired = true;

            CaseIdLabel = AppConfig.Current.CaseIdLabel;
            ConfirmCaseIdLabel = AppConfig.Current.ConfirmCaseIdLabel;
            CaseIdPlaceholder = AppConfig.Current.CaseIdPlaceholder;
            ImportSetDescriptionLabel = AppConfig.Current.ImportSetDescriptionLabel;
            ExpandHideDetailText = "+";

            // Every open starts outside edit mode, so the submit, cancel and edit guards start
            // from a known state.
            IsVisibleEditImportDataView = false;

            // Accepted shapes: a bare ImportSetModel; an ImportSetViewModel, whose already-built
            // file list is shown at once; or InitOptions, which also carries a start action.
            if (initData is ImportSetModel importSetModel)
            {
                _importSetModel = importSetModel;
            }
            else if (initData is ImportSetViewModel importSetViewModel)
            {
                _importSetModel = importSetViewModel.Model;
                // These entries are replaced by ReloadData on appearance whenever the model's
                // FileCount is above zero.
                FileList.AddRange(importSetViewModel.FileList);

            }
            else if (initData is InitOptions options)
            {
                _importSetModel = options.Model;
                _initAction = options.InitAction;
            }

            // ConfirmCaseId is seeded with the same value, so for an existing set with a case id,
            // CanExecuteCamera's match check passes without any typing.
            CaseId = _importSetModel.CaseId;
            ConfirmCaseId = _importSetModel.CaseId;

            ImportSetDescription = _importSetModel.Description;

            if (FileList == null)
                FileList = new ObservableRangeCollection<ImportFileViewModel>();

            ((Command)CameraCommand).ChangeCanExecute();
            _reloadRequired = true;
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // A new set with FileCount 0 skips the repository call entirely. The reload runs
            // without being awaited, so the start action below can begin before loading finishes.
            if (_reloadRequired && _importSetModel.FileCount > 0)
                  ReloadData().RunForget();

            // Runs the requested action once. An unrecognised value only raises an alert and is
            // still cleared.
            if (!string.IsNullOrEmpty(_initAction))
            {
                if (string.Compare(_initAction, "CAMERA", true) == 0)
                {
                    CameraCommand.Execute(null);
                }
                else if (string.Compare(_initAction, "GALLERY", true) == 0)
                {
                    GalleryCommand.Execute(null);
                }
                else if (string.Compare(_initAction, "AUDIO", true) == 0)
                {
                    AudioCommand.Execute(null);
                }
                else
                {
                    _userDialogs.Alert($"Unknown action: {_initAction}");
                }

                // Cleared so later appearances of this page do not repeat the action.
                _initAction = string.Empty;
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Playback is stopped and closed only when something is playing. A null service is
            // treated as not playing.
            if (_audioPlayback?.IsPlaying ?? false)
            {
                _audioPlayback.StopPlayback();
                _audioPlayback.ClosePlayback();
            }

        }

        /// <summary>
        /// Replaces FileList with the set's files from the local repository, under a loading dialog
        /// that is dismissed when the using block ends.
        /// </summary>
        async Task ReloadData()
        {
            IsBusy = true;
            // Cleared before the first await, so an appearance during the load does not start a
            // second reload.
            _reloadRequired = false;

            using (_userDialogs.Loading("Loading - Please wait...", null, null, true))
            {
                // Waits for the repository's own initialisation before querying it.
                await _localRepository.Initialization;

                var importFiles = await _localRepository.GetImportFilesByLocalImportSetId(_importSetModel.LocalImportSetId);

                // Select is lazy. The view models are created when AddRange enumerates it, after
                // the Clear.
                var fileList = importFiles.Select(m => new ImportFileViewModel(m));

                FileList.Clear();
                FileList.AddRange(fileList);

                // The per-type lists and counts are computed properties with no notification of
                // their own, so each name is raised here after the list is replaced.
                RaisePropertyChanged("FileList");
                RaisePropertyChanged("PhotoFilesCount");
                RaisePropertyChanged("AudioFilesCount");
                RaisePropertyChanged("VideoFilesCount");
                RaisePropertyChanged("AudioFileList");
                RaisePropertyChanged("PhotoFileList");
                RaisePropertyChanged("VideoFileList");
            }

            IsBusy = false;
        }

        #region Audio Item Events

        public ICommand PlayAudioCommand { get; private set; }
        /// <summary>
        /// Plays an audio entry's local file. Playback starts only if the path is non-empty and
        /// InitPlaybackAsync returns true. Any exception is caught and ignored, so a failed play
        /// leaves the page unchanged.
        /// </summary>
        async Task OnPlayAudio(object sender)
        {
            if (sender is ImportFileViewModel fileViewModel)
            {
                try
                {
                    if (fileViewModel.FileType == "AUDIO" && _audioPlayback != null)
                    {
                        bool result = !string.IsNullOrEmpty(fileViewModel.Model.LocalFilePath);

                        if (result)
                        {
                            result = await _audioPlayback.InitPlaybackAsync(fileViewModel.Model.LocalFilePath);
                        }

                        if (result)
                        {
                            _audioPlayback.StartPlayback();
                        }
                    }

                    await Task.Delay(10);
                }
                catch (Exception exc)
                { }
            }
        }

        public ICommand RemoveAudioCommand { get; }
        /// <summary>
        /// Asks for confirmation, then deletes through the import manager. The entry leaves
        /// FileList only if the manager reports success, so a failed removal keeps it listed.
        /// </summary>
        async Task OnRemoveAudio(object sender)
        {
            if (sender is ImportFileViewModel fileViewModel)
            {
                string msg = $"Permanently delete audio file [{fileViewModel.FileName}]?";
                var result = await _userDialogs.ConfirmAsync(msg, "Confirm Delete Audio", "Delete");
                if (result)
                {
                    var removed = await _importManager.RemoveImportFileAsync(_importSetModel, fileViewModel.Model);
                    if (removed)
                    {
                        FileList.Remove(fileViewModel);
                        RaisePropertyChanged("AudioFileList");
                        RaisePropertyChanged("AudioFilesCount");
                    }
                }
            }
        }

        public ICommand EditAudioCommand { get; }
        /// <summary>
        /// Only shows a "Not implemented" alert, whatever item was passed.
        /// </summary>
        async Task OnEditAudio(object sender)
        {
            await _userDialogs.AlertAsync("Not implemented");
        }

        #endregion

        #region File Item Events

        public ICommand FileItemTappedCommand { get; private set; }
        /// <summary>
        /// Tapping an image opens a full-screen browser over all images, newest first. Tapping an
        /// audio entry toggles its selection instead. Exceptions from either path are caught and
        /// ignored.
        /// </summary>
        async Task OnFileItemTapped(object sender)
        {
            if (sender is ImportFileViewModel fileViewModel)
            {
                try
                {
                    if (fileViewModel.FileType == "IMAGE")
                    {
                        // Counts every IMAGE entry, including ones the filter below drops for an
                        // empty ImageUrl, so the denominator in the titles can exceed the number
                        // of photos shown.
                        int photoCount = PhotoFilesCount;
                        // Example: three images created at times t1 < t2 < t3 become [t3, t2, t1]
                        // with titles "1 / 3", "2 / 3" and "3 / 3", each followed by a new line
                        // and that entry's caption.
                        var photos = FileList.Where(f => f.ImageUrl != string.Empty && f.FileType == "IMAGE")
                            .OrderByDescending(f => f.DT_Created)
                            .Select((f, index) =>
                            {
                                var p = new Stormlion.PhotoBrowser.Photo();
                                p.URL = $"file:///{f.Model.LocalFilePath}";
                                p.Title = $"{(index + 1)} / {photoCount}{Environment.NewLine}{f.Caption}";
                                return p;
                            }).ToList();
                        // The start position is found by comparing the same file URL string.
                        // Tapping the t2 image in the example gives 1. FindIndex returns -1 if the
                        // tapped entry was filtered out.
                        int startIndex = photos.FindIndex(p => p.URL == $"file:///{fileViewModel.Model.LocalFilePath}");
                        var photoBrowser = new Stormlion.PhotoBrowser.PhotoBrowser()
                        {
                            Photos = photos,
                            ActionButtonPressed = (index) => { Stormlion.PhotoBrowser.PhotoBrowser.Close(); },
                            StartIndex = startIndex,
                        };
                        photoBrowser.Show();
                    }
                    else if (fileViewModel.FileType == "AUDIO")
                    {
                        // Audio entries use tap for selection. Both audio selector names are
                        // raised, because they are computed from IsSelected.
                        fileViewModel.IsSelected = !fileViewModel.IsSelected;
                        RaisePropertyChanged("SelectedAudioCount");
                        RaisePropertyChanged("IsVisibleAudioSelector");
                    }

                    await Task.Delay(10);
                }
                catch (Exception exc)
                { }
            }
        }

        public ICommand FileItemDoubleTappedCommand { get; private set; }
        /// <summary>
        /// Toggles selection for any file type. Unlike a single tap, no selection count or selector
        /// visibility is raised here.
        /// </summary>
        async Task OnFileItemDoubleTapped(object sender)
        {
            if (sender is ImportFileViewModel fileViewModel)
            {
                fileViewModel.IsSelected = !fileViewModel.IsSelected;
            }

            await Task.Delay(10);
        }

        #endregion

        #region Photo Add Events

        public ICommand CameraCommand { get; private set; }
        /// <summary>
        /// Keeps opening the camera until the user cancels (TakePhotoAsync returns null), so
        /// several photos can be taken in one command. Then it registers each photo as an
        /// IMAGE/JPEG file with the import manager and appends it to FileList.
        /// </summary>
        async Task OnCamera(object s)
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(":( No camera avaialble.", "No Camera");
                return;
            }

            // Switches to the photo list so the new entries are visible.
            SelectedFileType = "IMAGE";

            var files = new List<MediaFile>();
            MediaFile file = null;
            do
            {
                // Photos are not rotated or added to the device album, and their metadata is kept.
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Test",
                    DefaultCamera = CameraDevice.Rear,
                    RotateImage = false,
                    SaveToAlbum = false,
                    SaveMetaData = true,
                });
                if (file != null)
                {
                    files.Add(file);
                }
            } while (file != null);

            // Cancelling the first shot leaves the set and the list untouched.
            if (files.Count == 0) return;

            foreach (var f in files)
            {
                // Only the first photo ever stored records its folder under TempPhotoPath, and
                // that value is persisted. Later photos never overwrite it.
                if (!Application.Current.Properties.ContainsKey("TempPhotoPath"))
                {
                    Application.Current.Properties.Add("TempPhotoPath", Path.GetDirectoryName(f.Path));
                    await Application.Current.SavePropertiesAsync();
                }

                var importFile = await _importManager.AddImportFileAsync(_importSetModel, f.Path, "IMAGE", "JPEG");
                var importFileViewModel = new ImportFileViewModel(importFile);
                FileList?.Add(importFileViewModel);

                // Each MediaFile is disposed only after the manager has been given its path.
                f.Dispose();
            }

            RaisePropertyChanged("PhotoFilesCount");
            RaisePropertyChanged("PhotoFileList");

            ((Command)SubmitImportCommand).ChangeCanExecute();
        }
        /// <summary>
        /// Requires a non-empty case id that equals its confirmation ignoring case ("x1" and "X1"
        /// pass), plus a camera that can take photos. It reads the committed fields, so it is
        /// refreshed in Init and after a successful edit save.
        /// </summary>
        public bool CanExecuteCamera
        {
            get
            {
                return !string.IsNullOrEmpty(_caseId)
                    && !string.IsNullOrEmpty(_confirmCaseId)
                    && string.Compare(_caseId, _confirmCaseId, true) == 0
                    && (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported);
            }
        }


        public ICommand GalleryCommand { get; private set; }

        /// <summary>
        /// Picks a single photo and registers it as an IMAGE/JPEG file. Unlike the camera path, the
        /// image is rotated. A null result means the user cancelled, and nothing is added.
        /// </summary>
        async Task OnGallery(object s)
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(":( Photo picker is not avaialble.", "No Picker");
                return;
            }

            SelectedFileType = "IMAGE";

            var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                RotateImage = true,
                SaveMetaData = true
            });

            SelectedFileType = "IMAGE";

            if (mediaFile == null)
            {
                return;
            }

            // Follows the same once-only TempPhotoPath rule as OnCamera.
            if (!Application.Current.Properties.ContainsKey("TempPhotoPath"))
            {
                Application.Current.Properties.Add("TempPhotoPath", Path.GetDirectoryName(mediaFile.Path));
                await Application.Current.SavePropertiesAsync();
            }

            var importFile = await _importManager.AddImportFileAsync(_importSetModel, mediaFile.Path, "IMAGE", "JPEG");
            var importFileViewModel = new ImportFileViewModel(importFile);
            FileList?.Add(importFileViewModel);

            RaisePropertyChanged("FileList");
            RaisePropertyChanged("PhotoFilesCount");
            RaisePropertyChanged("PhotoFileList");

            ((Command)SubmitImportCommand).ChangeCanExecute();

            // Disposed only after the path has been handed to the import manager.
            mediaFile.Dispose();
        }
        /// <summary>
        /// Depends only on device support. No case id is required to pick from the gallery.
        /// </summary>
        public bool CanExecuteGallery
        {
            get
            {
                return CrossMedia.Current.IsPickPhotoSupported;
            }
        }

        public ICommand AudioCommand { get; private set; }
        async Task OnAudio(object s)
        {
            // The recorder is resolved again if the constructor got none. A null recorder counts
            // as not supported.
            if (_audioRecorder == null)
                _audioRecorder = DependencyService.Get<IAudioRecorderApp>();

            if (_audioRecorder?.IsSupported != true)
            {
                await _userDialogs.AlertAsync("Audio recorder is not availabe on this device");
                return;
            }

            // Shows the audio list so the new recording is visible.
            SelectedFileType = "AUDIO";

            var recording = await _audioRecorder.TakeAudioFile();
            // A null recording or an empty path is treated as a cancelled recording, and nothing
            // is added.
            if (recording == null || string.IsNullOrEmpty(recording.FilePath))
            {
                return;
            }
            string filePath = recording.FilePath;

            // An existing file is moved into the personal documents folder under the same name. If
            // the move throws, the original path is kept and used. A path with no file behind it
            // is passed on unchanged.
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                var newPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Path.GetFileName(filePath));
                try
                {
                    fileInfo.MoveTo(newPath);
                    filePath = newPath;
                }
                catch (Exception)
                {
                }
            }

            // The typed text is read from the result without checking which button closed the
            // prompt.
            string description = (await _userDialogs.PromptAsync("Description", "Add Audio File", "Ok", "Skip", string.Empty)).Value;

            // Audio is stored with an empty format and the recording's duration, plus the prompted
            // description.
            var fileViewModel = new ImportFileViewModel(
                await _importManager.AddImportFileAsync(_importSetModel, filePath, "AUDIO", string.Empty, description, recording.Duration)
            );
            FileList?.Add(fileViewModel);

            RaisePropertyChanged("FileList");
            RaisePropertyChanged("AudioFilesCount");
            RaisePropertyChanged("AudioFileList");

            ((Command)SubmitImportCommand).ChangeCanExecute();
        }

        /// <summary>
        /// False when no recorder was resolved or it reports no support. The constructor does not
        /// refresh this after OnAudio resolves the recorder again.
        /// </summary>
        public bool CanExecuteAudio
        {
            get
            {
                return ((_audioRecorder?.IsSupported ?? false) == true);
            }
        }

        public ICommand VideoCommand { get; private set; }
        /// <summary>
        /// Only shows a toast. CanExecuteVideo is always false, so the bound control stays
        /// disabled.
        /// </summary>
        async Task OnVideo(object s)
        {
            _userDialogs.Toast("Video is not currently supported", TimeSpan.FromMilliseconds(3000));
            await Task.Delay(50);
        }

        public bool CanExecuteVideo
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region Cancel Import

        public ICommand CancelImportCommand { get; private set; }
        /// <summary>
        /// Builds a summary with one line per file type that has entries, asks for confirmation,
        /// cancels the set through the import manager, then pops the page and passes the model
        /// back. Declining returns without popping.
        /// </summary>
        async Task OnCancelImport(object s)
        {
            // Example with label "Case", id "A1", 2 images and no audio or video: "Case: A1", then
            // "2 image file(s) ", a blank line, and "Permanently delete these files?".
            var msg = $"{CaseIdLabel}: {CaseId}{Environment.NewLine}" +
                $"{(PhotoFilesCount > 0 ? $"{PhotoFilesCount} image file(s) {Environment.NewLine}" : string.Empty)}" +
                $"{(AudioFilesCount > 0 ? $"{AudioFilesCount} audio file(s) {Environment.NewLine}" : string.Empty)}" +
                $"{(VideoFilesCount > 0 ? $"{VideoFilesCount} video file(s) {Environment.NewLine}" : string.Empty)}" +
                $"{Environment.NewLine}Permanently delete these files?";

            var result = await UserDialogs.Instance.ConfirmAsync(msg, "Confirm Delete Import", "Delete");
            if (result == true)
            {
                await _importManager.CancelImportSet(_importSetModel);
            }
            else return;


            await CoreMethods.PopPageModel(_importSetModel, false, true);
        }

        /// <summary>
        /// False while the edit view is open. The edit view flag has no setter hook into this
        /// command, so code that toggles it calls ChangeCanExecute on CancelImportCommand itself.
        /// </summary>
        public bool CanExecuteCancelImport
        {
            get
            {
                return _canExecuteCancelImport && !IsVisibleEditImportDataView;
            }
            set
            {
                if (_canExecuteCancelImport != value)
                {
                    _canExecuteCancelImport = value;
                    ((Command)this.CancelImportCommand).ChangeCanExecute();

                    this.RaisePropertyChanged("CanExecuteCancelImport");
                }
            }
        }

        #endregion
        #region Edit Import Events

        public ICommand SaveEditImportCommand { get; }
        /// <summary>
        /// Copies the edit buffers into the model and saves it. Only when the save returns 1 are
        /// the displayed fields updated, the edit view closed and the dependent commands refreshed.
        /// On any other result, the model already holds the edited values while the page still
        /// shows the old ones with the edit view open.
        /// </summary>
        async Task OnSaveEditImport(object p)
        {
            if (IsEditModelValid)
            {
                _importSetModel.CaseId = EditCaseId;
                _importSetModel.Description = EditImportSetDescription;

                var result = await _localRepository.SaveImportSetAsync(_importSetModel);
                if (result == 1)
                {
                    this.CaseId = _importSetModel.CaseId;
                    // The confirmation shown is reset to the saved case id, not to
                    // EditConfirmCaseId.
                    this.ConfirmCaseId = _importSetModel.CaseId;
                    this.ImportSetDescription = _importSetModel.Description;

                    this.RaisePropertyChanged("ImportSetModel");

                    IsVisibleEditImportDataView = false;

                    ((Command)this.EditImportCommand).ChangeCanExecute();
                    ((Command)this.SubmitImportCommand).ChangeCanExecute();
                    ((Command)this.CancelImportCommand).ChangeCanExecute();
                    ((Command)this.CameraCommand).ChangeCanExecute();
                }
            }
        }
        /// <summary>
        /// Mirrors IsEditModelValid, whose setter refreshes this command.
        /// </summary>
        public bool CanExecuteSaveEditImport
        {
            get
            {
                return IsEditModelValid;
            }
        }

        public ICommand CancelEditImportCommand { get; }
        /// <summary>
        /// Discards the edit buffers just by hiding the view. The model is untouched, and the next
        /// OnEditImport copies fresh values in again.
        /// </summary>
        async Task OnCancelEditImport(object p)
        {
            IsVisibleEditImportDataView = false;

            ((Command)this.SubmitImportCommand).ChangeCanExecute();
            ((Command)this.CancelImportCommand).ChangeCanExecute();
            ((Command)this.EditImportCommand).ChangeCanExecute();
        }

        public bool CanExecuteCancelEditImport
        {
            get
            {
                return true;
            }
        }
        #endregion Edit
        #region Upload

        public ICommand SubmitImportCommand { get; private set; }
        /// <summary>
        /// Shows the same per-type summary as cancel and asks to upload. The page is popped,
        /// passing the model back, only when SubmitImportSet reports that every file was uploaded.
        /// Otherwise it stays open on this set.
        /// </summary>
        async Task OnSubmitImport(object p)
        {
            var msg = $"{CaseIdLabel}: {CaseId}{Environment.NewLine}" +
                $"{(PhotoFilesCount > 0 ? $"{PhotoFilesCount} image files {Environment.NewLine}" : string.Empty)}" +
                $"{(AudioFilesCount > 0 ? $"{AudioFilesCount} audio files {Environment.NewLine}" : string.Empty)}" +
                $"{(VideoFilesCount > 0 ? $"{VideoFilesCount} video files {Environment.NewLine}" : string.Empty)}" +
                $"{Environment.NewLine}Upload these files?";

            var result = await _userDialogs.ConfirmAsync(msg, "Confirm Upload", "Upload", "Cancel");
            if (result == true)
            {
                var allUploaded = await _importManager.SubmitImportSet(_importSetModel);

                if (allUploaded)
                {
                    await CoreMethods.PopPageModel(_importSetModel, false, true);
                }
            }
        }

        /// <summary>
        /// Reads FileCount on the model rather than FileList, so it reflects whatever count the
        /// import manager keeps on _importSetModel. It is false while the edit view is open.
        /// </summary>
        public bool CanExecuteSubmitImport
        {
            get
            {
                return (_importSetModel.FileCount > 0)
                    && !IsVisibleEditImportDataView;
            }
        }
        #endregion

        #region Edit Import

        public ICommand EditImportCommand { get; private set; }
        /// <summary>
        /// Opens the edit view with buffers copied from the displayed values, including
        /// ConfirmCaseId seeded from CaseId. Submit, cancel and edit are then disabled through
        /// their guards.
        /// </summary>
        void OnEditImport(object p)
        {
            EditCaseId = CaseId;
            EditConfirmCaseId = CaseId;
            EditImportSetDescription = ImportSetDescription;

            // Forced false after the copies, whatever validation made of them, so Save stays
            // disabled until a further change to one of the three edit fields re-runs
            // HandleEditImportSetChanged.
            IsEditModelValid = false;
            IsVisibleEditImportDataView = true;

            ((Command)this.EditImportCommand).ChangeCanExecute();
            ((Command)this.SubmitImportCommand).ChangeCanExecute();
            ((Command)this.CancelImportCommand).ChangeCanExecute();

        }

        /// <summary>
        /// Editing cannot be reopened while it is already open.
        /// </summary>
        public bool CanExecuteEditImport
        {
            get
            {
                return !IsVisibleEditImportDataView;
            }
        }

        #endregion

        public ICommand FileTypeChangedCommand { get; private set; }
        void OnFileTypeChanged(object p)
        {
        }

        public ICommand PhotoSelectionChangedCommand { get; private set; }
        /// <summary>
        /// Only refreshes the computed selection count and selector visibility. The selection
        /// itself lives on each item's IsSelected.
        /// </summary>
        void OnPhotoSelectionChangedCommand(object p)
        {
            RaisePropertyChanged("SelectedPhotoCount");
            RaisePropertyChanged("IsVisiblePhotoSelector");
        }

        public ICommand PhotoSelectAllCommand { get; }
        /// <summary>
        /// PhotoFileList is a fresh list, but it holds the same view model instances as FileList,
        /// so setting IsSelected here changes the shared items.
        /// </summary>
        void OnPhotoSelectAllCommand(object p)
        {
            foreach(var f in PhotoFileList)
            {
                f.IsSelected = true;
            }

            RaisePropertyChanged("SelectedPhotoCount");
            RaisePropertyChanged("IsVisiblePhotoSelector");
        }

        public ICommand PhotoUnselectAllCommand { get; }
        void OnPhotoUnselectAllCommand(object p)
        {
            foreach (var f in PhotoFileList)
            {
                f.IsSelected = false;
            }

            RaisePropertyChanged("SelectedPhotoCount");
            RaisePropertyChanged("IsVisiblePhotoSelector");
        }

        public ICommand PhotoDeleteSelectedCommand { get; }
        /// <summary>
        /// Deletes every selected photo after confirmation, one awaited removal at a time. An entry
        /// leaves FileList only when its removal succeeds, so failed ones stay listed and selected.
        /// </summary>
        async void OnPhotoDeleteSelectedCommand(object p)
        {
            // The count in the message is computed before the dialog opens.
            string msg = $"Permanently delete {SelectedPhotoCount} image file(s)?";
            var confirm = await _userDialogs.ConfirmAsync(msg, "Confirm Delete", "Delete", "Cancel");
            if (confirm == true)
            {
                // The query runs over a PhotoFileList snapshot, so removing from FileList inside
                // the loop does not disturb the enumeration.
                var items = PhotoFileList.Where(f => f.IsSelected);

                {
                    foreach (var file in items)
                    {
                        var removed = await _importManager.RemoveImportFileAsync(_importSetModel, file.Model);
                        if (removed)
                        {
                            FileList.Remove(file);
                        }
                    }
                    RaisePropertyChanged("PhotoFileList");
                    RaisePropertyChanged("PhotoFilesCount");
                    RaisePropertyChanged("SelectedPhotoCount");
                    RaisePropertyChanged("IsVisiblePhotoSelector");
                    ((Command)this.EditImportCommand).ChangeCanExecute();
                    ((Command)this.SubmitImportCommand).ChangeCanExecute();
                    ((Command)this.CancelImportCommand).ChangeCanExecute();
                }
            }
        }

        public ICommand PhotoEditSelectedCommand { get; }
        /// <summary>
        /// Applies one prompted description to every selected photo. The prompt is prefilled only
        /// when exactly one photo is selected, and is blank otherwise.
        /// </summary>
        async void OnPhotoEditSelectedCommand(object p)
        {
            // Lazy: each Count, First and foreach below re-runs the filter over a newly built
            // PhotoFileList.
            var selectedFiles = PhotoFileList.Where(f => f.IsSelected);

            var description = ((1 == selectedFiles.Count())
                ? selectedFiles.First().Description : string.Empty);

            var promptConfig = new PromptConfig() {
                Title = "Edit Description",
                Message = $"Update {SelectedPhotoCount} image files with",
                Text = description,
            };

            var result = await _userDialogs.PromptAsync(promptConfig);

            // Cancelling the prompt leaves every description unchanged.
            if (result.Ok)
            {
                // Each model is updated in memory first. The repository saves then run
                // concurrently and are awaited together, so one failing save faults the whole
                // await after the others have started.
                var tasks = new List<Task>();
                foreach (var file in selectedFiles)
                {
                    file.Model.Description = result.Text;
                    tasks.Add(_localRepository.SaveImportFileAsync(file.Model));
                }

                await Task.WhenAll(tasks);

                RaisePropertyChanged("PhotoFileList");
                RaisePropertyChanged("PhotoFilesCount");
                RaisePropertyChanged("SelectedPhotoCount");
                RaisePropertyChanged("IsVisiblePhotoSelector");
                ((Command)this.EditImportCommand).ChangeCanExecute();
                ((Command)this.SubmitImportCommand).ChangeCanExecute();
                ((Command)this.CancelImportCommand).ChangeCanExecute();
            }
        }

        public ICommand AudioSelectionChangedCommand { get; private set; }
        /// <summary>
        /// Audio counterpart of the photo selection refresh.
        /// </summary>
        void OnAudioSelectionChangedCommand(object p)
        {
            RaisePropertyChanged("SelectedAudioCount");
            RaisePropertyChanged("IsVisibleAudioSelector");
        }

        public ICommand AudioSelectAllCommand { get; }
        /// <summary>
        /// Selects every audio entry through the shared view model instances.
        /// </summary>
        void OnAudioSelectAllCommand(object p)
        {
            foreach (var f in AudioFileList)
            {
                f.IsSelected = true;
            }

            RaisePropertyChanged("SelectedAudioCount");
            RaisePropertyChanged("IsVisibleAudioSelector");
        }

        public ICommand AudioUnselectAllCommand { get; }
        /// <summary>
        /// Clears selection on every audio entry.
        /// </summary>
        void OnAudioUnselectAllCommand(object p)
        {
            foreach (var f in AudioFileList)
            {
                f.IsSelected = false;
            }

            RaisePropertyChanged("SelectedAudioCount");
            RaisePropertyChanged("IsVisibleAudioSelector");
        }

        public ICommand AudioDeleteSelectedCommand { get; }
        /// <summary>
        /// Same flow as the photo delete, restricted to selected audio entries. Only successful
        /// removals leave FileList.
        /// </summary>
        async void OnAudioDeleteSelectedCommand(object p)
        {
            string msg = $"Permanently delete {SelectedAudioCount} audio file(s)?";
            var confirm = await _userDialogs.ConfirmAsync(msg, "Confirm Delete", "Delete", "Cancel");
            if (confirm == true)
            {
                var items = AudioFileList.Where(f => f.IsSelected);

                {
                    foreach (var file in items)
                    {
                        var removed = await _importManager.RemoveImportFileAsync(_importSetModel, file.Model);
                        if (removed)
                        {
                            FileList.Remove(file);
                        }
                    }
                    RaisePropertyChanged("AudioFileList");
                    RaisePropertyChanged("AudioFilesCount");
                    RaisePropertyChanged("SelectedAudioCount");
                    RaisePropertyChanged("IsVisibleAudioSelector");
                    ((Command)this.EditImportCommand).ChangeCanExecute();
                    ((Command)this.SubmitImportCommand).ChangeCanExecute();
                    ((Command)this.CancelImportCommand).ChangeCanExecute();
                }
            }
        }

        public ICommand AudioEditSelectedCommand { get; }
        /// <summary>
        /// Same flow as the photo description edit, over the selected audio entries. The prefill
        /// check uses SelectedAudioCount, which counts the same filter.
        /// </summary>
        async void OnAudioEditSelectedCommand(object p)
        {
            var selectedFiles = AudioFileList.Where(f => f.IsSelected);

            var description = ((1 == SelectedAudioCount)
                ? selectedFiles.First().Description : string.Empty);

            var promptConfig = new PromptConfig()
            {
                Title = "Edit Description",
                Message = $"Update {SelectedAudioCount} audio files with",
                Text = description,
            };


            var result = await _userDialogs.PromptAsync(promptConfig);

            if (result.Ok)
            {
                var tasks = new List<Task>();
                foreach (var file in selectedFiles)
                {
                    file.Model.Description = result.Text;
                    tasks.Add(_localRepository.SaveImportFileAsync(file.Model));
                }

                await Task.WhenAll(tasks);

                RaisePropertyChanged("AudioFileList");
                RaisePropertyChanged("AudioFilesCount");
                RaisePropertyChanged("SelectedAudioCount");
                RaisePropertyChanged("IsVisibleAudioSelector");
                ((Command)this.EditImportCommand).ChangeCanExecute();
                ((Command)this.SubmitImportCommand).ChangeCanExecute();
                ((Command)this.CancelImportCommand).ChangeCanExecute();
            }

        }

        /// <summary>
        /// Bound busy flag, raised only on an actual change. ReloadData sets it around loading.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }
        /// <summary>
        /// These add-button and file-type visibility flags come straight from AppConfig, so
        /// changing the configuration at runtime is not announced to the view.
        /// </summary>
        public bool IsVisibleCameraButton
        {
            get
            {
                return AppConfig.Current.IsVisiblePhotoCamera;
            }
        }
        public bool IsVisibleGalleryButton
        {
            get
            {
                return AppConfig.Current.IsVisiblePhotoGallery;
            }
        }
        public bool IsVisibleAudioButton
        {
            get
            {
                return AppConfig.Current.IsVisibleAudio;
            }
        }
        public bool IsVisibleVideoButton
        {
            get
            {
                return AppConfig.Current.IsVisibleVideo;
            }
        }
        public bool IsVisibleAudioFileType
        {
            get
            {
                return AppConfig.Current.IsVisibleAudio;
            }
        }
        public bool IsVisibleVideoFileType
        {
            get
            {
                return AppConfig.Current.IsVisibleVideo;
            }
        }
        /// <summary>
        /// These list visibility flags are driven by SelectedFileType, whose setter raises all
        /// three names.
        /// </summary>
        public bool IsVisiblePhotoFileList
        {
            get
            {
                return "IMAGE" == this.SelectedFileType;
            }
        }
        public bool IsVisibleAudioFileList
        {
            get
            {
                return "AUDIO" == this.SelectedFileType;
            }
        }
        public bool IsVisibleVideoFileList
        {
            get
            {
                return "VIDEO" == this.SelectedFileType;
            }
        }
        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsVisibleActionLabel
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Cleared by HandlePlaybackFinished when a clip ends.
        /// </summary>
        public bool IsVisibleAudioPlayer
        {
            get
            {
                return _isVisibleAudioPlayer;
            }
            set
            {
                if (_isVisibleAudioPlayer != value)
                {
                    _isVisibleAudioPlayer = value;
                    RaisePropertyChanged("IsVisibleAudioPlayer");
                }
            }
        }
        public string ExpandHideDetailText
        {
            get
            {
                return _expandHideDetailText;
            }
            set
            {
                if (_expandHideDetailText != value)
                {
                    _expandHideDetailText = value;
                    RaisePropertyChanged("ExpandHideDetailText");
                }
            }
        }
        /// <summary>
        /// The setter only notifies the view. Every caller refreshes the edit, submit and cancel
        /// commands after changing it, because their guards read this flag.
        /// </summary>
        public bool IsVisibleEditImportDataView
        {
            get
            {
                return _isVisibleEditImportDataView;
            }
            set
            {
                if (_isVisibleEditImportDataView != value)
                {
                    _isVisibleEditImportDataView = value;
                    RaisePropertyChanged("IsVisibleEditImportDataView");
                }
            }
        }

        /// <summary>
        /// The setter also refreshes SaveEditImportCommand, whose guard reads this value.
        /// </summary>
        public bool IsEditModelValid
        {
            get
            {
                return _isEditModelValid;
            }
            set
            {
                if (_isEditModelValid != value)
                {
                    _isEditModelValid = value;
                    ((Command)this.SaveEditImportCommand).ChangeCanExecute();
                    RaisePropertyChanged("IsEditModelValid");
                }
            }
        }
        /// <summary>
        /// Read-only view of the current set. OnSaveEditImport raises this name after a successful
        /// save.
        /// </summary>
        public ImportSetModel ImportSetModel
        {
            get
            {
                return _importSetModel;
            }
        }
        public string CaseIdPlaceholder
        {
            get
            {
                return _caseIdPlaceholder;
            }
            set
            {
                if (_caseIdPlaceholder != value)
                {
                    _caseIdPlaceholder = value;
                    RaisePropertyChanged("CaseIdPlaceholder");
                }
            }
        }
        public string CaseIdLabel
        {
            get
            {
                return _caseIdLabel;
            }
            set
            {
                if (_caseIdLabel != value)
                {
                    _caseIdLabel = value;
                    RaisePropertyChanged("CaseIdLabel");
                }
            }
        }
        public string ConfirmCaseIdLabel
        {
            get
            {
                return _confirmCaseIdLabel;
            }
            set
            {
                if (_confirmCaseIdLabel != value)
                {
                    _confirmCaseIdLabel = value;
                    RaisePropertyChanged("ConfirmCaseIdLabel");
                }
            }
        }
        public string ImportSetDescriptionLabel
        {
            get
            {
                return _importSetDescriptionLabel;
            }
            set
            {
                if (_importSetDescriptionLabel != value)
                {
                    _importSetDescriptionLabel = value;
                    RaisePropertyChanged("ImportSetDescriptionLabel");
                }
            }
        }
        /// <summary>
        /// Committed case id. Its setter does not refresh CameraCommand, so callers that change it
        /// call ChangeCanExecute on the camera command.
        /// </summary>
        public string CaseId
        {
            get
            {
                return _caseId;
            }
            set
            {
                if (_caseId != value)
                {
                    _caseId = value;
                    RaisePropertyChanged("CaseId");
                }
            }
        }
        public string ConfirmCaseId
        {
            get
            {
                return _confirmCaseId;
            }
            set
            {
                if (_confirmCaseId != value)
                {
                    _confirmCaseId = value;
                    RaisePropertyChanged("ConfirmCaseId");
                }
            }
        }
        public string ImportSetDescription
        {
            get
            {
                return _importSetDescription;
            }
            set
            {
                if (_importSetDescription != value)
                {
                    _importSetDescription = value;
                    RaisePropertyChanged("ImportSetDescription");
                }
            }
        }

        /// <summary>
        /// Each change to the three Edit* properties raises its name, and that notification drives
        /// HandleEditImportSetChanged through the WhenAny subscription.
        /// </summary>
        public string EditCaseId
        {
            get
            {
                return _editCaseId;
            }
            set
            {
                if (_editCaseId != value)
                {
                    _editCaseId = value;
                    RaisePropertyChanged("EditCaseId");
                }
            }
        }
        public string EditConfirmCaseId
        {
            get
            {
                return _editConfirmCaseId;
            }
            set
            {
                if (_editConfirmCaseId != value)
                {
                    _editConfirmCaseId = value;
                    RaisePropertyChanged("EditConfirmCaseId");
                }
            }
        }
        public string EditImportSetDescription
        {
            get
            {
                return _editImportSetDescription;
            }
            set
            {
                if (_editImportSetDescription != value)
                {
                    _editImportSetDescription = value;
                    RaisePropertyChanged("EditImportSetDescription");
                }
            }
        }

        public ObservableCollection<UploadFieldViewModel> FieldList { get; set; }
        /// <summary>
        /// Master list of the set's files. Every per-type list, count and selection property below
        /// is computed from it on each read.
        /// </summary>
        public ObservableRangeCollection<ImportFileViewModel> FileList { get; set; }
        /// <summary>
        /// Returns a new list on each read, newest first, holding the same item instances as
        /// FileList. It does not notify by itself, so callers raise "PhotoFileList" after changes.
        /// </summary>
        public IList<ImportFileViewModel> PhotoFileList
        {
            get
            {
                return FileList.Where(f => f.FileType == "IMAGE")
                    .OrderByDescending(f => f.DT_Created)
                    .ToList();
            }
        }
        /// <summary>
        /// Audio entries, newest first, rebuilt on every read.
        /// </summary>
        public IList<ImportFileViewModel> AudioFileList
        {
            get
            {
                return FileList.Where(f => f.FileType == "AUDIO")
                    .OrderByDescending(f => f.DT_Created)
                    .ToList();
            }
        }
        /// <summary>
        /// Video entries, newest first. The add commands shown here never add this type.
        /// </summary>
        public IList<ImportFileViewModel> VideoFileList
        {
            get
            {
                return FileList.Where(f => f.FileType == "VIDEO")
                    .OrderByDescending(f => f.DT_Created)
                    .ToList();
            }
        }

        /// <summary>
        /// Passed through from the model. HasProgress requires it to be non-null.
        /// </summary>
        public string Status
        {
            get
            {
                return _importSetModel.Status;
            }
        }

        /// <summary>
        /// Counts the loaded list, which can differ from _importSetModel.FileCount used by
        /// CanExecuteSubmitImport and ViewIsAppearing.
        /// </summary>
        public int FileCount
        {
            get
            {
                return FileList.Count();
            }
        }

        /// <summary>
        /// Counts are recomputed on each read and are announced only where callers raise these
        /// names.
        /// </summary>
        public int PhotoFilesCount
        {
            get
            {
                return FileList.Where(f => f.FileType == "IMAGE").Count();
            }
        }

        public int AudioFilesCount
        {
            get
            {
                return FileList.Where(f => f.FileType == "AUDIO").Count();
            }
        }

        public int VideoFilesCount
        {
            get
            {
                return FileList.Where(f => f.FileType == "VIDEO").Count();
            }
        }

        public int UploadedCount
        {
            get
            {
                return _importSetModel.UploadedCount;
            }
        }

        /// <summary>
        /// Reports the model's ImportedCount under this name.
        /// </summary>
        public int VerifiedCount
        {
            get
            {
                return _importSetModel.ImportedCount;
            }
        }

        /// <summary>
        /// Fraction of the set uploaded: 3 uploaded of 4 gives 0.75. An empty set returns 0 instead
        /// of dividing 0 by 0.0, which would give NaN.
        /// </summary>
        public double UploadProgress
        {
            get
            {
                double progress = 0;
                if (_importSetModel.FileCount > 0)
                {
                    progress = _importSetModel.UploadedCount / (double)_importSetModel.FileCount;
                }
                return progress;
            }
        }
        /// <summary>
        /// Same calculation over ImportedCount, for example 1 imported of 4 gives 0.25.
        /// </summary>
        public double VerifyProgress
        {
            get
            {
                double progress = 0;
                if (_importSetModel.FileCount > 0)
                {
                    progress = _importSetModel.ImportedCount / (double)_importSetModel.FileCount;
                }
                return progress;
            }
        }

        /// <summary>
        /// True only for the exact, case-sensitive status "PENDING".
        /// </summary>
        public bool HasProgress
        {
            get
            {
                return Status.Equals("PENDING");
            }
        }

        /// <summary>
        /// Also decides whether HandleEditImportSetChanged checks the confirmation.
        /// </summary>
        public bool IsVisibleConfirmCaseId
        {
            get
            {
                return AppConfig.Current.IsVisibleConfirmCaseId;
            }
        }

        public bool IsVisibleImportSetDescription
        {
            get
            {
                return AppConfig.Current.IsVisibleImportSetDescription;
            }
        }

        /// <summary>
        /// Raises every name that depends on the chosen type, including both selector flags,
        /// because a selection stays hidden unless its list is the one showing.
        /// </summary>
        public string SelectedFileType
        {
            get
            {
                return _selectedFileType;
            }
            set
            {
                if (_selectedFileType != value)
                {
                    _selectedFileType = value;
                    RaisePropertyChanged("SelectedFileType");
                    RaisePropertyChanged("IsVisibleAudioFileList");
                    RaisePropertyChanged("IsVisiblePhotoFileList");
                    RaisePropertyChanged("IsVisibleVideoFileList");
                    RaisePropertyChanged("IsVisiblePhotoSelector");
                    RaisePropertyChanged("IsVisibleAudioSelector");
                }
            }
        }

        public string SelectedAudioFilePath
        {
            get
            {
                return _selectedAudioFilePath;
            }
            set
            {
                if (_selectedAudioFilePath != value)
                {
                    _selectedAudioFilePath = value;
                    RaisePropertyChanged("SelectedAudioFilePath");
                }
            }
        }

        /// <summary>
        /// Exposed so the view can bind to the playback service directly.
        /// </summary>
        public IAudioPlayback AudioPlayback
        {
            get
            {
                return _audioPlayback;
            }
        }

        /// <summary>
        /// Recomputed by filtering a fresh PhotoFileList on each read.
        /// </summary>
        public int SelectedPhotoCount
        {
            get
            {
                return PhotoFileList.Where(f => f.IsSelected).Count();
            }
        }

        /// <summary>
        /// Example: two photos selected while the audio list is showing gives false. The selection
        /// is kept and shows again when the type switches back to IMAGE.
        /// </summary>
        public bool IsVisiblePhotoSelector
        {
            get
            {
                return SelectedPhotoCount > 0 && SelectedFileType == "IMAGE";
            }
        }

        /// <summary>
        /// Recomputed from a fresh AudioFileList on each read.
        /// </summary>
        public int SelectedAudioCount
        {
            get
            {
                return AudioFileList.Where(f => f.IsSelected).Count();
            }
        }

        /// <summary>
        /// True only with at least one audio entry selected while the audio list is showing.
        /// </summary>
        public bool IsVisibleAudioSelector
        {
            get
            {
                return SelectedAudioCount > 0 && SelectedFileType == "AUDIO";
            }
        }

        /// <summary>
        /// Navigation parameter carrying the set together with a start action, which Init stores in
        /// _initAction.
        /// </summary>
        public class InitOptions {
            public ImportSetModel Model { get; set; }
            public string InitAction { get; set; }
        }
    }
}
