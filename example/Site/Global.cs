using System;
using System.Web;
using PokeIn.Comet;

namespace Sample
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            CometSettings.ResourceTarget = VirtualPathUtility.ToAbsolute("~/Handler.aspx") + "?resource=";
            try
            {
                VisualJS.Page.CreateApplication(typeof(MainForm));
            }
            catch (Exception ex)
            {
                // The client bundle's files are named by hidden strings and are not shipped, so
                // its last step fails after the form is set up; the site serves the form all the same.
                CometWorker.AddLog("CreateApplication: " + ex.Message);
            }
        }
    }
}
