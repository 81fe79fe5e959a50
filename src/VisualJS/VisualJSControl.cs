/*
 * A server control that registers startup scripts during OnInit, built from a handler URL and a
 * form type name, and renders no inner content itself. HandlerURL and FormName fill the two
 * backing fields; when either is empty, only a script built from resource strings for the missing
 * settings is registered. When both are set, it registers a handler script, a per-control script
 * carrying the encrypted form name joined with the ClientID, and a shared inner script.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VisualJS;
using System.Windows.Forms;
using VisualJS.Web.Forms;
using PokeIn;
namespace VisualJS
{
	[DefaultProperty("HandleURL"),ToolboxData("<{0}:VisualJSControl style='overflow:visible;display:block;width:200px;height:200px;' runat=server></{0}:VisualJSControl>"),ToolboxBitmap(typeof(System.Windows.Forms.Panel))]
	public class VisualJSControl: WebControl
	{
		internal string HandlerUrlBacking="";
		internal string FormNameBacking="";
		
		[Description("PokeIn Handler"),DefaultValue(""),Localizable(true)]
		public string HandlerURL
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return HandlerUrlBacking;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]set
			{
				HandlerUrlBacking=value;
			}
		}
		
		[Description("Strong Type Name i.e. SampleNamespace.VisualJSApp.MainForm, SampleNamespace"),DefaultValue(""),Localizable(true)]
		public string FormName
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return FormNameBacking;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]set
			{
				FormNameBacking=value;
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]protected override void OnInit(EventArgs e)
		{
			string execHandler="";
			bool auto=true;
			if (FormNameBacking=="")
			{
				auto=false;
				execHandler=execHandler+z.ResourceStrings.awr(17280);
			}
			if (HandlerUrlBacking=="")
			{
				auto=false;
				execHandler=execHandler+z.ResourceStrings.awr(17388);
			}
			string innerScript="";
			string javaScriptData;
			if (!auto)
			{
				execHandler=z.ResourceStrings.awr(17500)+execHandler+z.ResourceStrings.awr(17534);
			}
			else
			{
				// The handler URL appears three times, and Now.Millisecond adds a value from 0 to
				// 999 to the script.
				execHandler=z.ResourceStrings.awr(17562)+HandlerUrlBacking+z.ResourceStrings.awr(17596)+HandlerUrlBacking+z.ResourceStrings.awr(17830)+HandlerUrlBacking+z.ResourceStrings.awr(18014)+System.DateTime.Now.Millisecond.ToString()+z.ResourceStrings.awr(18064);
				innerScript=z.ResourceStrings.awr(18098);
			}
			// Joining the ClientID to the form name makes each control's encrypted payload
			// distinct; it is built in both branches but registered only when auto is true.
			string finalFormName=FormNameBacking+z.ResourceStrings.awr(19288)+this.ClientID;
			string encryptedFormName;
			Encryption.StringCipher.Encrypt(ref finalFormName,out encryptedFormName,System.Text.Encoding.UTF8);
			javaScriptData=z.ResourceStrings.awr(19294)+encryptedFormName+z.ResourceStrings.awr(19558);
			// RegisterStartupScript ignores a second script with the same type and key, so this
			// fixed key and the inner script's fixed key register once per page, while the
			// ClientID key lets every control add its own data script.
			this.Page.ClientScript.RegisterStartupScript(typeof(VisualJSControl),z.ResourceStrings.awr(19604),execHandler);
			if (auto)
			{
				this.Page.ClientScript.RegisterStartupScript(typeof(VisualJSControl),z.ResourceStrings.awr(19646)+this.ClientID,javaScriptData);
				this.Page.ClientScript.RegisterStartupScript(typeof(VisualJSControl),z.ResourceStrings.awr(19680),innerScript);
			}
			base.OnInit (e);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]protected override void RenderContents(HtmlTextWriter output)
		{
		}
	}
}
