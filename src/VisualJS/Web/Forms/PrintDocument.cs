/*
 * Sends an image to a browser client for printing. Print encodes the image as a JPEG resource
 * under a per-client unique name and builds an HTML page that shows only that image when printed.
 * It stores the page as a resource and sends the client a "print" call with the page's address.
 * The client is identified by a named thread data slot, so Print must run on a thread where that
 * slot has been set. A queued thread-pool job deletes the image resource after 20 seconds.
 */
using Imaging;
using PokeIn.Comet;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Text;

namespace VisualJS.Web.Forms
{
    /// <summary>
    /// Printer Control 
    /// </summary>
    [DefaultEvent("PrintPage")]
    [ToolboxBitmap(typeof(System.Drawing.Printing.PrintDocument)), ToolboxItem(true), Description("VisualJS Printer Control"), DefaultProperty("DocumentName")]
    public class PrintDocument : Component
    {

        /// <summary>
        /// Static, so request ids are unique across all PrintDocument instances in the process.
        /// </summary>
        internal static long RequestCounter = 0;
        /// <summary>
        /// Current Frame ID
        /// </summary>
        /// <returns>Frame ID or null</returns>
        internal string GetCurrentClientId()
        {
            string id;
            // The client id comes from the calling thread, not from this component; on a thread
            // where the slot was never set this returns null.
            System.LocalDataStoreSlot slot = System.Threading.Thread.GetNamedDataSlot("VJS_FRAMEID");
            object slotData = System.Threading.Thread.GetData(slot);
            if (slotData != null) id = slotData.ToString();
            else
                return null;
            return id;
        }

        internal static long NextRequestId()
        {
            // Moves the counter from 0 to 999999 only once, so the first id returned is 1000000
            // and each later call adds one atomically.
            System.Threading.Interlocked.CompareExchange(ref RequestCounter, 999999, 0);
            return System.Threading.Interlocked.Increment(ref RequestCounter);

        }

        /// <summary>
        /// Print Bitmap
        /// </summary>
        /// <param name="bmp">Bitmap Image</param>
        /// <param name="pageTitle">Target Page Title</param>
        /// 
        public void Print(Bitmap bmp, string pageTitle = "")
        {
            this.Print((Image)bmp, pageTitle);
        }
      
        /// <summary>
        ///  Print Image
        /// </summary>
        /// <param name="im">Image</param>
        /// <param name="pageTitle">Target Page Title</param>
        public void Print(Image im, string pageTitle = "")
        {
            string clientId = GetCurrentClientId();
            long index = NextRequestId();
            // Example: client "c7" with id 1000000 gives "c7_DrawImg_1000000"; the page is stored
            // as "c7_DrawImg_1000000.html".
            string resourceName = clientId + "_DrawImg_" + index.ToString();

            byte[] buffer;
            // JPEG at quality 95; the encoded bytes are held in the store, so the caller's Image
            // is not needed after this call.
            ImageCodecs.EncodeImage(im, out buffer, 95, Forms.PictureBox.ImageType.JPG);
            ResourceManager.AddReplaceResource(ref buffer, resourceName, ResourceType.IMG_JPG);

            // The delegate is created once and reused for every later print.
            if (onFinish == null) onFinish = finish;

            // The 20-second deletion timer starts before the page is sent, so the client has that
            // long to load the image; only the image is deleted this way, not the HTML page.
            System.Threading.ThreadPool.QueueUserWorkItem(onFinish, resourceName);

            // Used only as the image src in the page; the variable is reused below for the page
            // address.
            string target = CometSettings.ResourceTarget + "/" + resourceName + "?v=";

            var html =
          @"<!DOCTYPE html><html><head><title>"  + pageTitle + @"</title> 
            <style type=""text/css"">#pd {display: block;margin: 0 auto;} body {background-color: white;margin: 0px;text-align: center;} @media print {body {margin: 0" +
                    @"px;text-align: left}#pd,body {margin: 0px;}#pd {display: inline;height: auto;} body *:not(#pd) {display: none !important;}}@page {sizedefault;}.page {page-break-after: always;page-break-inside: avoid;height: 100%;}</style>" +
                    @"</head><body>" +
                    @"<div class='page'>" +
                    @"<img id=""pd"" src = '" + target +
                    @"' width = '" + im.Width.ToString() +
                    @"' height = '" + im.Height.ToString() + @"'/>" +
                    @"</div>" +
                    @"</body></html>";
            
            // The page is always encoded as UTF-8, independent of
            // CometSettings.SerializationEncoding.
            buffer = Encoding.UTF8.GetBytes(html);
            ResourceManager.AddReplaceResource(ref buffer, resourceName + ".html", ResourceType.TEXT, "text/html");
            target = CometSettings.ResourceTarget + "/" + resourceName + ".html";
            ResourceManager.ResourceOneShot(resourceName + ".html");
            // Tells the client identified by the thread's frame id to open the page address and
            // print it.
            CometWorker.SendToClient(clientId, PokeIn.JSON.Method("print", target));

        }

        /// <summary>
        /// Print 
        /// </summary>
        /// <param name="width">Image Width</param>
        /// <param name="height">Image Height</param>
        /// <param name="gc">Graphics Source</param>
        /// <param name="pageTitle">Target Page Title</param>
        public void Print(int width, int height, Graphics gc, string pageTitle = "")
        {
            // Print encodes the image before it returns, so the Bitmap made here is disposed then.
            using (Bitmap bitmap = new Bitmap(width, height, gc))
                this.Print(bitmap, pageTitle);
        }

        /// <summary>
        /// VisualJS Print Component
        /// </summary>
        public PrintDocument()
        { 
        }

        /// <summary>
        /// Shared by all instances and set on first Print.
        /// </summary>
        private static System.Threading.WaitCallback onFinish;

        /// <summary>
        /// Delete Printed Resource
        /// </summary>
        /// <param name="resourceName">Resource Name</param>
        static void finish(object resourceName)
        {
            // Blocks a thread-pool thread for the whole delay before deleting the image.
            System.Threading.Thread.Sleep(20000);
            ResourceManager.DeleteResource(resourceName.ToString());
        }
    }
}
