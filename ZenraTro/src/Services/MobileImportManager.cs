/*
 * Keeps local import sets and their files in step with an ILocalRepository, and registers the
 * device and its registration with a remote server. On the import side, a set starts as NEW, gains
 * files (image files get a thumbnail beside them), and on submit moves to PENDING while its files
 * become SUBMITTED; cancelling deletes the records and the files on disk. Status summaries start
 * several count queries at once and combine their results. Each server call first checks that the
 * device is connected and that the host and port of _client.BaseAddress can be reached, then uses
 * either a Refit client built from _baseUrl or the shared HttpClient. Registration and device
 * results are written into AppState.Current, whose RegistrationId, RegistrationInfo, DeviceId and
 * DeviceInfo most of the server methods also read.
 */
using Acr.UserDialogs;
using ZenraTro.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Refit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZenraTro.Services
{
    /// <summary>
    /// Apart from AppState.Current, its only state is the repository, the base URL and one
    /// HttpClient, all set in the constructor.
    /// </summary>
    class MobileImportManager : IMobileImportManager
    {
        /// <summary>
        /// Its BaseAddress serves two purposes: it gives the host and port for every reachability
        /// check, and it is the root that the relative URLs in Register, SaveDeviceDirect and
        /// VerifyRegistrationDirect resolve against.
        /// </summary>
        HttpClient _client;

        /// <summary>
        /// Read from AppState.Current once, at construction. A later change to
        /// AppState.Current.BaseUrl does not reach this instance, because every Refit client here
        /// is built from this copy.
        /// </summary>
        readonly string _baseUrl;

        readonly ILocalRepository _localRepository;

        /// <summary>
        /// In milliseconds. VerifyRegistrationService, SubmitRegistration and VerifyRegistration
        /// pass it to IsRemoteReachable. Register, InitializeDevice and the two Direct methods pass
        /// a literal 5000 instead.
        /// </summary>
        readonly int _reachableTimeout = 1000;

        public MobileImportManager(ILocalRepository localRepository)
        {
            _localRepository = localRepository;

            _baseUrl = AppState.Current.BaseUrl;
            // The Uri constructor throws on a null, relative or malformed BaseUrl, so such a value
            // makes construction fail.
            var uri = new Uri(_baseUrl);
            // The handler accepts a certificate only when no SSL policy errors were reported. It
            // is attached to the process-wide ServicePointManager, so each constructed instance
            // adds one more handler.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

            _client = new HttpClient { BaseAddress = uri };
        }

        /// <summary>
        /// Counts the import sets of the current registration: the empty status feeds AllCount, and
        /// NEW, PENDING and COMPLETED feed CreatedCount, PendingCount and CompletedCount.
        /// </summary>
        public async Task<ImportSetStatusSummary> GetImportSetStatusSummary()
        {
            // Each count task starts as soon as its method is called, so the wait for repository
            // initialization has to come before any of them is created.
            await _localRepository.Initialization;

            //Setup different count tasks so that they can run concurrently and asynchronously
            Task<int> allCountTask = _localRepository.GetImportSetCountByStatusAsync(
                AppState.Current.RegistrationId,
                string.Empty);

            Task<int> completedCountTask = _localRepository.GetImportSetCountByStatusAsync(
                AppState.Current.RegistrationId,
                "COMPLETED");

            Task<int> pendingCountTask = _localRepository.GetImportSetCountByStatusAsync(
                AppState.Current.RegistrationId,
                "PENDING");

            Task<int> createdCountTask = _localRepository.GetImportSetCountByStatusAsync(
                AppState.Current.RegistrationId,
                "NEW");

            //Concurrent and async excecution
            await Task.WhenAll(new Task[] { allCountTask, completedCountTask, pendingCountTask, createdCountTask }).ConfigureAwait(false);

            // WhenAll has already finished all four tasks, so these awaits only unwrap their
            // results. A failing query would already have thrown at WhenAll.
            var result = new ImportSetStatusSummary()
            {
                AllCount = await allCountTask.ConfigureAwait(false),
                CreatedCount = await createdCountTask.ConfigureAwait(false),
                PendingCount = await pendingCountTask.ConfigureAwait(false),
                CompletedCount = await completedCountTask.ConfigureAwait(false)
            };

            return result;
        }

        /// <summary>
        /// Builds a set with a new GUID, status NEW, the current RegistrationId and both timestamps
        /// from local time, saves it, and returns the same instance that was saved.
        /// </summary>
        public async Task<ImportSetModel> CreateImportSet(
            string caseId = "",
            string description = "")
        {
            var importSet = new ImportSetModel()
            {
                ImportSetGUID = Guid.NewGuid(),
                CaseId = caseId,
                Description = description,
                RegistrationId = AppState.Current.RegistrationId,
                Status = "NEW",
                DT_Created = DateTime.Now,
                DT_Updated = DateTime.Now
            };

            await this._localRepository.SaveImportSetAsync(importSet)
                .ConfigureAwait(false);

            return importSet;
        }

        /// <summary>
        /// Every file of the set gets status SUBMITTED and is saved one at a time, and then the set
        /// itself is saved. It always returns true; repository exceptions propagate to the caller.
        /// Example: a set with 3 files ends with FileCount 3 and UploadedCount 0.
        /// </summary>
        public async Task<bool> SubmitImportSet(ImportSetModel importSetModel)
        {
            List<ImportFileModel> importFiles = await this._localRepository.GetImportFilesByLocalImportSetId(importSetModel.LocalImportSetId)
                .ConfigureAwait(false);

            if (importFiles != null && importFiles.Count > 0)
            {
                foreach (var importFile in importFiles)
                {
                    importFile.Status = "SUBMITTED";
                    await this._localRepository.SaveImportFileAsync(importFile)
                        .ConfigureAwait(false);
                }
            }

            importSetModel.Status = "PENDING";
            // A null file list counts as zero files, the same as an empty one.
            importSetModel.FileCount = importFiles == null ? 0 : importFiles.Count;
            importSetModel.UploadedCount = 0;

            await this._localRepository.SaveImportSetAsync(importSetModel)
                .ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// For each file, the repository record is deleted first and its files on disk afterwards,
        /// and the set record is deleted last. A disk delete that fails is swallowed by
        /// TryDeleteFile and does not stop the loop.
        /// </summary>
        public async Task<bool> CancelImportSet(ImportSetModel importSetModel)
        {
            List<ImportFileModel> importFiles = await this._localRepository.GetImportFilesByLocalImportSetId(importSetModel.LocalImportSetId)
                .ConfigureAwait(false);

            if (importFiles != null && importFiles.Count > 0)
            {
                foreach (var importFile in importFiles)
                {
                    await this._localRepository.DeleteImportFileAsync(importFile)
                        .ConfigureAwait(false);

                    // Either path may be null or empty; TryDeleteFile then does nothing.
                    this.TryDeleteFile(importFile.LocalThumbnailFilePath);
                    this.TryDeleteFile(importFile.LocalFilePath);
                }
            }

            await this._localRepository.DeleteImportSetAsync(importSetModel)
                .ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// The file model comes from importSetModel.AddFile(). When that returns null, nothing is
        /// filled in or saved and null is returned.
        /// </summary>
        public async Task<ImportFileModel> AddImportFileAsync(
            ImportSetModel importSetModel,
            string filePath,
            string fileType,
            string fileFormat,
            string fileDescription = "",
            TimeSpan? fileDuration = null)
        {
            // The FileInfo constructor does not touch the disk, but reading Length below does, and
            // it throws if the file does not exist.
            var fileinfo = new FileInfo(filePath);

            ImportFileModel importFileModel = importSetModel.AddFile();
            if (importFileModel != null)
            {
                importFileModel.FileTypeCode = fileType;
                importFileModel.FileFormatCode = fileFormat;
                importFileModel.SourceFileName = fileinfo.Name;
                importFileModel.LocalFilePath = fileinfo.FullName;
                importFileModel.FileName = fileinfo.Name;
                importFileModel.FileSize = fileinfo.Length;
                importFileModel.Description = fileDescription;
                importFileModel.DT_Created = DateTime.Now;
                // A null duration is stored as zero.
                importFileModel.Duration = fileDuration ?? TimeSpan.FromMilliseconds(0);

                if (importFileModel.FileTypeCode == "IMAGE")
                {
                    // The thumbnail sits next to the source file. Example: "/data/a/photo.jpg"
                    // becomes "/data/a/photo.thumbnail.jpg", because the ".jpg" extension is
                    // replaced with ".thumbnail.jpg".
                    importFileModel.LocalThumbnailFilePath = Path.ChangeExtension(fileinfo.FullName, $".thumbnail{fileinfo.Extension}");

                    // A thumbnail that already exists is reused and not generated again.
                    if (!File.Exists(importFileModel.LocalThumbnailFilePath))
                    {
                        // DependencyService.Get returns null when no platform has registered an
                        // IImageService. In that case no thumbnail is created, although
                        // LocalThumbnailFilePath is still set.
                        var service = DependencyService.Get<IImageService>();
                        try
                        {
                            if (service != null)
                            {
                                // Passes 400 and 400 as the size arguments. Any exception from the
                                // resize is swallowed, so the file is still added and saved.
                                service.ResizeImage
                                    (importFileModel.LocalFilePath,
                                    importFileModel.LocalThumbnailFilePath,
                                    400,
                                    400);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The set is saved before the new file record, and both saves complete before the
                // model is returned.
                await this._localRepository.SaveImportSetAsync(importSetModel).ConfigureAwait(false);
                await this._localRepository.SaveImportFileAsync(importFileModel).ConfigureAwait(false);
            }

            return importFileModel;
        }

        /// <summary>
        /// Returns false when either argument is null, or when the repository reports anything
        /// other than exactly one deleted row; in those cases the files on disk are left in place.
        /// </summary>
        public async Task<bool> RemoveImportFileAsync(
            ImportSetModel importSetModel,
            ImportFileModel importFileModel)
        {
            if (importSetModel != null && importFileModel != null)
            {
                int deletedRows = await _localRepository.DeleteImportFileAsync(importFileModel).ConfigureAwait(false);
                if (deletedRows == 1)
                {
                    TryDeleteFile(importFileModel.LocalThumbnailFilePath);
                    TryDeleteFile(importFileModel.LocalFilePath);

                    // Example: FileCount 4 is saved as 3.
                    importSetModel.FileCount--;
                    await _localRepository.SaveImportSetAsync(importSetModel).ConfigureAwait(false);


                    // The counts are recomputed from the repository and copied onto the in-memory
                    // model only; this method does not save them.
                    var fileSummary = await this.GetImportFileStatusSummary(importSetModel).ConfigureAwait(false);
                    importSetModel.FileCount = fileSummary.AllCount;
                    importSetModel.UploadedCount = fileSummary.UploadedCount;
                    importSetModel.ImportedCount = fileSummary.ImportedCount;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the files of one set by LocalImportSetId. The empty status feeds AllCount, NEW
        /// feeds CreatedCount, PENDING feeds PendingCount, UPLOADED feeds UploadedCount, and
        /// COMPLETED feeds ImportedCount.
        /// </summary>
        public async Task<ImportFileStatusSummary> GetImportFileStatusSummary(ImportSetModel importSetModel)
        {
            // As in GetImportSetStatusSummary, this wait must come before the count tasks start.
            await _localRepository.Initialization;

            //Setup different count tasks so that they can run concurrently and asynchronously
            Task<int> allCountTask = _localRepository.GetImportFileCountByStatusAsync(
                importSetModel.LocalImportSetId,
                string.Empty);

            Task<int> createdCountTask = _localRepository.GetImportFileCountByStatusAsync(
                importSetModel.LocalImportSetId,
                "NEW");

            Task<int> pendingCountTask = _localRepository.GetImportFileCountByStatusAsync(
                importSetModel.LocalImportSetId,
                "PENDING");

            Task<int> uploadedCountTask = _localRepository.GetImportFileCountByStatusAsync(
                importSetModel.LocalImportSetId,
                "UPLOADED");

            Task<int> importedCountTask = _localRepository.GetImportFileCountByStatusAsync(
                importSetModel.LocalImportSetId,
                "COMPLETED");

            //Concurrent and async excecution
            await Task.WhenAll(new Task[] { allCountTask, createdCountTask, pendingCountTask, uploadedCountTask, importedCountTask })
                .ConfigureAwait(false);

            // All five tasks are already complete here, so these awaits only read their results.
            var result = new ImportFileStatusSummary()
            {
                AllCount = await allCountTask.ConfigureAwait(false),
                CreatedCount = await createdCountTask.ConfigureAwait(false),
                PendingCount = await pendingCountTask.ConfigureAwait(false),
                UploadedCount = await uploadedCountTask.ConfigureAwait(false),
                ImportedCount = await importedCountTask.ConfigureAwait(false)
            };

            return result;
        }

        /// <summary>
        /// True only when the repository reports exactly one saved row.
        /// </summary>
        public async Task<bool> SaveImportSet(ImportSetModel importSetModel)
        {
            int savedRows = await _localRepository.SaveImportSetAsync(importSetModel).ConfigureAwait(false);
            if (savedRows == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks in order: the connectivity plugin is supported and connected, then the server's
        /// host and port respond within 1000 ms. The result is Success, ServiceNotFound or
        /// NotConnected. An unsupported plugin also yields NotConnected, and any exception becomes
        /// Error carrying its message.
        /// </summary>
        public async Task<ServiceResponse> VerifyRegistrationService()
        {
            try
            {
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, _reachableTimeout).ConfigureAwait(false))
                    {
                        return new ServiceResponse(ResponseCode.Success, string.Empty);
                    }
                    else
                    {
                        return new ServiceResponse(ResponseCode.ServiceNotFound, "The RALNEZO server is not reachable");
                    }
                }

                return new ServiceResponse(ResponseCode.NotConnected, "This device is currently offline");
            }
            catch (Exception ex)
            {
                return new ServiceResponse(ResponseCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Starts from an Error response. When the reachability check does not return Success, that
        /// response is passed back unchanged.
        /// </summary>
        public async Task<ServiceResponse> Unregister()
        {
            ServiceResponse serviceResponse = new ServiceResponse(ResponseCode.Error, string.Empty);

            try
            {
                serviceResponse = await this.VerifyRegistrationService().ConfigureAwait(false);

                if (serviceResponse.Code == ResponseCode.Success)
                {
                    // A new Refit client is created on every call, built from the base URL
                    // captured at construction.
                    var api = RestService.For<IRegistrationApiService>(_baseUrl);
                    try
                    {
                        if (AppState.Current.RegistrationId != 0)
                        {
                            // A null RegistrationInfo gives a null status, so the server update is
                            // skipped and the method reports Success.
                            var currentRegStatus = AppState.Current.RegistrationInfo?.Status;
                            if (currentRegStatus == "REGISTERED")
                            {
                                try
                                {
                                    var registrationStatusDto = new RegistrationStatusDto()
                                    {
                                        Status = "UNREGISTERED",
                                        StatusMessage = "User unregistered device"
                                    };

                                    // The resource the server returns replaces AppState's
                                    // registration info.
                                    var unRegisterResult = await api.UpdateRegistrationStatus(AppState.Current.RegistrationId, registrationStatusDto).ConfigureAwait(false);

                                    AppState.Current.UpdateRegistrationInfo(unRegisterResult);

                                    serviceResponse.Code = ResponseCode.Success;
                                    serviceResponse.Msg = string.Empty;

                                    return serviceResponse;
                                }
                                catch (ApiException failResult)
                                {
                                    // GetContentAs reads the error body as ApiErrorResponse, and
                                    // its ErrorMessage becomes the response message.
                                    ApiErrorResponse error = failResult.GetContentAs<ApiErrorResponse>();

                                    serviceResponse.Code = ResponseCode.Error;
                                    serviceResponse.Msg = error.ErrorMessage;
                                    return serviceResponse;
                                }
                            }
                        }

                        // Reached when there is no registration id, or the stored status is not
                        // REGISTERED. No server call is made, yet the result is still Success.
                        serviceResponse.Code = ResponseCode.Success;
                        serviceResponse.Msg = string.Empty;

                        return serviceResponse;
                    }
                    catch (ApiException failResult)
                    {
                        ApiErrorResponse error = failResult.GetContentAs<ApiErrorResponse>();

                        serviceResponse.Code = ResponseCode.Error;
                        serviceResponse.Msg = error.ErrorMessage;
                        return serviceResponse;
                    }
                }

                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.Code = ResponseCode.Error;
                serviceResponse.Msg = ex.Message;
                return serviceResponse;
            }
        }

        /// <summary>
        /// Uses the same connectivity and reachability steps as VerifyRegistrationService, but
        /// returns a tuple. A registration that is currently REGISTERED is first set to
        /// UNREGISTERED on the server; if that call fails, no new registration is created.
        /// </summary>
        public async Task<(ResponseCode, string)> SubmitRegistration(NewRegistrationDto newRegistrationDto)
        {
            RegistrationResource registered = null;
            try
            {
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, _reachableTimeout).ConfigureAwait(false))
                    {
                        var api = RestService.For<IRegistrationApiService>(_baseUrl);
                        try
                        {
                            //Checkup if the registration id already existing
                            if (AppState.Current.RegistrationId != 0)
                            {
                                var currentRegStatus = AppState.Current.RegistrationInfo?.Status;
                                if (currentRegStatus == "REGISTERED")
                                {
                                    try
                                    {
                                        var registrationStatusDto = new RegistrationStatusDto()
                                        {
                                            Status = "UNREGISTERED",
                                            StatusMessage = "User unregistered device"
                                        };

                                        var unRegisterResult = await api.UpdateRegistrationStatus(AppState.Current.RegistrationId, registrationStatusDto).ConfigureAwait(false);

                                        AppState.Current.UpdateRegistrationInfo(unRegisterResult);
                                    }
                                    catch (ApiException failResult)
                                    {
                                        ApiErrorResponse error = failResult.GetContentAs<ApiErrorResponse>();

                                        return (ResponseCode.Error, error.ErrorMessage);
                                    }
                                }
                            }

                            // A non-null result is stored in AppState through
                            // UpdateRegistrationInfo.
                            registered = await api.CreateRegistration(newRegistrationDto).ConfigureAwait(false);
                            if (registered != null)
                            {
                                AppState.Current.UpdateRegistrationInfo(registered);

                                return (ResponseCode.Success, string.Empty
);
                            }

                            // A null body from CreateRegistration is reported as an Error.
                            return (ResponseCode.Error, "Registration failed");
                        }
                        catch (ApiException failResult)
                        {
                            ApiErrorResponse error = failResult.GetContentAs<ApiErrorResponse>();

                            return (ResponseCode.Error, error.ErrorMessage);
                        }
                    }
                    else
                    {
                        return (ResponseCode.ServiceNotFound, "The RALNEZO server is not reachable");
                    }
                }

                return (ResponseCode.NotConnected, "This device is currently offline");
            }
            catch (Exception ex)
            {
                return (ResponseCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Posts the registration with the shared HttpClient instead of Refit. Returns null when
        /// the device is offline, the server is unreachable or refuses, or an exception is thrown.
        /// </summary>
        public async Task<RegistrationResource> Register(NewRegistrationDto newRegistrationInfo)
        {
            RegistrationResource createdRegistration = null;
            var url = $"api/v1/registrations";
            var resultContent = string.Empty;

            try
            {
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    // Waits up to 5000 ms here, not the 1000 ms in _reachableTimeout.
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, 5000).ConfigureAwait(false))
                    {
                        // The DTO is serialized with Newtonsoft.Json and sent as UTF-8
                        // application/json.
                        var httpContent = new StringContent(JsonConvert.SerializeObject(newRegistrationInfo), Encoding.UTF8, "application/json");

                        var resultHttpResponse = await _client.PostAsync(url, httpContent).ConfigureAwait(false);

                        // On a non-success status, the body is only written to the console, and
                        // createdRegistration stays null.
                        if (resultHttpResponse.IsSuccessStatusCode)
                        {
                            resultContent = await resultHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            createdRegistration = JsonConvert.DeserializeObject<RegistrationResource>(resultContent);
                        }
                        else
                        {
                            resultContent = await resultHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                            System.Console.WriteLine(resultContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return createdRegistration;
        }

        /// <summary>
        /// Builds a DeviceDto from AppState's DeviceId and the platform's device info, and contacts
        /// the server only when there is no stored device or the stored info differs. The server
        /// outcome is written to AppState through UpdateDeviceInfo.
        /// </summary>
        public async Task<(ResponseCode, string)> InitializeDevice()
        {
            //Post the Device Information To Api
            DeviceResource createdDevice = null;
            var sendUpdateToServer = true;

            var deviceInfo = new DeviceDto()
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

            // The stored info is compared only when a device id already exists. All seven platform
            // fields must match to skip the update.
            if (AppState.Current.DeviceId != 0)
            {
                if (AppState.Current.DeviceInfo != null
                    && AppState.Current.DeviceInfo.PlatformDeviceId == deviceInfo.PlatformDeviceId
                    && AppState.Current.DeviceInfo.PlatformVersion == deviceInfo.PlatformVersion
                    && AppState.Current.DeviceInfo.PlatformName == deviceInfo.PlatformName
                    && AppState.Current.DeviceInfo.Manufacturer == deviceInfo.Manufacturer
                    && AppState.Current.DeviceInfo.ModelName == deviceInfo.ModelName
                    && AppState.Current.DeviceInfo.IdiomName == deviceInfo.IdiomName
                    && AppState.Current.DeviceInfo.DeviceName == deviceInfo.DeviceName)
                {
                    //Device info not changed we won't send the update to server anymore
                    sendUpdateToServer = false;
                }
            }

            if (sendUpdateToServer)
            {
                // When the device is offline or the plugin is unsupported, control falls through
                // to the DeviceId check below.
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, 5000).ConfigureAwait(false))
                    {
                        var api = RestService.For<IDeviceApiService>(_baseUrl);
                        try
                        {
                            // A DeviceId of 0 means the device has never been created on the
                            // server, so a create call is made instead of an update.
                            if (deviceInfo.DeviceId == 0)
                            {
                                createdDevice = await api.CreateDevice(deviceInfo).ConfigureAwait(false);
                            }
                            else
                            {
                                createdDevice = await api.UpdateDevice(deviceInfo.DeviceId, deviceInfo).ConfigureAwait(false);
                            }

                            AppState.Current.UpdateDeviceInfo(createdDevice);
                        }
                        catch (ApiException failResult)
                        {
                            ApiErrorResponse error = failResult.GetContentAs<ApiErrorResponse>();

                            // Unlike the other handlers, this one uses null-conditional access, so
                            // a missing error body gives an empty message.
                            return (ResponseCode.Error, error?.ErrorMessage ?? string.Empty);
                        }
                        catch (Exception ex)
                        {
                            return (ResponseCode.Error, ex.Message);
                        }

                        return (ResponseCode.Success, string.Empty);
                    }
                    else
                    {
                        // Returned when the server's host and port do not respond within 5000 ms.
                        return (ResponseCode.ServiceNotFound, "The CrimeScene service is not available currently");
                    }
                }

                // When offline, only a device that has never been created is reported as
                // NotConnected. One that already has an id counts as Success.
                if (AppState.Current.DeviceId == 0)
                {
                    return (ResponseCode.NotConnected, string.Empty);
                }
                else
                {
                    return (ResponseCode.Success, string.Empty);
                }
            }
            // Reached when the stored device info matches, so no network call is made.
            return (ResponseCode.Success, string.Empty);
        }

        /// <summary>
        /// With no stored registration id, it returns Success at once, without a network call.
        /// Otherwise it fetches the registration by id and writes it back to AppState, and then
        /// persists AppState.
        /// </summary>
        public async Task<(ResponseCode, string)> VerifyRegistration()
        {
            RegistrationResource registration = null;

            if (AppState.Current.RegistrationId == 0)
            {
                return (ResponseCode.Success, string.Empty);
            }

            try
            {
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, _reachableTimeout).ConfigureAwait(false))
                    {
                        var api = RestService.For<IRegistrationApiService>(_baseUrl);
                        try
                        {
                            // An ApiException is reported as Error, and the stored registration is
                            // then left unchanged.
                            registration = await api.GetRegistrationById(AppState.Current.RegistrationId).ConfigureAwait(false);
                        }
                        catch (ApiException failResult)
                        {
                            ApiErrorResponse error = failResult.GetContentAs<ApiErrorResponse>();
                            return (ResponseCode.Error, error.ErrorMessage);
                        }
                    }
                    else
                    {
                        return (ResponseCode.ServiceNotFound, "The registration service is offline or unreachable.");
                    }
                }
                else
                {
                    return (ResponseCode.NotConnected, "The device is offline.");
                }

                // When the server returns no body, the cached RegistrationInfo is used instead, so
                // a non-null cached value is still written back and saved.
                if (registration == null)
                {
                    registration = AppState.Current.RegistrationInfo;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return (ResponseCode.Error, ex.Message);
            }

            if (registration != null)
            {
                // The id is overwritten with the one the resource carries.
                AppState.Current.RegistrationId = registration.RegistrationId;
                AppState.Current.UpdateRegistrationInfo(registration);
                // This runs outside the try block, so an exception from SaveAsync propagates to
                // the caller.
                await AppState.Current.SaveAsync().ConfigureAwait(false);
            }

            return (ResponseCode.Success, string.Empty);
        }

        /// <summary>
        /// Returns the created or updated device, or null when the device is offline, the server
        /// cannot be reached, the status is non-success, or an exception is thrown.
        /// </summary>
        public async Task<DeviceResource> SaveDeviceDirect(DeviceDto createDeviceParams)
        {
            DeviceResource createdDevice = null;
            // Example: DeviceId 0 gives "api/v1/devices", and DeviceId 17 gives
            // "api/v1/devices/17". Both are sent with PostAsync.
            var url = createDeviceParams.DeviceId == 0 ? $"api/v1/devices" : $"api/v1/devices/{createDeviceParams.DeviceId}";

            try
            {
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, 5000).ConfigureAwait(false))
                    {
                        var resultContent = string.Empty;

                        var httpContent = new StringContent(JsonConvert.SerializeObject(createDeviceParams), Encoding.UTF8, "application/json");
                        var resultHttpResponse = await _client.PostAsync(url, httpContent).ConfigureAwait(false);
                        if (resultHttpResponse.IsSuccessStatusCode)
                        {
                            resultContent = await resultHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            createdDevice = JsonConvert.DeserializeObject<DeviceResource>(resultContent);
                        }
                        else
                        {
                            // A non-success body is read into resultContent, but createdDevice
                            // stays null.
                            if (resultHttpResponse.Content != null)
                            {
                                resultContent = await resultHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return createdDevice;
        }

        /// <summary>
        /// Fetches one registration over the shared HttpClient, or returns null on any failure.
        /// </summary>
        public async Task<RegistrationResource> VerifyRegistrationDirect(int registrationId)
        {
            RegistrationResource registration = null;
            var url = registrationId == 0 ? $"api/v1/registrations" : $"api/v1/registrations/{registrationId}";

            // An id of 0 returns null before any connectivity check. Example: id 42 is requested
            // at "api/v1/registrations/42".
            if (registrationId == 0)
            {
                return null;
            }

            try
            {
                if (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected)
                {
                    if (await CrossConnectivity.Current.IsRemoteReachable(_client.BaseAddress.Host, _client.BaseAddress.Port, 5000).ConfigureAwait(false))
                    {
                        var resultContent = string.Empty;

                        var resultHttpResponse = await _client.GetAsync(url).ConfigureAwait(false);
                        // On a non-success status, registration stays null.
                        if (resultHttpResponse.IsSuccessStatusCode)
                        {
                            resultContent = await resultHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            registration = JsonConvert.DeserializeObject<RegistrationResource>(resultContent);
                        }
                        else
                        {
                            if (resultHttpResponse.Content != null)
                            {
                                resultContent = await resultHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return registration;
        }

        /// <summary>
        /// Returns false only for an IOException. Any other exception is swallowed and reported as
        /// true, and a null, empty or missing path is also true, with nothing deleted. The callers
        /// shown do not use the return value.
        /// </summary>
        protected bool TryDeleteFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception)
            {
            }

            return true;
        }
    }

    /// <summary>
    /// The shape into which Refit error bodies are read through GetContentAs. Only ErrorMessage is
    /// used, as the returned message.
    /// </summary>
    class ApiErrorResponse
    {
        public string ErrorMessage { get; set; }
    }
}
