/*
 * Cut, copy and paste actions, with a handler that receives the sender and the action.
 */
using System;
using System.Windows.Forms;

namespace VisualJS.Web.Forms
{
    public enum ControlAction
    {
        Cut,
        Copy,
        Paste
    }

    public delegate void ControlActionEventHandler(Object sender, ControlAction action);
}
