/*
 * Converts WinForms and drawing values into the string, byte and number forms the web layer uses:
 * cursors to names, image list entries to resource URLs, dates to and from millisecond counts, and
 * colors to and from six-character codes. GetImageURL alone keeps state, filling the shared
 * per-key URL arrays in ImageUrlCache under a lock and registering each encoded image with
 * ResourceManager. The other methods keep no state, and their fixed text comes from
 * ResourceStrings lookups.
 */
using System;
using VisualJS;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using VisualJS.Kernel;
using VisualJS.Web.Forms;
using PokeIn;
using System.Web.UI;
using PokeIn.Comet;

namespace System
{
	public static class Extensions
	{
		/// <summary>
		/// Cursors are tested in a fixed order and the first match returns its resource string; any
		/// cursor not listed, custom ones included, gets the final fallback string.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static string ToCursorName(this Cursor cursor)
		{
			if (cursor == Cursors.Hand)
			{
				return z.ResourceStrings.awr(16654);
			}
			else if (cursor.Equals(Cursors.Arrow))
			{
				return z.ResourceStrings.awr(16666);
			}
			else if (cursor == Cursors.Cross)
			{
				return z.ResourceStrings.awr(16680);
			}
			else if (cursor == Cursors.AppStarting)
			{
				return z.ResourceStrings.awr(16694);
			}
			else if (cursor == Cursors.Help)
			{
				return z.ResourceStrings.awr(16720);
			}
			else if (cursor == Cursors.IBeam)
			{
				return z.ResourceStrings.awr(16732);
			}
			else if (cursor == Cursors.SizeAll)
			{
				return z.ResourceStrings.awr(16746);
			}
			else if (cursor == Cursors.SizeNESW)
			{
				return z.ResourceStrings.awr(16764);
			} 
			else if (cursor == Cursors.SizeNWSE)
			{
				return z.ResourceStrings.awr(16784);
			}
			else if (cursor == Cursors.SizeWE)
			{
				return z.ResourceStrings.awr(16804);
			}
			else if (cursor == Cursors.SizeNS)
			{
				return z.ResourceStrings.awr(16820);
			} 
			else if (cursor == Cursors.WaitCursor)
			{
				return z.ResourceStrings.awr(16836);
			}
			else if (cursor == Cursors.NoMove2D)
			{
				return z.ResourceStrings.awr(16860);
			}
			else
			{
				return z.ResourceStrings.awr(16880);
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static string GetImageURL(this ImageList imList,int index,bool refreshCache=false)
		{
			// Without a Tag there is no cache key, so nothing is encoded and an empty string is
			// returned.
			if (imList.Tag==null)
			{
				return "";
			}
			
			string key=imList.Tag.ToString();
			// The lock covers the lookup, growth and write of the shared array, so concurrent
			// calls here cannot lose each other's entries.
			lock(global::ImageCache.ImageUrlCache.UrlCache)
			{
				if (!global::ImageCache.ImageUrlCache.UrlCache.ContainsKey(key))
				{
					global::ImageCache.ImageUrlCache.UrlCache.Add(key,new string[imList.Images.Count]);
				}
				else
				{
					// Arrays only grow: a cached length of 3 with 5 images now gives a 5-slot
					// array holding the 3 URLs, with slots 3 and 4 null until requested; a list
					// that shrank keeps the longer array.
					if (global::ImageCache.ImageUrlCache.UrlCache[key].Length<imList.Images.Count)
					{
						string[] oldstr=global::ImageCache.ImageUrlCache.UrlCache[key];
						string[] newstr=new string[imList.Images.Count];
						for (int i=0;i<oldstr.Length;i=i+1)
						{
							newstr[i]=oldstr[i];
						}
						global::ImageCache.ImageUrlCache.UrlCache[key]=newstr;
					}
				}
				// An index past the array throws IndexOutOfRangeException; a null slot or
				// refreshCache re-encodes the image and overwrites the cached URL.
				if (global::ImageCache.ImageUrlCache.UrlCache[key][index]==null || refreshCache)
				{
					string resourceTarget=key;
					
					VisualJS.Web.Forms.PictureBox.ImageType imgType=VisualJS.Web.Forms.PictureBox.ImageType.PNG;
					// Each read of Images[index] makes a new copy, so it is read once and the copy
					// disposed once encoded.
					Image img=imList.Images[index];
					if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
					{
						imgType=VisualJS.Web.Forms.PictureBox.ImageType.JPG;
					}
					else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
					{
						imgType=VisualJS.Web.Forms.PictureBox.ImageType.GIF;
					}
					
					byte[] src=null;
					global::Imaging.ImageCodecs.EncodeImage(img,out src,95,imgType);
					img.Dispose();
					// The resource name is the key plus the index, e.g. key "tools" and index 2
					// give "tools2", and the URL built below embeds that same name.
					ResourceManager.AddReplaceResource(ref src,resourceTarget+index.ToString(),ResourceType.Image,z.ResourceStrings.awr(16898),"");
					string ret=CometSettings.ResourceTarget+z.ResourceStrings.awr(16908)+resourceTarget+index.ToString()+z.ResourceStrings.awr(16924);
					
					global::ImageCache.ImageUrlCache.UrlCache[key][index]=ret;
					return ret;
				}
				else
				{
					return global::ImageCache.ImageUrlCache.UrlCache[key][index];
				}
			}
		}
		
		/// <summary>
		/// Milliseconds since a fixed base date, since Ticks/TicksPerMillisecond turns 100 ns ticks into ms.
		/// Integer division drops any fraction of a millisecond.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static double ToChartData(this DateTime date)
		{
			// A date earlier than the base would fall below DateTime.MinValue, so Subtract throws;
			// the long quotient is widened to double on return.
			TimeSpan ts=new TimeSpan(DateTime.Parse(z.ResourceStrings.awr(16950)).Ticks);
			DateTime newDate=date.Subtract(ts);
			return (newDate.Ticks/TimeSpan.TicksPerMillisecond);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static DateTime ToDateTime(this double data)
		{
			// The value is cast to long first, so fractional milliseconds are dropped before the
			// span is added to the parsed base date.
			TimeSpan ts=new TimeSpan(TimeSpan.TicksPerMillisecond*(long)data);
			DateTime newDate=Convert.ToDateTime(z.ResourceStrings.awr(16970)).Add(ts);
			return newDate;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static byte[] ToBytes(this string str)
		{
			return CometSettings.SerializationEncoding.GetBytes(str);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static string ToWebColor(this Color color)
		{
			// Only a Color equal to Color.Transparent takes the fallback string; otherwise alpha
			// is ignored.
			if (color!=Color.Transparent)
			{
				// (R - R%16)/16 is the high four bits and R%16 the low four, each picking a
				// character from a lookup string; e.g. R=200 gives positions 12 and 8.
				char charByte=z.ResourceStrings.awr(16990)[(color.R-color.R%16)/16];
				string A=new string(charByte,1);
				A=A+z.ResourceStrings.awr(17026)[color.R%16];
				charByte=z.ResourceStrings.awr(17062)[(color.G-color.G%16)/16];
				string B=new string(charByte,1);
				B=B+z.ResourceStrings.awr(17098)[color.G%16];
				charByte=z.ResourceStrings.awr(17134)[(color.B-color.B%16)/16];
				string C=new string(charByte,1);
				C=C+z.ResourceStrings.awr(17170)[color.B%16];
				return (z.ResourceStrings.awr(17206)+A+B+C);
			}
			else
			{
				return z.ResourceStrings.awr(17212);
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static Color ToColor(this string clr)
		{
			// Every occurrence of a resource string is removed, then the text is trimmed and
			// upper-cased; a null string throws.
			string nClr=clr.Replace(z.ResourceStrings.awr(17238),string.Empty).Trim().ToUpper();
			// #FFF must become #FFFFFF
			if (nClr.Length==3)
			{
				string fill=nClr[0].ToString()+nClr[0].ToString();
				fill=fill+nClr[1].ToString()+nClr[1].ToString();
				fill=fill+nClr[2].ToString()+nClr[2].ToString();
				nClr=fill;
			}
			// check length
			if (nClr.Length!=6)
			{
				return Color.White;
			} 
			int[] clrs=new int[6];
			for (int x=0;x<6;x=x+1)
			{
				// Each character's position in the lookup string is its digit value, and pairs
				// combine as high*16+low; e.g. positions 2 and 5 give 37.
				clrs[x]=z.ResourceStrings.awr(17244).IndexOf(nClr[x]);
				// invalid character
				if (clrs[x]==-1)
				{
					return Color.White;
				}
			}
			return Color.FromArgb(((clrs[0]*16)+clrs[1]),((clrs[2]*16)+clrs[3]),((clrs[4]*16)+clrs[5]));
		}
	}
}
