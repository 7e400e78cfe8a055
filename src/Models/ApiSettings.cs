namespace IxdeTec.UI.Models
{
    /// <summary>
    /// The AI backend's address, endpoint paths and sign-in, bound from the "ApiSettings" section.
    /// </summary>
    public class ApiSettings
    {
        public string BaseUrl { get; set; }
        public string AuthEndpoint { get; set; }
        public string CreateImgEndpoint { get; set; }
        public string SummarizeEndpoint { get; set; }
        public string TextToSpeechEndpoint { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
