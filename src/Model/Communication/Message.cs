/*
 * Holds one request or reply text with its request type and Static flag.
 */
namespace HRR.Model.Communication
{
    public class Message
    {
        public string Content { get; set; }
        public Request.RequestType Type { get; set; }
        public bool Static { get; set; }
    }
}
