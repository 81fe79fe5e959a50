/*
 * Contract for a client-bound control: its ID, a queue of RenderJob delegates, OriginalName, and
 * sending messages as strings or StringBuilders.
 */
using System.Collections.Generic;
using System.Text;

namespace ClientBridge
{
    interface IClientControl
    {
        string ClientID { get; set; }
        List<VisualJS.Service.RenderJob> PreRenderJobQue { get; }
        void SendToClient(string message);
        void SendToClient(ref StringBuilder message);
        string OriginalName { get; }
    }
}
