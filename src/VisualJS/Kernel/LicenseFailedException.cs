using System.Runtime.CompilerServices;
using Startup;

namespace VisualJS.Kernel
{
    /// <summary>
    /// An exception that is thrown when a license has failed
    /// </summary>
    public class LicenseFailedException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the System.Exception class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseFailedException(string message)
            : base(message)
        {
            // Bootstrap runs before the help link is read from the resource strings.
            Bootstrap.Touch();
            HelpLink = z.ResourceStrings.awr(53506);
        }
    }
}
