using System;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Startup;

namespace VisualJS.Kernel
{
    /// <summary>
    /// Adds a key retreieved from VisualJS to this assembly
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    [ComVisible(true)]
    public sealed class VisualJSProjectKeyAttribute : Attribute
    {
        /// <summary>
        /// Holds the account id passed to the constructor. ProjectKey returns it unchanged,
        /// including null.
        /// </summary>
        string _Username;

        /// <summary>
        /// Retrieves the key created
        /// </summary>
        public String ProjectKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Username;
            }
        }

        /// <summary>
        /// Constructs a VisualJS key
        /// </summary>
        /// <param name="accountId">Account ID to generate the key with</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VisualJSProjectKeyAttribute(string accountId)
        {
            // Bootstrap runs before the key is stored.
            Bootstrap.Touch();
            _Username = accountId;
        }
    }
}
