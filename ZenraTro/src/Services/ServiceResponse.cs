/*
 * Pairs a ResponseCode with a message string; the constructor sets both, and both stay writable.
 */
namespace ZenraTro.Services
{
    public class ServiceResponse
    {
        public ResponseCode Code { get; set;}
        
        public string Msg { get; set; }

        public ServiceResponse(ResponseCode responseCode, string msg) {
            
            this.Code   = responseCode;
            
            this.Msg    = msg;
        }
    }
}
