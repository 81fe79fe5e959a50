namespace VisualJS.Web.Forms
{
    public class ListView
    {
        /// <summary>
        /// A range of items the user selected.
        /// </summary>
        public class Range
        {
        }
    }
}
