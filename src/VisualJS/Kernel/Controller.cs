namespace VisualJS.Kernel {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO.Compression;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using System.Text;
    using VisualJS.Web.Forms;
    using PokeIn.Comet;

    /// <summary>
    /// Represents a framework kernel that manages all forms interactions with <see cref="T:VisualJS.Web.Forms.Form" /> class. Use this class to access a execution environment and class members from a running <see cref="T:VisualJS.Web.Forms.Form" />.
    /// </summary>
    public class Controller : IDisposable {
        
        internal Form HostForm;

        /// <summary>
        /// Initializes a new instance of the <see cref="Controller" /> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Controller() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Controller" /> class.
        /// </summary>
        /// <param name="frm"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Controller(ref Form frm) {
            // frm is only read, so the caller's variable is never reassigned.
            this.HostForm = frm;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Controller" /> class.
        /// </summary>
        /// <param name="frm"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Controller(Form frm) {
            HostForm = frm;
        }


        /// <summary>
        /// Disposes current instance of <see cref="T:VisualJS.Kernel.Controller" />. THIS METHOD damages current session, so AVOID TO USE.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() {
            // Disposes the host form itself, not only this controller.
            HostForm.Dispose();
        }

        /// <summary>
        /// Loads chart please refresh your chart container after this call.
        /// </summary>
        /// <param name="target">Client identifier of chart.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChartLoad(string target) {
            object ret;
            GetControl(target, out ret);
            if (ret == null) { return; }

            try {
                Panel pnl = (Panel)ret;
                // Clearing drawn forces Draw to render again. A target that is not a Panel is
                // ignored silently.
                pnl.chart.drawn = false;
                pnl.chart.Draw();
            } catch {
            }
        }

        /// <summary>
        /// Opens a new <see cref="T:VisualJS.Web.Forms.Form" /> instance over current session. You must pass the fullname of class.
        /// </summary>
        /// <param name="fn">Fullname as string of the <see cref="T:VisualJS.Web.Forms.Form" /> derived class.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open(string fn) {
            // Set before the handler check so the frame id is in place on either branch.
            System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("VJS_FRAMEID"), this.HostForm.clientId);
            // With no handler registered, neither kind of name is opened.
            if (Page.FormOpenHandler == null) { return; }
            // Prefixed names carry an encrypted "typeName|argument" pair. Fewer than two parts or
            // any failure opens nothing. Unprefixed names go to FormOpenHandler instead.
            if (fn.StartsWith("::VisualJS$")) {
                try {
                    fn = fn.Replace("::VisualJS$", "");
                    string decrypted;
                    Encryption.StringCipher.Decrypt(ref fn, out decrypted, Encoding.UTF8);
                    string[] parts = decrypted.Split('|');
                    if (parts.Length < 2) { return; }
                    Type formType = Type.GetType(parts[0]);
                    if (formType != null) {
                        Form form = (Form)Activator.CreateInstance(formType);
                        form.Show(parts[1]);
                    }
                } catch {
                }
            } else {
                Page.FormOpenHandler(HostForm.GetConnectionDetails(), fn);
            }
        }

        /// <summary>
        /// Executes native mouse event on server side client object.
        /// </summary>
        /// <param name="mb">System.Windows.Forms.MouseButtons value as string.</param>
        /// <param name="x">Point X coordinate.</param>
        /// <param name="y">Point Y coordinate.</param>
        /// <param name="delta">Mouse wheel delta.</param>
        /// <param name="value">Extra data.</param>
        /// <param name="en">VisualJS.Kernel.EventType value as string.</param>
        /// <param name="target">Client identifier of object which will raise this event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MouseEvent(string mb, int x, int y, int delta, string value, string en, string target) {
            // An empty button name ignores the event. An unknown button or event name makes
            // Enum.Parse throw, and that exception is not caught.
            if (mb == "") { return; }
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            System.Windows.Forms.MouseButtons m = (System.Windows.Forms.MouseButtons)Enum.Parse(typeof(System.Windows.Forms.MouseButtons), mb);
            EventType e = (EventType)Enum.Parse(typeof(EventType), en);
            Type c = ret.GetType();
            PropertyInfo prop = c.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic);
            // The extra data is written to the control's non-public Value before the handler runs,
            // so the handler sees it.
            if (prop != null) { prop.SetValue(ret, value, null); }
            // The click count is always 1.
            System.Windows.Forms.MouseEventArgs a = new System.Windows.Forms.MouseEventArgs(m, 1, x, y, delta);
            MethodInfo mi = c.GetMethod("OnMouseEvents");
            try {
                mi.Invoke(ret, new object[] { ret, a, e });
            } catch (System.Exception ex) {
                CometWorker.AddLog(ex.Message);
            }
        }

        /// <summary>
        /// Sets an indexed boolean value of supported control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIndBoo(int index, string parameter, bool value, string target) {
            object ret;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            MethodInfo mi = c.GetMethod(parameter);
            PropertyInfo prop = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            // Requires a non-public CallingGarbage property, or this line throws. The finally
            // block resets it even when the invoked method throws.
            prop.SetValue(ret, true, null);
            try {
                mi.Invoke(ret, new object[] { index, value });
            } finally {
                prop.SetValue(ret, false, null);
            }
        }

        /// <summary>
        /// Calls a method of a control without arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallMT0(string target, string method) {
            // This name is not looked up by reflection. The target must resolve to a Form, whose
            // OnCallBack is run if set.
            if (method == "vjThreadMethod9") {
                object ret = null;
                GetControl(target, out ret);
                if (ret == null) { return; }
                if (((Form)ret).OnCallBack != null) {
                    ((Form)ret).OnCallBack();
                }
            } else {
                this.CallMT5(target, method, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Calls a method of a control with one argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallMT1(string target, string method, string p1) {
            this.CallMT5(target, method, p1, null, null, null, null);
        }

        /// <summary>
        /// Calls a method of a control with two arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallMT2(string target, string method, string p1, string p2) {
            this.CallMT5(target, method, p1, p2, null, null, null);
        }

        /// <summary>
        /// Calls a method of a control with three arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallMT3(string target, string method, string p1, string p2, string p3) {
            this.CallMT5(target, method, p1, p2, p3, null, null);
        }

        /// <summary>
        /// Calls a method of a control with four arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallMT4(string target, string method, string p1, string p2, string p3, string p4) {
            this.CallMT5(target, method, p1, p2, p3, p4, null);
        }

        /// <summary>
        /// Calls a method of a control with up to five arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallMT5(string target, string method, string p1, string p2, string p3, string p4, string p5) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            MethodInfo mi = null;
            // GetMethod throws on overloaded names, and that case is reported with the same
            // exception as an unknown name.
            try {
                mi = c.GetMethod(method);
            } catch {
                throw new Exception("Hackers not allowed - " + method);
            }
            // Only the control's public methods may be called, as only its public properties
            // may be set.
            if (mi == null) {
                throw new Exception("Hackers not allowed #2 - " + method);
            }
            ParameterInfo[] param = mi.GetParameters();
            PropertyInfo prop = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            // The flag is optional here, unlike the setters below, and is cleared in finally
            // whatever Invoke does.
            if (prop != null) { prop.SetValue(ret, true, null); }

            try {
                object[] args = new object[param.Length];
                int i = 0;
                // Null arguments are skipped without advancing i. For example, p1="5", p2=null,
                // p3="x" fills args[0] and args[1], and later slots stay null. More non-null
                // arguments than parameters throws.
                if (p1 != null) { Controller.ConvertAndStoreArg(ref args, ref i, ref p1, param[i].ParameterType); }
                if (p2 != null) { Controller.ConvertAndStoreArg(ref args, ref i, ref p2, param[i].ParameterType); }
                if (p3 != null) { Controller.ConvertAndStoreArg(ref args, ref i, ref p3, param[i].ParameterType); }
                if (p4 != null) { Controller.ConvertAndStoreArg(ref args, ref i, ref p4, param[i].ParameterType); }
                if (p5 != null) { Controller.ConvertAndStoreArg(ref args, ref i, ref p5, param[i].ParameterType); }
                mi.Invoke(ret, args);
            } finally {
                if (prop != null) { prop.SetValue(ret, false, null); }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConvertAndStoreArg(ref object[] args, ref int index, ref string value, Type type) {
            try {
                // A failed conversion stores null but still advances index, so later arguments
                // keep their slots.
                args[index] = Convert.ChangeType(value, type);
            } catch {
                args[index] = null;
            }
            index++;
        }

        /// <summary>
        /// Sets an indexed string value of supported control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIndStr(int index, string parameter, string value, string target) {
            object ret;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            MethodInfo mi = c.GetMethod(parameter);
            // Unlike the other setters, this invokes without raising CallingGarbage.
            mi.Invoke(ret, new object[] { index, value });
        }

        /// <summary>
        /// Executes event on a control (For internal use).
        /// </summary>
        /// <param name="en">VisualJS.Kernel.EventType value as string.</param>
        /// <param name="target">Client identifier of object which will raise this event.</param>
        /// <param name="extra">If event is CurrentChanged this value MUST be an integer value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Event(string en, string target, string extra) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            EventType e = (EventType)Enum.Parse(typeof(EventType), en);
            Type c = ret.GetType();
            MethodInfo mi = c.GetMethod("OnEvents");
            // extra is passed as a raw string. The handler does any conversion, such as to an
            // integer for CurrentChanged.
            mi.Invoke(ret, new object[] { ret, extra, e });
        }

        /// <summary>
        /// Sets a string value on a control property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SStr(string pv, string propertyName, string target) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            PropertyInfo prop = c.GetProperty(propertyName);
            PropertyInfo callingGarbage = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            // The flag is raised only around the property write. Controls without CallingGarbage,
            // or an unknown property name, make these setters throw.
            callingGarbage.SetValue(ret, true, null);
            prop.SetValue(ret, pv, null);
            callingGarbage.SetValue(ret, false, null);
        }

        /// <summary>
        /// Sets a datetime value on a control property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDateTime(string pv, string propertyName, string target) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            PropertyInfo prop = c.GetProperty(propertyName);
            PropertyInfo callingGarbage = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            callingGarbage.SetValue(ret, true, null);
            // Convert.ToDateTime uses the current culture's date format.
            prop.SetValue(ret, Convert.ToDateTime(pv), null);
            callingGarbage.SetValue(ret, false, null);
        }

        /// <summary>
        /// Sets a boolean value on a control property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBool(bool pv, string propertyName, string target) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            PropertyInfo prop = c.GetProperty(propertyName);
            PropertyInfo callingGarbage = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            callingGarbage.SetValue(ret, true, null);
            prop.SetValue(ret, pv, null);
            callingGarbage.SetValue(ret, false, null);
        }

        /// <summary>
        /// Sets a numeric value on a control property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SNum(double pv, string propertyName, string target) {
            try {
                object ret = null;
                GetControl(target, out ret);
                if (ret == null) { return; }
                Type c = ret.GetType();
                PropertyInfo prop = c.GetProperty(propertyName);
                Type mrt = prop.PropertyType;
                bool isint = (mrt == typeof(int));
                PropertyInfo callingGarbage = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
                callingGarbage.SetValue(ret, true, null);
                if (isint) {
                    // int properties get a plain cast, which truncates toward zero: 2.9 becomes 2.
                    // Other types, including nullable ones such as double?, are converted to their
                    // underlying type.
                    prop.SetValue(ret, (int)pv, null);
                } else {
                    prop.SetValue(ret, Convert.ChangeType(pv, Nullable.GetUnderlyingType(mrt) ?? mrt), null);
                }
                callingGarbage.SetValue(ret, false, null);
            } catch (Exception) {
                // Every failure here, including an unknown target property, is logged instead of
                // thrown.
                CometWorker.AddLog("Can not set " + propertyName + " of " + target + " to " + pv);
            }
        }

        /// <summary>
        /// Sets a size value on a control property. You can set Control.Size, Control.MinimumSize and Control.MaximumSize properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSize(int w, int h, string propertyName, string target) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            PropertyInfo prop = c.GetProperty(propertyName);
            PropertyInfo callingGarbage = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            callingGarbage.SetValue(ret, true, null);
            try {
                // Only the setter's own failure is logged. A missing property still throws before
                // and after this block.
                prop.SetValue(ret, new Size(w, h), null);
            } catch (Exception ex) {
                CometWorker.AddLog(ex.Message);
            }
            callingGarbage.SetValue(ret, false, null);
        }

        /// <summary>
        /// Sets a point value on a control property. You can set Control.Location property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPoint(int x, int y, string propertyName, string target) {
            object ret = null;
            GetControl(target, out ret);
            if (ret == null) { return; }
            Type c = ret.GetType();
            PropertyInfo prop = c.GetProperty(propertyName);
            PropertyInfo callingGarbage = c.GetProperty("CallingGarbage", BindingFlags.Instance | BindingFlags.NonPublic);
            callingGarbage.SetValue(ret, true, null);
            try {
                prop.SetValue(ret, new Point(x, y), null);
            } catch (Exception ex) {
                CometWorker.AddLog(ex.Message);
            }
            callingGarbage.SetValue(ret, false, null);
        }

        /// <summary>
        /// Triggers a delegate frame pending.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delegate(string target, string value) {
            System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("VJS_FRAMEID"), this.HostForm.clientId);
            // Target "0" carries a message box result. The callback is removed under the lock so
            // it runs at most once, and it is invoked outside the lock.
            if (target == "0") {
                MessageBoxCallback callback;
                lock (MessageBox.callbacksByHandler) {
                    MessageBox.callbacksByHandler.TryGetValue(this.HostForm.clientId, out callback);
                    MessageBox.callbacksByHandler.Remove(this.HostForm.clientId);
                }
                // value must parse as Int16 before being cast to MessageBoxResult.
                if (callback != null) { callback((MessageBoxResult)Convert.ToInt16(value)); }
            }
        }

        /// <summary>
        /// Performs click over a menu item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Menu(string target, string position, double x, double y) {
            // Drops the last three characters of the client id, so an id shorter than three
            // characters throws.
            target = target.Substring(0, target.Length - 3);
            object ret;
            GetControl(target, out ret);
            if (ret == null) { return; }
            System.Windows.Forms.Control c = (System.Windows.Forms.Control)ret;
            // Segment 0 of the position is ignored. Segment 1 indexes the context menu, and each
            // later segment descends one level. For example, "m-2-0" selects the first subitem of
            // the third item.
            string[] s = position.Split('-');
            System.Windows.Forms.MenuItem m = c.ContextMenu.MenuItems[Convert.ToInt32(s[1])];
            for (int i = 2; i < s.Length; i++) {
                m = m.MenuItems[Convert.ToInt32(s[i])];
            }
            m.PerformClick();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetControl(string target, out object control) {
            // Stores the host form's client id in the thread's named slot so code running on this
            // thread can tell which frame issued the call.
            System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("VJS_FRAMEID"), this.HostForm.clientId);
            if (string.IsNullOrEmpty(target)) {
                control = null;
            } else if (target == "frm" || target == this.HostForm.Name) {
                control = this.HostForm;
            } else {
                if (target.StartsWith(this.HostForm.Name + "$")) {
                    target = target.Replace(this.HostForm.Name + "$", string.Empty);
                }
                // 'é' separates a nested path. For example, "panel1égrid1" resolves to
                // Controls["panel1"].Controls["grid1"]. Empty segments are skipped, but a missing
                // intermediate control makes the next step throw.
                if (target.Contains("é")) {
                    string[] names = target.Split('é');
                    object ret = this.HostForm.Controls[names[0]];
                    for (int i = 1; i < names.Length; i++) {
                        if (names[i] != string.Empty)
                            ret = ((System.Windows.Forms.Control)ret).Controls[names[i]];
                    }
                    control = ret;
                } else {
                    control = this.HostForm.Controls[target];
                }
            }
        }
    }
}
