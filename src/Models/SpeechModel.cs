namespace IxdeTec.UI.Models
{
    public class SpeechModel
    {
        /// <summary>
        /// The text to speak.
        /// </summary>
        public string Text { get; set; }
    }
}
