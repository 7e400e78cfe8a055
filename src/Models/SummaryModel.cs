namespace IxdeTec.UI.Models
{
    public class SummaryModel
    {
        /// <summary>
        /// The text to summarize.
        /// </summary>
        public string Text { get; set; }
    }
}
