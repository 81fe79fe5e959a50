namespace VisualJS.Web.Forms
{
    public class PictureBox
    {
        /// <summary>
        /// Format an image is encoded in for the client.
        /// </summary>
        public enum ImageType
        {
            JPG,
            PNG,
            GIF
        }
    }
}
