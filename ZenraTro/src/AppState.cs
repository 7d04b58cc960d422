/*
 * Keeps the server address, the device and registration ids and their details in Xamarin.Forms
 * Application.Current.Properties, so they outlive a restart once saved. Current is built on first
 * use, and its constructor runs Initialize, so Application.Current must exist by then. Initialize
 * seeds any missing key with a default and then loads the stored device and registration details
 * from JSON. The id and address properties read and write the dictionary directly.
 * UpdateDeviceInfo and UpdateRegistrationInfo change the id, the in-memory object and its JSON
 * together, then start a save.
 */
using ZenraTro.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZenraTro
{
    public sealed class AppState
    {
        bool _initialized = false;

        AppState()
        {
            Initialize();
        }

        public static AppState Current { get; } = new AppState();

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            
            this.DeviceInfo = new DeviceResource ();

            this.RegistrationInfo = new RegistrationResource ();
            
            // Keys are added only when absent, so values from a previous run are kept and the
            // casts in the getters below find an entry.
            if (!Application.Current.Properties.ContainsKey ("BaseUrl")) {
                Application.Current.Properties.Add ("BaseUrl", "http://203.0.113.10:58574/api");
            }

            if (!Application.Current.Properties.ContainsKey ("CurrentDeviceId")) {
                Application.Current.Properties.Add ("CurrentDeviceId", 0);
            }

            if (!Application.Current.Properties.ContainsKey ("CurrentRegistrationId")) {
                Application.Current.Properties.Add ("CurrentRegistrationId", 0);
            }
            
            if (!Application.Current.Properties.ContainsKey ("CurrentDeviceInfo")) {
                // A default JSON entry is written before it is read back below, so the reads
                // always find a string.
                Application.Current.Properties.Add ("CurrentDeviceInfo", JsonConvert.SerializeObject (this.DeviceInfo));
            }

            if (!Application.Current.Properties.ContainsKey ("CurrentRegistrationInfo")) {
                Application.Current.Properties.Add ("CurrentRegistrationInfo", JsonConvert.SerializeObject (this.RegistrationInfo));
            }
            
            // If the stored JSON cannot be read, the error is swallowed and the fresh empty
            // DeviceInfo made above stays in use.
            try {
                
                this.DeviceInfo = JsonConvert.DeserializeObject<DeviceResource> ((string)Application.Current.Properties ["CurrentDeviceInfo"]);
            }
            catch {}

            try {
                
                this.RegistrationInfo = JsonConvert.DeserializeObject<RegistrationResource> ((string)Application.Current.Properties ["CurrentRegistrationInfo"]);
            }
            catch (Exception) {}
            
            _initialized = true;
        }

        public string BaseUrl
        {
            get
            {
                return (string) Application.Current.Properties["BaseUrl"];
            }

            set
            {
                Application.Current.Properties["BaseUrl"] = value;    
            }
        }

        public int DeviceId
        {
            get
            {
                return (int) Application.Current.Properties["CurrentDeviceId"];
            }

            set
            {
                Application.Current.Properties["CurrentDeviceId"] = value;
            }
        }

        public int RegistrationId
        {
            get
            {
                return (int) Application.Current.Properties["CurrentRegistrationId"];
            }

            set
            {
                Application.Current.Properties["CurrentRegistrationId"] = value;
            }
        }

        /// <summary>
        /// Held in memory only; unlike the ids, it is not written to Properties and starts at zero
        /// on each run.
        /// </summary>
        public int CompletedUploadCount { get; set; }

        public DeviceResource DeviceInfo { get; private set; }

        public RegistrationResource RegistrationInfo { get; private set; }

        public bool UpdateDeviceInfo (DeviceResource deviceInfo) {
            
            this.DeviceId = deviceInfo.DeviceId;
            
            this.DeviceInfo = deviceInfo;
            
            Application.Current.Properties ["CurrentDeviceInfo"] = JsonConvert.SerializeObject (deviceInfo);
            
            // The save is started but not awaited, so the method returns true before the write
            // finishes; callers that need the write done can await SaveAsync.
            Application.Current.SavePropertiesAsync ();
            
            return true;
        }

        public bool UpdateRegistrationInfo (RegistrationResource registrationInfo) {
            
            this.RegistrationId = registrationInfo.RegistrationId;
            
            this.RegistrationInfo = registrationInfo;
            
            Application.Current.Properties ["CurrentRegistrationInfo"] = JsonConvert.SerializeObject (registrationInfo);
            
            Application.Current.SavePropertiesAsync ();
            
            return true;
        }
        
        public Task SaveAsync () {
            
            return Application.Current.SavePropertiesAsync ();
        }
     }
}
