/*
 * Builds one shared set of labels, case-id format and media-visibility flags for the app. The
 * private constructor runs Initialize, so Current is the only instance and its values are set
 * there once. A later Initialize call returns at once, so values changed through the public
 * setters stay in place.
 */
namespace ZenraTro
{
    public class AppConfig
    {
        bool _initialized = false;
        
        AppConfig()
        { 
            Initialize ();
        }

        public static AppConfig Current { get; } = new AppConfig ();

        public void Initialize() 
        {
            if (_initialized) 
            {
                return;
            }

            this.CaseIdLabel = "Incident #";

            this.ConfirmCaseIdLabel = "Confirm Incident #";
            
            this.ImportSetDescriptionLabel = "Description";
            
            this.CaseIdPlaceholder = "YY-######";
            
            // Two digits, then a dash, then one to six digits, and the first digit must be 1 or 2:
            // "19-123456" matches, while "19-1234567" and "39-1" do not.
            this.CaseIdPattern = @"^(1|2)\d-\d{1,6}$";
            
            this.IsVisibleConfirmCaseId = true;
            
            this.IsVisibleImportSetDescription = true;
            
            this.IsVisiblePhotoCamera = true;
            
            this.IsVisiblePhotoGallery = true;
            
            this.IsVisibleAudio = true;
            
            this.IsVisibleVideo = false;
            
            // Every default is replaced only when AppConstants.MockData is "SAMPLECITY"; with the
            // shown value "DEMO" the defaults stay.
            if(AppConstants.MockData == "SAMPLECITY") {
                
                this.CaseIdLabel = "GO #";

                this.ConfirmCaseIdLabel = "Confirm GO #";
                
                this.ImportSetDescriptionLabel = "Description";
                
                this.CaseIdPlaceholder = "YYYY-######";
                
                // A four-digit year starting with 19 or 20: "2019-42" matches, while "1899-1" and
                // "19-42" do not.
                this.CaseIdPattern = @"^(19|20)\d{2}-\d{1,6}$";
                
                this.IsVisibleConfirmCaseId = true;
                
                this.IsVisibleImportSetDescription = true;
                
                this.IsVisiblePhotoCamera = true;
                
                this.IsVisiblePhotoGallery = false;
                
                this.IsVisibleAudio = true;
                
                this.IsVisibleVideo = false;
            }
            
            // Set only after all values are assigned, so later calls skip the whole block.
            _initialized = true;
        }

        public string CaseIdLabel { get; set; }

        public string ConfirmCaseIdLabel { get; set; }
        
        public string ImportSetDescriptionLabel { get; set; }
        
        public string CaseIdPlaceholder { get; set; }

        public string CaseIdPattern { get; set; }
        
        public bool IsVisibleConfirmCaseId { get; set; }
        
        public bool IsVisibleImportSetDescription { get; set; }
        
        public bool IsVisiblePhotoCamera { get; set; }

        public bool IsVisiblePhotoGallery { get; set; }

        public bool IsVisibleAudio { get; set; }
        
        public bool IsVisibleVideo { get; set; }
    }
}
