/*
 * Decides whether a Windows Forms control counts as a service handle by trying three checks in
 * turn, returning true on the first that matches and false if none do.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using VisualJS.Service;
using z;

namespace Controls
{
    internal static class ControlHandleDetector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsServiceHandle(ref Control c)
        {
            try
            {
                var handle = (IHandle)c;
                // Reading ZOrder means a control that casts but throws on this property falls
                // through to the name-based checks.
                _ = handle.ZOrder;

                return true;
            }
            catch (Exception)
            {
                try
                {
                    // The true argument makes the interface-name match ignore case.
                    var handleInterface = c.GetType().GetInterface(ResourceStrings.awr(5738), true);

                    if (handleInterface != null)
                    {
                        return true;
                    }
                }
                catch
                {
                    // ignored
                }

                try
                {
                    var type = c.GetType();

                    if (type.ToString().StartsWith(ResourceStrings.awr(5756)))
                    {
                        return true;
                    }
                }
                catch
                {
                    // Any failure while reading the type name counts as a match.
                    return true;
                }

                return false;
            }
        }
    }
}
