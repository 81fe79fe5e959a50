using PokeIn;
using System;
using VisualJS;
namespace VisualJS.Kernel
{
    /// <summary>
    /// VisualJS Messaging Operator
    /// </summary>
    public class JSON : PokeIn.IVISUALJSON
    {
        /// <summary>
        /// VisualJS Messaging Operator
        /// </summary>
        /// <param name="mess">Action</param>
        public JSON(string mess)
        {
            // The constructor goes through the Messsage property, so MessageText is the only store
            // of the text.
            Messsage = mess;
        }
        internal string MessageText;
        /// <summary>
        /// VisualJS Operator Message
        /// </summary>
        public string Messsage
        {
            get { return MessageText; }
            set
            {
                this.MessageText = value;
            }
        }
        /// <summary>
        /// Original String Operator
        /// </summary>
        /// <returns>Message</returns>
        public override string ToString()
        {
            // ToString and AsJsonText both return the raw text unchanged; a caller must pass text
            // that is already valid for its target, as nothing is escaped.
            return this.MessageText;
        }
        /// <summary>
        /// VisualJS Operator as JSON
        /// </summary>
        /// <returns>Message</returns>
        public string AsJsonText()
        {
             return this.MessageText;
        }
    }
}
