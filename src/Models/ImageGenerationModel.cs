namespace IxdeTec.UI.Models
{
    public class ImageGenerationModel
    {
        /// <summary>
        /// The prompt the image is generated from.
        /// </summary>
        public string Prompt { get; set; }
    }
}
