/*
 * Keeps a per-process registry of comet clients and the server-side forms each client owns, and
 * builds the shared script and CSS bundles sent to browsers. A client id is reduced to one of a
 * fixed set of buckets. Each bucket holds that bucket's connections and, per client, the client's
 * forms keyed by form id. A second index groups forms by form name and then by client, so a
 * message can reach every form of one name. RegisterConnection creates and indexes a client's
 * first form and returns its generated script. The disconnect handler wired in the static
 * constructor removes the client from both indexes and disposes its forms. Each method here holds
 * at most one of these locks at a time, releasing an outer dictionary's lock before taking a lock
 * on an inner collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Web;
using PokeIn.Comet;
using PokeIn.Internal;
using VisualJS.Kernel;
using VisualJS.Service;
using VisualJS.Web.Forms;

namespace Comet.Sessions
{
    internal static class FormRegistry
    {

        #region Global Fields
        /// <summary>
        /// Must be assigned before RegisterConnection is called, which throws while this is still
        /// null.
        /// </summary>
        internal static Type[] TrackedTypes = null;
        internal static Display.ScreenInfo[] TypeHandlers = null;
        internal static Dictionary<Type, bool> TypeSupportCache = new Dictionary<Type, bool>();
        internal static bool IsSetupDone = false;
        internal static bool IsStarted = false;
        /// <summary>
        /// An empty value means the script bundle has not been built yet. BuildResourceBundles
        /// checks it to do the folder registration and file merge only on its first run, then
        /// stores the finished script here.
        /// </summary>
        internal static string CachedScript = "";
        /// <summary>
        /// Number of buckets in both bucket dictionaries. GetBucketIndex reduces a client id modulo
        /// this value, so valid indexes run from 0 to 49.
        /// </summary>
        internal static readonly int BucketCount = 50;
        /// <summary>
        /// Shared counter behind NextRequestId, changed only through Interlocked calls.
        /// </summary>
        internal static long RequestCounter = 0;
        /// <summary>
        /// Per bucket: client id, then that client's connection details. RegisterConnection adds
        /// entries, GetConnection reads them, and RemoveClientForms deletes them.
        /// </summary>
        internal static Dictionary<int, Dictionary<string, ConnectionDetails>> ConnectionsByBucket;
        /// <summary>
        /// Per bucket: client id, then form id (form.formId), then form. This is the ownership index
        /// that RemoveClientForms walks to dispose a client's forms.
        /// </summary>
        internal static Dictionary<int, Dictionary<string, Dictionary<long, Form>>> FormsByBucket;
        /// <summary>
        /// Form name, then client id, then the set of that client's forms with that name. The
        /// broadcast methods walk this index. Entries are added by RegisterForm and dropped per
        /// client by RemoveClientForms.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, HashSet<Form>>> FormsByName = new Dictionary<string, Dictionary<string, HashSet<Form>>>();
        /// <summary>
        /// Counts ProcessControlUpdate calls so that control verification runs only on every
        /// hundredth call outside design mode.
        /// </summary>
        internal static long DesignCheckCounter = 0;
        /// <summary>
        /// When true, ProcessControlUpdate treats every control as being in design mode, whatever
        /// its Site reports.
        /// </summary>
        internal static bool ForceDesignMode = false;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long NextRequestId()
        {
            // Returns the incremented value, not the value after a reset. For example, the call
            // that reaches 10,000,001 returns 10,000,001 and sets the counter to 1, so the next
            // call returns 2.
            long increment = System.Threading.Interlocked.Increment(ref RequestCounter);
            if (increment > 10000000)
            {
                System.Threading.Interlocked.Exchange(ref RequestCounter, 1);
            }
            return increment;
        }

        #endregion

        #region Constructor
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static FormRegistry()
        {
            // Runs first, so the bootstrap is done before any event handler is attached or any
            // bucket is created.
            Startup.Bootstrap.Touch();

            CometWorker.OnClientConnected += VisualJS.Page.Internal.CometWorkers_VisualJS_OnClientConnected;
            // Ties client disconnects to this class, so a dropped client's connection and forms
            // are removed without any other caller.
            CometWorker.OnClientDisconnected += OnClientDisconnected;
            FormRegistry.FormsByBucket = new Dictionary<int, Dictionary<string, Dictionary<long, Form>>>();
            FormRegistry.ConnectionsByBucket = new Dictionary<int, Dictionary<string, ConnectionDetails>>();
            // Every bucket gets both dictionaries up front. As a result, indexing a valid bucket
            // never misses, and each bucket dictionary is a fixed object that can be used as a
            // lock for the life of the process.
            for (int i = 0; i < BucketCount; i++)
            {
                FormRegistry.FormsByBucket.Add(i, new Dictionary<string, Dictionary<long, Form>>());
                FormRegistry.ConnectionsByBucket.Add(i, new Dictionary<string, ConnectionDetails>());
            }
        }
        #endregion

        #region Comets Functions
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetBucketIndex(string sid)
        {
            // Returns -1 for ids shorter than 3 characters. Ids of length 3 or 4 also end up as
            // -1, because Substring(3, 2) throws and the catch below handles it.
            if (sid.Length < 3)
            {
                return -1;
            }
            int sidNo = 0;
            try
            {
                // Only characters 3 and 4 of the id choose the bucket. They must parse as a
                // decimal Int16. For example, "abc07xyz" gives "07", which is 7, and 99 gives 49.
                // A string that is not a number throws and yields -1.
                sidNo = System.Convert.ToInt16(sid.Substring(3, 2));
            }
            catch (Exception)
            {
                return -1;
            }
            return sidNo % FormRegistry.BucketCount;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BroadcastToGroup(string controlName, ref string eventName, ref object eventArgs)
        {
            // The outer lock is held only for the lookup. The per-name dictionary is then locked
            // on its own, so delivery to the forms never blocks registration of other names.
            Dictionary<string, HashSet<Form>> formsOfName;
            lock (FormRegistry.FormsByName)
            {
                if (!FormRegistry.FormsByName.TryGetValue(controlName, out formsOfName))
                {
                    return;
                }
            }

            lock (formsOfName)
            {
                // Every client's forms registered under this name receive the event, not only one
                // client's forms.
                foreach (HashSet<Form> forms in formsOfName.Values)
                {
                    foreach (Form form in forms)
                    {
                        if (form.messageHandlers != null)
                        {
                            // Sends a null sender and invokes the handler asynchronously, so this
                            // loop does not wait for any handler while it holds the per-name lock.
                            form.messageHandlers.BeginInvoke(null, eventName, eventArgs, null, null);
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BroadcastFromForm(Form sender, ref string eventName, ref object eventArgs)
        {
            Dictionary<string, HashSet<Form>> formsOfName;
            lock (FormRegistry.FormsByName)
            {
                // The sender's own name picks the group. The sender itself is in that group and
                // also receives the event.
                if (!FormRegistry.FormsByName.TryGetValue(sender.Name, out formsOfName))
                {
                    return;
                }
            }
            lock (formsOfName)
            {
                foreach (HashSet<Form> forms in formsOfName.Values)
                {
                    foreach (Form form in forms)
                    {
                        if (form.messageHandlers != null)
                        {
                            // Same delivery as BroadcastToGroup, except that the originating form
                            // is passed as the sender.
                            form.messageHandlers.BeginInvoke(sender, eventName, eventArgs, null, null);
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RegisterForm(string sid, ref Form form)
        {
            // An id that cannot be mapped to a bucket is dropped silently. In that case the form
            // is added to neither index.
            int sidNumber = FormRegistry.GetBucketIndex(sid);
            if (sidNumber == -1)
            {
                return;
            }

            Dictionary<long, Form> clientForms = null;
            lock (FormRegistry.FormsByBucket[sidNumber])
            {
                // The client's form dictionary is created on first use under the bucket lock, so
                // two threads registering forms for one new client share the same dictionary.
                if (!FormRegistry.FormsByBucket[sidNumber].ContainsKey(sid))
                {
                    FormRegistry.FormsByBucket[sidNumber].Add(sid, new Dictionary<long, Form>());
                }
                FormRegistry.FormsByBucket[sidNumber].TryGetValue(sid, out clientForms);
            }

            if (clientForms != null)
            {
                lock (clientForms)
                {
                    // Indexed by formId with the indexer, so registering a second form with the
                    // same id replaces the first in this index. The name index below keeps both,
                    // because it is a set of form instances.
                    clientForms[form.formId] = form;
                }
            }

            Dictionary<string, HashSet<Form>> formsOfName;
            lock (FormRegistry.FormsByName)
            {
                if (!FormRegistry.FormsByName.TryGetValue(form.Name, out formsOfName))
                {
                    formsOfName = new Dictionary<string, HashSet<Form>>();
                    FormRegistry.FormsByName.Add(form.Name, formsOfName);
                }
            }

            // The per-name dictionary is taken under the outer lock above, so no other thread's
            // change of the outer dictionary is read here.
            lock (formsOfName)
            {
                if (!formsOfName.ContainsKey(sid))
                {
                    // Each client gets its own set per form name, so RemoveClientForms can clear
                    // one client's forms without walking the forms themselves.
                    formsOfName.Add(sid, new HashSet<Form>());
                }
                formsOfName[sid].Add(form);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void UnregisterForm(string sid, ref Form form)
        {
            int sidNumber = FormRegistry.GetBucketIndex(sid);
            if (sidNumber == -1)
            {
                return;
            }
            Dictionary<long, Form> clientForms = null;
            lock (FormRegistry.FormsByBucket[sidNumber])
            {
                FormRegistry.FormsByBucket[sidNumber].TryGetValue(sid, out clientForms);
            }
            Dictionary<string, HashSet<Form>> formsOfName;
            lock (FormRegistry.FormsByName)
            {
                // The form's current Name is used for the lookup. A form renamed after
                // registration is looked up under its new name and is not removed from its old
                // group.
                FormRegistry.FormsByName.TryGetValue(form.Name, out formsOfName);
            }
            if (formsOfName != null)
            {
                lock (formsOfName)
                {
                    if (formsOfName.ContainsKey(sid))
                    {
                        // Leaves the client's set in place even when it becomes empty. Empty sets
                        // are dropped only by RemoveClientForms.
                        formsOfName[sid].Remove(form);
                    }
                }
            }

            if (clientForms != null)
            {
                lock (clientForms)
                {
                    // The form is removed from both indexes, but this method does not dispose it.
                    clientForms.Remove(form.formId);
                    try
                    {
                        // Asks the runtime to run the form's finalizer again when it is collected.
                        // Any exception from the call is ignored.
                        System.GC.ReRegisterForFinalize(form);
                    }
                    catch
                    {
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RemoveClientForms(string sid)
        {
            int sidNumber = FormRegistry.GetBucketIndex(sid);
            if (sidNumber == -1)
            {
                return;
            }
            // The connection entry is deleted before the forms are touched, so GetConnection
            // returns null for this client from here on.
            lock (FormRegistry.ConnectionsByBucket[sidNumber])
            {
                FormRegistry.ConnectionsByBucket[sidNumber].Remove(sid);
            }

            Dictionary<long, Form> clientForms = null;
            lock (FormRegistry.FormsByBucket[sidNumber])
            {
                FormRegistry.FormsByBucket[sidNumber].TryGetValue(sid, out clientForms);
                if (clientForms != null)
                {
                    // Detaching the client's dictionary from the bucket under the bucket lock
                    // means no other method can find these forms after this point. The disposal
                    // below then works on a dictionary only this call can still reach through the
                    // bucket.
                    FormRegistry.FormsByBucket[sidNumber].Remove(sid);
                }
            }

            if (clientForms != null)
            {
                Dictionary<string, HashSet<Form>>[] formsOfNames;
                lock (FormRegistry.FormsByName)
                {
                    // The per-name dictionaries are copied under the outer lock so the loop below
                    // can take each per-name lock without holding the outer one or reading a
                    // collection that other threads may change.
                    formsOfNames = new Dictionary<string, HashSet<Form>>[FormRegistry.FormsByName.Values.Count];
                    FormRegistry.FormsByName.Values.CopyTo(formsOfNames, 0);
                }
                // Every name group is visited, because this method does not know which names the
                // client used. Removing the client's key costs little in groups where it is
                // absent.
                foreach (var formsOfName in formsOfNames)
                {
                    lock (formsOfName)
                    {
                        if (formsOfName.ContainsKey(sid))
                        {
                            formsOfName[sid].Clear();
                        }
                        formsOfName.Remove(sid);
                    }
                }
                lock (clientForms)
                {
                    foreach (Form f in clientForms.Values)
                    {
                        try
                        {
                            // Each form is disposed even if an earlier one threw, because every
                            // exception is swallowed per form.
                            f.Dispose();
                        }
                        catch
                        {
                        }
                        try
                        {
                            System.GC.ReRegisterForFinalize(f);
                        }
                        catch
                        {
                        }
                    }
                }
                // Emptied only after every form has been disposed, so the dictionary no longer
                // holds references to the disposed forms.
                clientForms.Clear();
            }

            // A full collection runs whenever the id maps to a bucket, even if the client had no
            // forms. The wait is capped at 500 milliseconds, and any exception from either call is
            // ignored.
            try
            {
                GC.Collect();
                GC.WaitForFullGCComplete(500);
            }

            catch (Exception)
            {
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void MarkActiveForm(string sid, long formId)
        {
            // Invalid ids change nothing.
            int sidNumber = FormRegistry.GetBucketIndex(sid);
            if (sidNumber == -1)
            {
                return;
            }
            Dictionary<long, Form> clientForms = null;
            lock (FormRegistry.FormsByBucket[sidNumber])
            {
                FormRegistry.FormsByBucket[sidNumber].TryGetValue(sid, out clientForms);
            }

            if (clientForms != null)
            {
                lock (clientForms)
                {
                    // Every form of the client is visited, so afterwards at most one form is
                    // active. If no form has the given id, all of the client's forms end up
                    // inactive.
                    foreach (Form form in clientForms.Values)
                    {
                        if (form.formId == formId)
                        {
                            form.isActive = true;
                        }
                        else
                        {
                            form.isActive = false;
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void FindMarkedForm(string sid, out Form activeForm)
        {
            // The out value is set to null before the id check, so callers get null for invalid
            // ids, unknown clients, and clients with no active form.
            int sidNumber = FormRegistry.GetBucketIndex(sid);
            activeForm = null;
            if (sidNumber == -1)
            {
                return;
            }
            Dictionary<long, Form> clientForms = null;
            lock (FormRegistry.FormsByBucket[sidNumber])
            {
                FormRegistry.FormsByBucket[sidNumber].TryGetValue(sid, out clientForms);
            }

            if (clientForms != null)
            {
                lock (clientForms)
                {
                    // Returns the form whose isActive flag is set; MarkActiveForm sets it on one form and
                    // clears it on the client's others.
                    foreach (Form form in clientForms.Values)
                    {
                        if (form.isActive)
                        {
                            activeForm = form;
                            break;
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void GetConnection(string sid, out ConnectionDetails connection)
        {
            int sidNumber = FormRegistry.GetBucketIndex(sid);
            // Null for an invalid id or for a client with no stored connection.
            connection = null;
            if (sidNumber == -1)
            {
                return;
            }

            lock (FormRegistry.ConnectionsByBucket[sidNumber])
            {
                FormRegistry.ConnectionsByBucket[sidNumber].TryGetValue(sid, out connection);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RegisterConnection(ConnectionDetails connection, ref Dictionary<string, object> output)
        {
            Dictionary<string, object> pageParameters = new Dictionary<string, object>();
            if (FormRegistry.TrackedTypes == null)
            {
                // Registration refuses to start before TrackedTypes has been set. The message text
                // comes from the resource table.
                throw new Exception(z.ResourceStrings.awr(46618));
            }
            int sidNumber = FormRegistry.GetBucketIndex(connection.ClientId);
            lock (FormRegistry.ConnectionsByBucket[sidNumber])
            {
                // Dictionary.Add throws if the same client id is registered twice in a bucket, so
                // a client id can be connected only once until RemoveClientForms deletes it.
                FormRegistry.ConnectionsByBucket[sidNumber].Add(connection.ClientId, connection);
            }
            Form form = Sentinel.ControlGuard.CreateForm(ref connection);
            if (form == null)
            {
                // When no form is created, the method returns with the connection still registered
                // and nothing added to output.
                return;
            }

            form.isConnectForm = true;
            // The page-level connect handler can add values to pageParameters. These values are
            // copied into output at the end, after the controller and module entries.
            if (VisualJS.Page.ClientConnectedHandler != null)
            {
                VisualJS.Page.ClientConnectedHandler.Invoke(connection, ref pageParameters);
            }

            // The form is indexed before its script is built, so it can already be found by id and
            // by name while its module is being generated.
            FormRegistry.RegisterForm(connection.ClientId, ref form);
            ModuleDefiner module;
            // Must run after RegisterForm, because the script is built from the form's current
            // state. BuildModuleScript also empties form.moduleQueue.modules.
            FormRegistry.BuildModuleScript(ref form, out module);
            object controller = new VisualJS.Kernel.Controller(ref form);
            // The message box handler script for this form goes at the end of the module code,
            // after the registration trailer added by BuildModuleScript.
            module.Code.Append(VisualJS.Web.Forms.MessageBox.BuildHandlerScript(form, form.Name));
            // Adding to output with Add means each key may appear only once. A page parameter that
            // uses the same key as the controller or module entry makes the later Add throw.
            output.Add(z.ResourceStrings.awr(46848), controller);
            output.Add(z.ResourceStrings.awr(46900), module);
            if (pageParameters.Count > 0)
            {
                foreach (var parameter in pageParameters)
                {
                    output.Add(parameter.Key, parameter.Value);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void OnClientDisconnected(string sid)
        {
            // The client's message box callbacks are removed before its forms are disposed.
            lock (VisualJS.Web.Forms.MessageBox.callbacksByHandler)
            {
                VisualJS.Web.Forms.MessageBox.callbacksByHandler.Remove(sid);
            }
            RemoveClientForms(sid);
            if (VisualJS.Page.ClientDisconnectedHandler != null)
            {
                // Called asynchronously after cleanup, so the page-level handler runs when the
                // client's forms and connection are already gone, and disconnect handling does not
                // wait for it.
                VisualJS.Page.ClientDisconnectedHandler.BeginInvoke(sid, null, null);
            }
        }
        #endregion

        #region Visual JS Functions
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ProcessControlUpdate(System.Windows.Forms.Control control)
        {
            bool isDesignMode = FormRegistry.ForceDesignMode;
            // A control's own design-mode flag is read only when ForceDesignMode is off and the
            // control has a Site.
            if (!isDesignMode && control.Site != null)
            {
                isDesignMode = control.Site.DesignMode;
            }
            long increment = System.Threading.Interlocked.Increment(ref FormRegistry.DesignCheckCounter);
            // In design mode the check runs on every call. At run time it runs on every hundredth
            // call overall, for example calls 100, 200 and 300, counting calls for all controls
            // together.
            if (increment % 100 == 0 || isDesignMode)
            {
                try
                {
                    Sentinel.ControlGuard.VerifyIfNeeded(ref control, isDesignMode);
                }
                catch (Exception ex)
                {
                    // A failed check resets the counter and shows the exception message as the
                    // control's text. The next scheduled run-time check then falls 100 calls
                    // later.
                    System.Threading.Interlocked.Exchange(ref FormRegistry.DesignCheckCounter, 0);
                    control.Text = ex.Message;
                }
                // The counter is reset only on calls that ran the check. Above one million it
                // restarts at 1, which keeps the multiple-of-100 pattern.
                if (increment > 1000000)
                {
                    System.Threading.Interlocked.Exchange(ref FormRegistry.DesignCheckCounter, 1);
                }
            }
            return isDesignMode;
        }
        #endregion

        #region Components and Controls Interpretation
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BuildResourceBundles()
        {
            Encoding encoding = Encoding.UTF8;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            string themeCss = "";
            byte[] data;
            // Reads the base CSS for the active theme. The resource name is built from two fixed
            // pieces around the theme name. If the resource is missing, the CSS starts empty.
            ComponentRegister.ReadEmbeddedResource(assembly, out data, z.ResourceStrings.awr(46948) + Settings.ActiveTheme.ToString() + z.ResourceStrings.awr(46988));
            if (data != null)
            {
                themeCss += encoding.GetString(data, 0, data.Length);
            }

            foreach (string resourceName in resourceNames)
            {
                // First pass: embedded images belonging to the active theme. Each image is
                // registered as a client-side image under its file name and extension.
                if (resourceName.StartsWith(z.ResourceStrings.awr(47012) + Settings.ActiveTheme.ToString() + z.ResourceStrings.awr(47052)))
                {
                    if (resourceName.EndsWith(z.ResourceStrings.awr(47058)) || resourceName.EndsWith(z.ResourceStrings.awr(47070)) || resourceName.EndsWith(z.ResourceStrings.awr(47082)))
                    {
                        string[] parts = resourceName.Split('.');
                        // The file name is the second-to-last dot-separated part of the resource
                        // name, and the extension is the last part. For example,
                        // "A.B.C.D.icon.png" gives "icon" and "png".
                        string fileName = parts[parts.Length - 2];
                        string extension = parts[parts.Length - 1];
                        byte[] image;
                        ComponentRegister.ReadEmbeddedResource(assembly, out image, resourceName);
                        ComponentRegister.RegisterResource(fileName, extension, ClientSideDocuments.Image, ref image, null);
                        // Only images whose fourth name segment matches the fixed value have their
                        // CSS references rewritten. Other images are registered but do not change
                        // the CSS text.
                        if (parts[3] == z.ResourceStrings.awr(47094))
                        {
                            themeCss = themeCss.Replace(z.ResourceStrings.awr(47110) + fileName + z.ResourceStrings.awr(47128) + extension, z.ResourceStrings.awr(47134) + fileName + z.ResourceStrings.awr(47206));
                        }
                    }
                }
            }

            // Second pass: images under a second prefix that does not depend on the theme. Here
            // the third name segment decides whether the CSS is rewritten.
            foreach (string resourceName in resourceNames)
            {
                if (resourceName.StartsWith(z.ResourceStrings.awr(47232)))
                {
                    if (resourceName.EndsWith(z.ResourceStrings.awr(47284)) || resourceName.EndsWith(z.ResourceStrings.awr(47296)) || resourceName.EndsWith(z.ResourceStrings.awr(47308)))
                    {
                        string[] parts = resourceName.Split('.');
                        string fileName = parts[parts.Length - 2];
                        string extension = parts[parts.Length - 1];
                        byte[] image;
                        ComponentRegister.ReadEmbeddedResource(assembly, out image, resourceName);
                        ComponentRegister.RegisterResource(fileName, extension, ClientSideDocuments.Image, ref image, null);
                        if (parts[2] == z.ResourceStrings.awr(47320))
                        {
                            themeCss = themeCss.Replace(z.ResourceStrings.awr(47334) + fileName + z.ResourceStrings.awr(47350) + extension, z.ResourceStrings.awr(47356) + fileName + z.ResourceStrings.awr(47428));
                        }
                    }
                }
            }

            data = encoding.GetBytes(themeCss);
            // The CSS is registered only after both image passes, so it carries every reference
            // rewrite made above.
            ComponentRegister.RegisterResource(z.ResourceStrings.awr(47454), z.ResourceStrings.awr(47474), ClientSideDocuments.CSS, ref data, encoding);

            // Folder registration and the merge of the listed files into one resource happen only
            // on the first call, when no script has been cached yet.
            if (FormRegistry.CachedScript == "")
            {
                ComponentRegister.RegisterFolder(assembly, z.ResourceStrings.awr(47484));
                ComponentRegister.RegisterFolder(assembly, z.ResourceStrings.awr(47530));
                string[] mergedFiles = new string[]
                {
                    z.ResourceStrings.awr(47574),
                    z.ResourceStrings.awr(47650),
                    z.ResourceStrings.awr(47732),
                    z.ResourceStrings.awr(47830),
                    z.ResourceStrings.awr(47932),
                    z.ResourceStrings.awr(48038),
                    z.ResourceStrings.awr(48132),
                    z.ResourceStrings.awr(48232),
                    z.ResourceStrings.awr(48328),
                    z.ResourceStrings.awr(48430),
                    z.ResourceStrings.awr(48524),
                    z.ResourceStrings.awr(48620),
                    z.ResourceStrings.awr(48722),
                    z.ResourceStrings.awr(48812)
                };
                ComponentRegister.Merge(mergedFiles, z.ResourceStrings.awr(48878), z.ResourceStrings.awr(48918), encoding);
            }

            StringBuilder script = new StringBuilder();
            StringBuilder modules = new StringBuilder();
            string[] moduleNames = new string[]
            {
                z.ResourceStrings.awr(48926),
                z.ResourceStrings.awr(48940),
                z.ResourceStrings.awr(48956),
                z.ResourceStrings.awr(48978),
                z.ResourceStrings.awr(48994),
                z.ResourceStrings.awr(49020),
                z.ResourceStrings.awr(49032),
                z.ResourceStrings.awr(49044),
                z.ResourceStrings.awr(49068),
                z.ResourceStrings.awr(49086),
                z.ResourceStrings.awr(49116),
                z.ResourceStrings.awr(49132),
                z.ResourceStrings.awr(49150),
                z.ResourceStrings.awr(49164),
                z.ResourceStrings.awr(49182),
                z.ResourceStrings.awr(49202),
                z.ResourceStrings.awr(49222),
                z.ResourceStrings.awr(49242),
                z.ResourceStrings.awr(49268),
                z.ResourceStrings.awr(49292),
                z.ResourceStrings.awr(49316),
                z.ResourceStrings.awr(49328),
                z.ResourceStrings.awr(49338),
                z.ResourceStrings.awr(49356),
                z.ResourceStrings.awr(49370),
                z.ResourceStrings.awr(49396),
                z.ResourceStrings.awr(49420),
                z.ResourceStrings.awr(49444),
                z.ResourceStrings.awr(49470),
                z.ResourceStrings.awr(49484),
                z.ResourceStrings.awr(49512),
                z.ResourceStrings.awr(49530),
                z.ResourceStrings.awr(49552),
                z.ResourceStrings.awr(49576),
                z.ResourceStrings.awr(49600)
            };
            // Each module is read from an embedded resource whose path wraps the module name with
            // fixed text. Modules with no matching resource are skipped. A fixed separator follows
            // each module that is found.
            for (int i = 0; i < moduleNames.Length; i++)
            {
                string moduleFile = z.ResourceStrings.awr(49616) + moduleNames[i] + z.ResourceStrings.awr(49634);
                ComponentRegister.ReadEmbeddedResource(assembly, out data, z.ResourceStrings.awr(49644) + moduleFile);
                if (data != null)
                {
                    modules.Append(encoding.GetString(data, 0, data.Length) + z.ResourceStrings.awr(49666));
                }
            }
            modules.Append(z.ResourceStrings.awr(49672));
            script.Append(modules);

            string chartScript = "";
            // Chart script text is loaded only when chart support is enabled. Otherwise it stays
            // empty.
            if (Settings.ChartSupportValue)
            {
                chartScript += ComponentRegister.GetText(z.ResourceStrings.awr(50818));
            }

            // StringBuilder.Replace edits the builder in place and returns it, so this chain
            // rewrites the module text in order. Each replacement sees the output of the ones
            // before it.
            script = script
                .Replace(z.ResourceStrings.awr(50858), z.ResourceStrings.awr(50872))
                .Replace(z.ResourceStrings.awr(50878), z.ResourceStrings.awr(50892))
                .Replace(z.ResourceStrings.awr(50898), z.ResourceStrings.awr(50914))
                .Replace(z.ResourceStrings.awr(50922), z.ResourceStrings.awr(50938))
                .Replace(z.ResourceStrings.awr(50946), z.ResourceStrings.awr(50956))
                .Replace(z.ResourceStrings.awr(50962), "")
                .Replace(z.ResourceStrings.awr(50970), "")
                .Replace(z.ResourceStrings.awr(50980), z.ResourceStrings.awr(50988))
                .Replace(z.ResourceStrings.awr(50994), z.ResourceStrings.awr(51004))
                .Replace(z.ResourceStrings.awr(51010), z.ResourceStrings.awr(51020))
                .Replace(z.ResourceStrings.awr(51028), z.ResourceStrings.awr(51040))
                .Replace(z.ResourceStrings.awr(51048), z.ResourceStrings.awr(51060))
                .Replace(z.ResourceStrings.awr(51068), z.ResourceStrings.awr(51080))
                .Replace(z.ResourceStrings.awr(51088), "")
                .Replace(z.ResourceStrings.awr(51094), "")
                .Replace(z.ResourceStrings.awr(51100), z.ResourceStrings.awr(51110))
                .Replace(z.ResourceStrings.awr(51118), z.ResourceStrings.awr(51126))
                .Replace(z.ResourceStrings.awr(51132), z.ResourceStrings.awr(51142))
                .Replace(z.ResourceStrings.awr(51150), "")
                .Replace(z.ResourceStrings.awr(51156), z.ResourceStrings.awr(51166))
                .Replace(z.ResourceStrings.awr(51172), z.ResourceStrings.awr(51182))
                .Replace(z.ResourceStrings.awr(51188), z.ResourceStrings.awr(51198))
                .Replace(z.ResourceStrings.awr(51204), z.ResourceStrings.awr(51214))
                .Replace(z.ResourceStrings.awr(51220), z.ResourceStrings.awr(51232))
                .Replace(z.ResourceStrings.awr(51240), z.ResourceStrings.awr(51250))
                .Replace(z.ResourceStrings.awr(51256), z.ResourceStrings.awr(51276))
                .Replace(z.ResourceStrings.awr(51292), z.ResourceStrings.awr(51302))
                .Replace(z.ResourceStrings.awr(51310), z.ResourceStrings.awr(51320))
                .Replace(z.ResourceStrings.awr(51326), z.ResourceStrings.awr(51336))
                .Replace(z.ResourceStrings.awr(51342), z.ResourceStrings.awr(51354))
                .Replace(z.ResourceStrings.awr(51364), z.ResourceStrings.awr(51372))
                .Replace(z.ResourceStrings.awr(51378), z.ResourceStrings.awr(51388))
                .Replace(z.ResourceStrings.awr(51396), z.ResourceStrings.awr(51408));

            chartScript = chartScript
                .Replace(z.ResourceStrings.awr(51416), z.ResourceStrings.awr(51430))
                .Replace(z.ResourceStrings.awr(51436), z.ResourceStrings.awr(51450))
                .Replace(z.ResourceStrings.awr(51456), z.ResourceStrings.awr(51472))
                .Replace(z.ResourceStrings.awr(51480), z.ResourceStrings.awr(51496))
                .Replace(z.ResourceStrings.awr(51504), z.ResourceStrings.awr(51514))
                .Replace(z.ResourceStrings.awr(51520), "")
                .Replace(z.ResourceStrings.awr(51528), "")
                .Replace(z.ResourceStrings.awr(51534), "")
                .Replace(z.ResourceStrings.awr(51540), "")
                .Replace(z.ResourceStrings.awr(51550), z.ResourceStrings.awr(51558))
                .Replace(z.ResourceStrings.awr(51564), z.ResourceStrings.awr(51574))
                .Replace(z.ResourceStrings.awr(51580), z.ResourceStrings.awr(51590))
                .Replace(z.ResourceStrings.awr(51598), z.ResourceStrings.awr(51608))
                .Replace(z.ResourceStrings.awr(51614), z.ResourceStrings.awr(51624))
                .Replace(z.ResourceStrings.awr(51630), z.ResourceStrings.awr(51640))
                .Replace(z.ResourceStrings.awr(51648), z.ResourceStrings.awr(51656))
                .Replace(z.ResourceStrings.awr(51662), z.ResourceStrings.awr(51672))
                .Replace(z.ResourceStrings.awr(51680), "")
                .Replace(z.ResourceStrings.awr(51686), z.ResourceStrings.awr(51698))
                .Replace(z.ResourceStrings.awr(51708), z.ResourceStrings.awr(51718))
                .Replace(z.ResourceStrings.awr(51724), z.ResourceStrings.awr(51734))
                .Replace(z.ResourceStrings.awr(51740), z.ResourceStrings.awr(51752))
                .Replace(z.ResourceStrings.awr(51760), z.ResourceStrings.awr(51770))
                .Replace(z.ResourceStrings.awr(51776), z.ResourceStrings.awr(51796))
                .Replace(z.ResourceStrings.awr(51812), z.ResourceStrings.awr(51822))
                .Replace(z.ResourceStrings.awr(51830), z.ResourceStrings.awr(51840))
                .Replace(z.ResourceStrings.awr(51846), z.ResourceStrings.awr(51856))
                .Replace(z.ResourceStrings.awr(51862), z.ResourceStrings.awr(51870))
                .Replace(z.ResourceStrings.awr(51876), z.ResourceStrings.awr(51886));

            // The cached script holds only the rewritten module text. It does not include the
            // embedded script text or the chart script.
            FormRegistry.CachedScript = script.ToString();
            // With jQuery support off, the registered script is the module text alone, and the
            // chart script is left out. With it on, the embedded script text and the chart script
            // are appended after fixed separators.
            if (!Settings.JQuerySupportValue)
            {
                data = encoding.GetBytes(script.ToString());
            }
            else
            {
                data = encoding.GetBytes(FormRegistry.CachedScript + z.ResourceStrings.awr(51894) + Settings.EmbeddedScriptText + z.ResourceStrings.awr(51900) + chartScript);
            }
            ComponentRegister.RegisterResource(z.ResourceStrings.awr(51906), z.ResourceStrings.awr(51926), ClientSideDocuments.Script, ref data, encoding);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BuildModuleScript(ref Form form, out ModuleDefiner module)
        {
            // The module is defined for the Form type. Its code is replaced in full further down.
            module = new ModuleDefiner(typeof(Form));

            VisualJS.Kernel.Handler formOutput;
            // The form produces its handler output first. WriteModule then turns that output into
            // the module's code and name.
            form.Handle(out formOutput);
            VisualJS.Kernel.Handler.WriteModule(form, ref formOutput, ref module, true);
            string projectKey = ProjectIdentity.ProjectContext.GetProjectKey();
            StringBuilder additionalScript = new StringBuilder();

            // The project key comes first in the final code, ahead of the form's own module code.
            additionalScript.Append(projectKey);

            additionalScript.Append(module.Code);
            // Modules queued on the form are appended after the form's module, in queue order.
            foreach (ModuleDefiner script in form.moduleQueue.modules)
            {
                additionalScript.Append(script.Code);
            }

            // The trailer uses the module's name twice, so it must come after WriteModule has set
            // that name.
            additionalScript.Append(z.ResourceStrings.awr(51934) + module.ModuleName + z.ResourceStrings.awr(51950) + module.ModuleName + z.ResourceStrings.awr(52034));
            module.Code = additionalScript;
            // The queue is emptied after its code has been copied. As a result, a later call for
            // the same form does not emit these modules again.
            form.moduleQueue.modules.Clear();
        }
        #endregion
    }
}
