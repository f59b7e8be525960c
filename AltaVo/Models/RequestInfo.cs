/*
 * Holds a status, a code and a message, all as strings.
 */
namespace AltaVo.Models
{
    public class RequestInfo
    {
        public string Status { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public RequestInfo() { }
    }
}
