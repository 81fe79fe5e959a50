/*
 * Creates forms for incoming connections and checks that a session stamp stays fresh. CreateForm
 * picks one of FormRegistry's tracked types from a number and a flag in the request parameters,
 * then instantiates it with the client id. VerifySession reads a stamp stored in the AppDomain
 * under SessionDataKey, at most about once per second. When that stamp is missing or more than two
 * seconds old, it marks the session invalid and calls DisposeOrReport. DisposeOrReport disposes
 * the control's container, or shows a throttled message and rethrows. lastErrorTime, lastPollTime
 * and sessionValid are shared by every caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using Comet.Sessions;
using Encryption;
using PokeIn.Comet;
using Startup;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Sentinel
{
    internal static class ControlGuard
    {
        /// <summary>
        /// UTC file time of the last message shown; the starting value of 0 lets the first message
        /// through.
        /// </summary>
        internal static long lastErrorTime;
        /// <summary>
        /// UTC file time of the last stamp check, read and written with volatile access because
        /// several threads may call VerifySession.
        /// </summary>
        internal static long lastPollTime;
        /// <summary>
        /// Starts true; while it is false, each VerifySession call first demands a stamp no more
        /// than two seconds old.
        /// </summary>
        internal static bool sessionValid;
        internal static readonly String SessionDataKey;
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void DisposeOrReport(ref Control control, String message)
        {
            try
            {
                // A null Site or Container fails here just like an exception from Dispose; every
                // failure is rethrown after the optional message.
                control.Site.Container.Dispose();
            }
            catch
            {
                var now = DateTime.Now;
                // File times count 100 ns ticks. A gap of 30,000,000 ticks is 3 seconds and shows
                // the message, while 15,000,000 ticks (1.5 s) stays silent.
                if (new TimeSpan(now.ToFileTimeUtc() - lastErrorTime).TotalSeconds > 2)
                {
                    MessageBox.Show(message);
                    lastErrorTime = DateTime.Now.ToFileTimeUtc();
                }
                throw;
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)] internal static VisualJS.Web.Forms.Form CreateForm(ref ConnectionDetails details)
		{
		    // Setup must be done and at least one type must be tracked; otherwise an exception is
		    // thrown.
		    if (!FormRegistry.IsSetupDone)
		        throw new Exception(z.ResourceStrings.awr(53060));
		    var formType = default(Type);
		    if (FormRegistry.TrackedTypes.Length == 0)
		        throw new Exception(z.ResourceStrings.awr(53152));
		    if (FormRegistry.TrackedTypes.Length == 1)
		        formType = FormRegistry.TrackedTypes [ 0 ];
		    else
		    {
		        var rangeText = default(String);
		        try
		        {
		            // A missing or unreadable parameter leaves rangeText null and flagged false
		            // instead of failing.
		            rangeText = details.RequestParams [ z.ResourceStrings.awr(53254) ];
		        }
		        catch
		        {
		        }
		        var flagged = false;
		        try
		        {
		            flagged = Convert.ToBoolean(details.RequestParams [ z.ResourceStrings.awr(53266) ]);
		        }
		        catch
		        {
		        }

		        // The fallback starts as the first type. For a flagged request it becomes the last
		        // type whose handler has TouchPreferred set.
		        var fallbackType = FormRegistry.TrackedTypes [ 0 ];
		        var hasUnflagged = false;
		        var hasFlagged = false;
		        // TypeHandlers[i] describes TrackedTypes[i]. The loop records whether
		        // TouchPreferred and non-TouchPreferred handlers exist at all.
		        for (var i = 0; i < FormRegistry.TypeHandlers.Length; i++)
		            if (FormRegistry.TypeHandlers [ i ].TouchPreferred)
		            {
		                if (flagged)
		                    fallbackType = FormRegistry.TrackedTypes [ i ];
		                hasFlagged = true;
		            }
		            else
		                hasUnflagged = true;
		        var found = false;
		        if (rangeText != null)
		        {
		            var rangeValue = default(int);
		            // Text that does not parse as a number skips the search and leaves the
		            // fallback in place.
		            if (Int32.TryParse(rangeText, out rangeValue))
		            {
		                // The first match wins. A flagged request only considers TouchPreferred handlers when
		                // any exist, and an unflagged one only considers non-TouchPreferred handlers when any
		                // exist.
		                for (var k = 0; k < FormRegistry.TypeHandlers.Length && !found; k++)
		                    if (flagged || !hasUnflagged || !FormRegistry.TypeHandlers [ k ].TouchPreferred)
		                        if (!flagged || !hasFlagged || FormRegistry.TypeHandlers [ k ].TouchPreferred)
		                        {
		                            // A handler with Min and Max both 0 never matches and can only
		                            // become the fallback. Otherwise a bound of 0 is open: Min 0
		                            // and Max 800 match 500, while Min 801 and Max 0 match 1200
		                            // but not 700.
		                            if (FormRegistry.TypeHandlers [ k ].WidthSetting.Max == 0 && FormRegistry.TypeHandlers [ k ].WidthSetting.Min == 0)
		                                fallbackType = FormRegistry.TrackedTypes [ k ];
		                            else if (FormRegistry.TypeHandlers [ k ].WidthSetting.Min == 0 || rangeValue >= FormRegistry.TypeHandlers [ k ].WidthSetting.Min)
		                                if (rangeValue <= FormRegistry.TypeHandlers [ k ].WidthSetting.Max || FormRegistry.TypeHandlers [ k ].WidthSetting.Max == 0)
		                                {
		                                    formType = FormRegistry.TrackedTypes [ k ];
		                                    found = true;
		                                }
		                        }
		            }
		        }
		        if (!found)
		            formType = fallbackType;
		    }
		    // The chosen type needs a constructor taking the client id. On any failure the message
		    // and inner message are logged and null is returned.
		    try
		    {
		        var form =
		            (VisualJS.Web.Forms.Form)
		                Activator.CreateInstance
		                    (
		                        formType, new object [] {details.ClientId}
		                    );
		        form.connection = details;
		        return form;
		    }
		    catch (Exception ex)
		    {
		        CometWorker.AddLog(ex.Message);
		        if (ex.InnerException != null)
		            CometWorker.AddLog(ex.InnerException.Message);
		        return null;
		    }
		}

		[MethodImpl(MethodImplOptions.NoInlining)] internal static void VerifyIfNeeded(ref Control control,
			bool verify)
		{
			if (verify)
				VerifySession(ref control);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ControlGuard()
		{
			Bootstrap.Touch();
			lastErrorTime = 0L;
			lastPollTime = 0L;
			sessionValid = true;
			// SessionDataKey is readonly, so it can only be set here; Encrypt fills it through its
			// out parameter from the string returned by awr.
			SessionDataKey = "";
			var keySource = z.ResourceStrings.awr(53280);
			StringCipher.Encrypt(ref keySource, out SessionDataKey, System.Text.Encoding.UTF8);
		}

		[MethodImpl(MethodImplOptions.NoInlining)] internal static void VerifySession(ref Control control)
		{
			if (!sessionValid)
			{
				var stamp = AppDomain.CurrentDomain.GetData(SessionDataKey);
				// Starts at about five seconds, so a stamp that is missing or unreadable counts as
				// stale.
				var elapsed = DateTime.Now - DateTime.Now.AddSeconds(-5);
				try
				{
					if (stamp != null)
					{
						var now = DateTime.Now;
						// The stamp must be a boxed long file time. Any other type throws, the
						// exception is ignored, and the five-second default stays.
						elapsed = new TimeSpan(now.ToFileTimeUtc() - (long) stamp);
					}
				}
				catch (Exception)
				{
				}
				if (stamp == null || elapsed.TotalSeconds > 2)
				{
					DisposeOrReport(ref control, z.ResourceStrings.awr(53310));
					return;
				}
			}
			var lastPoll = Thread.VolatileRead(ref lastPollTime);
			var current = DateTime.Now.ToFileTimeUtc();
			// Checks run at most once per 999 ms; a call 400 ms after the last check returns at
			// once. lastPollTime is written before the stamp is read, so other threads skip the
			// check meanwhile.
			if (new TimeSpan(current - lastPoll).TotalMilliseconds >= 999)
			{
				Thread.VolatileWrite(ref lastPollTime, current);
				var latest = AppDomain.CurrentDomain.GetData(SessionDataKey);
				if (latest != null)
					try
					{
						// A stamp more than two seconds older than current gets one more read
						// after 500 ms. It is still compared against the same current, and if it
						// remains too old it is discarded.
						if (new TimeSpan(current - (long) latest).TotalSeconds > 2)
						{
							Thread.Sleep(500);
							latest = AppDomain.CurrentDomain.GetData(SessionDataKey);
							if (new TimeSpan(current - (long) latest).TotalSeconds > 2)
								latest = null;
						}
						else
							sessionValid = true;
					}
					catch
					{
						latest = null;
					}
				// An absent stamp also lands here, marking the session invalid so that later calls
				// demand a fresh stamp first.
				if (latest == null)
				{
					sessionValid = false;
					DisposeOrReport(ref control, z.ResourceStrings.awr(53408));
				}
			}
		}
	}
}
