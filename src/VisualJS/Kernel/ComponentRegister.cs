/*
 * Registers client-side resources with the resource store and reads them back, and records control
 * types in a shared type cache. RegisterFolder scans an assembly's manifest resources under a name
 * prefix, picks a document type from each name's extension and sends each match through
 * RegisterResource. RegisterResource is the single place where content is prepared before storage:
 * text is decoded, "~/" is replaced by CometSettings.ResourceTarget, scripts get a trailing
 * semicolon, and the content is then added or updated. GetText, SetText and Merge work on stored
 * TEXT resources by name. Folder registration is tracked in a static dictionary under a lock, so
 * each folder name is processed once per process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using PokeIn.Comet;
using System.ComponentModel;
using System.Security;
using Comet.Sessions;
using VisualJS.Service;

namespace VisualJS.Kernel
{
    /// <summary>
    /// VisualJS Components Register
    /// </summary>
    public static class ComponentRegister
    {
        /// <summary>
        /// Register VisualJS Component
        /// </summary>
        /// <param name="controlType">Control Type</param>
        /// <returns>True when newly registered</returns>
        public static bool Register (Type controlType)
        {   lock (FormRegistry.TypeSupportCache)
                if (!FormRegistry.TypeSupportCache.ContainsKey(controlType))
                {
                    // The lock makes the check and the add one step, so when two threads register
                    // the same type only one of them gets true.
                    FormRegistry.TypeSupportCache.Add(controlType, true);
                    return true;
                }
            // Also reached when the type is already cached, so false means "already known", not
            // failure.
            return false;
        }

        /// <summary>
        /// Keyed only by the folder prefix, not by assembly: once a prefix is recorded, a later
        /// call with the same prefix from any assembly returns at once.
        /// </summary>
        internal static Dictionary<string, bool> RegisteredFolders = new Dictionary<string, bool>();
        /// <summary>
        /// Register a Require Folder
        /// </summary>
        /// <param name="assemblyInfo">Assembly</param>
        /// <param name="folder">Folder Name</param>
        public static void RegisterFolder(Assembly assemblyInfo, string folder)
        {
            // Text resources in the folder are decoded and re-encoded with
            // CometSettings.SerializationEncoding.
            RegisterFolder(assemblyInfo,folder,CometSettings.SerializationEncoding);
        }

        /// <summary>
        /// Register a Require Folder
        /// </summary>
        /// <param name="assemblyInfo">Assembly</param>
        /// <param name="folder">Folder Name</param>
        /// <param name="encoding">File Encoding</param>
        public static void RegisterFolder(Assembly assemblyInfo, string folder, Encoding encoding)
        {
            // The folder is recorded before its resources are read, so a concurrent or later call
            // with the same name skips the whole scan rather than registering twice.
            lock (RegisteredFolders)
            {
                if (RegisteredFolders.ContainsKey(folder)) //Set Once Only
                    return;
                else
                    RegisteredFolders.Add(folder, true);
            }

            string[] names = assemblyInfo.GetManifestResourceNames();
            foreach (string resourceName in names)
            {
                // The prefix test uses the original case of the resource name; only the extension
                // checks below work on the lowercased copy.
                if (resourceName.StartsWith(folder))
                {
                    // Example: "Lib.Scripts.App.JS" becomes "lib.scripts.app.js", the split gives
                    // extension "js", and the resource is stored under the original mixed-case
                    // name.
                    string name = resourceName.ToLower();
                    string[] split = name.Split('.');
                    string extension = split[split.Length - 1];
                    ReadEmbeddedResource(assemblyInfo, out byte[] file, resourceName);

                    // Images pass a null encoding because RegisterResource never decodes image
                    // bytes; resources with any extension not listed here are read but not
                    // registered.
                    if (name.EndsWith(".jpg") || name.EndsWith(".png") || name.EndsWith(".gif"))
                        RegisterResource(resourceName, extension, ClientSideDocuments.Image, ref file, null);

                    else if (name.EndsWith(".css"))
                        RegisterResource(resourceName, extension, ClientSideDocuments.CSS, ref file, encoding);

                    else if (name.EndsWith(".js"))
                        RegisterResource(resourceName, extension, ClientSideDocuments.Script, ref file, encoding);

                    else if (name.EndsWith(".html") || name.EndsWith(".htm"))
                        RegisterResource(resourceName, extension, ClientSideDocuments.HTML, ref file, encoding);
                }
            }
        }

        /// <summary>
        /// Get Register Component Content
        /// </summary>
        /// <param name="name">Resource Name</param>
        /// <returns>Resource Content</returns>
        public static string GetText(string name)
        {
            // Fails with "Content Not Found!" when no TEXT resource has this name.
            return GetText(name, CometSettings.SerializationEncoding);
        }

        /// <summary>
        /// Get Register Component Content
        /// </summary>
        /// <param name="name">Resource Name</param>
        /// <param name="encoding">File Encoding</param>
        /// <returns>Resource Content</returns>
        public static string GetText(string name, Encoding encoding)
        {
            // A null result from the store means the name is unknown; the bytes are decoded with
            // the caller's encoding, which must match the one used when storing.
            ResourceManager.GetBytes(name, ResourceType.TEXT, out byte[] data);
            if (data == null)
                throw new Exception("Content Not Found!");
            return encoding.GetString(data);
        }

        /// <summary>
        /// Set Register Component Content
        /// </summary>
        /// <param name="name">Resource Name</param>
        /// <param name="resource">Resource Data</param>
        /// <param name="encoding">File Encoding</param>
        public static void SetText(string name, string resource, Encoding encoding)
        {
            // An empty string is refused as well as null, so a stored text resource can never be
            // set to empty content through this method.
            if (string.IsNullOrEmpty(resource))
                throw new Exception("Content can not be null or empty.");

            // The same "~/" rewrite as RegisterResource, so text set here resolves paths the same
            // way as registered files.
            byte[] data = encoding.GetBytes(resource.Replace("~/", CometSettings.ResourceTarget));
            if (ResourceManager.IsResourceExist(name))
                ResourceManager.UpdateResource(ref data, name, ResourceType.TEXT);
            else
                ResourceManager.AddResource(ref data, name, ResourceType.TEXT, "text/plain", null);
        }

        /// <summary>
        /// Merge Resource Item(s)
        /// </summary>
        /// <param name="resources">Resource Item(s)</param>
        /// <param name="newName">New Name</param>
        /// <param name="mime">Resource Mime</param>
        /// <param name="encoding">File Encoding</param>
        public static void Merge(string[] resources, string newName, string mime, Encoding encoding)
        {
            // The target name must be new; merging into an existing resource is refused before any
            // source is read.
            if (ResourceManager.IsResourceExist(newName))
                throw new Exception("Resource: " + newName + " is exist.");

            // With no sources nothing is created, although the name check above has already run.
            if (resources.Length == 0)
                return;

            byte[] data;

            StringBuilder merged = new StringBuilder();

            for (int i = 0; i < resources.Length; i++)
            {
                // A missing source fails as GetText does, before anything is deleted.
                merged.Append(GetText(resources[i], encoding));
            }
            // Sources are joined with no separator, e.g. "x;" and "y;" give "x;y;"; scripts stored
            // through RegisterResource already end in ";".
            data = encoding.GetBytes(merged.ToString());
            ResourceManager.AddResource(ref data, newName, ResourceType.TEXT, mime, "Merged Resource Content");
            // The sources are deleted only once the merged resource holds their content.
            for (int i = 0; i < resources.Length; i++)
            {
                // Deleting by name also removes any source listed twice; the second delete of the
                // same name relies on the store's handling of a missing name.
                ResourceManager.DeleteResource(resources[i]);
            }
        }

        /// <summary>
        /// Register Component
        /// </summary>
        /// <param name="assemblyInfo">Assembly</param>
        /// <param name="name">Embedded Resource Name</param>
        /// <param name="docType">Document Type</param>
        public static void Register(Assembly assemblyInfo, string name, ClientSideDocuments docType)
        {
            // A resource missing from the assembly yields a null array, which RegisterResource
            // would then pass on to the store or fail to decode.
            ReadEmbeddedResource(assemblyInfo, out byte[] file, name);
            string[] split = name.Split('.');
            // The extension is the text after the last dot, kept in its original case here, unlike
            // RegisterFolder; a name with no dot uses the whole name.
            string extension = split[split.Length - 1];
            RegisterResource(name, extension, docType, ref file, CometSettings.SerializationEncoding);
        }

        /// <summary>
        /// Register Component
        /// </summary>
        /// <param name="assemblyInfo">Assembly</param>
        /// <param name="name">Embedded Resource Name</param>
        /// <param name="docType">Document Type</param>
        /// <param name="encoding">File Encoding</param>
        public static void Register(Assembly assemblyInfo, string name, ClientSideDocuments docType, Encoding encoding)
        {
            ReadEmbeddedResource(assemblyInfo, out byte[] file, name);
            string[] split = name.Split('.');
            string extension = split[split.Length - 1];
            RegisterResource(name, extension, docType, ref file, encoding);
        }

        /// <summary>
        /// The file array is passed by ref because text content is replaced by the rewritten bytes,
        /// so the caller's variable ends up holding what was stored.
        /// </summary>
        internal static void RegisterResource(string name, string extension, ClientSideDocuments docType, ref byte[] file, Encoding encoding)
        {
            ResourceType type;
            // Every image is stored as IMG_JPG whatever its format; the real extension goes to the
            // store separately.
            if (docType == ClientSideDocuments.Image)
                type = ResourceType.IMG_JPG;
            else
            {
                type = ResourceType.TEXT;
                string content = encoding.GetString(file);
                content = content.Replace("~/", CometSettings.ResourceTarget);
                // The trailing semicolon keeps a following script from joining onto the last
                // statement when contents are concatenated, as Merge does.
                if (docType == ClientSideDocuments.Script)
                    content += ";";
                file = encoding.GetBytes(content);
            }
            // Registering a name again replaces its content instead of failing.
            if (ResourceManager.IsResourceExist(name))
                ResourceManager.UpdateResource(ref file, name, type, extension);
            else
                ResourceManager.AddResource(ref file, name, type, extension, "Component Resource");
        }

        /// <summary>
        /// Read Embbed Resource
        /// </summary>
        /// <param name="appAsm">Assembly</param>
        /// <param name="bytes">Output Data</param>
        /// <param name="name">Embedded Resource Name</param>
        public static void ReadEmbeddedResource(Assembly appAsm, out byte[] bytes, string name)
        {
            // Returns null for a name not in the manifest, so callers must check before use.
            System.IO.Stream stream = appAsm.GetManifestResourceStream(name);
            if (stream != null)
            {
                bytes = new byte[stream.Length];
                // The whole stream is requested in a single Read into an array sized from
                // stream.Length.
                stream.Read(bytes, 0, (int)stream.Length);
                stream.Close();
            }
            else
                bytes = null;
        }

        /// <summary>
        /// Same read as ReadEmbeddedResource, but decodes with the given encoding and gives null
        /// text when the resource is missing.
        /// </summary>
        internal static void ReadEmbeddedText(Assembly appAsm, out string text, string name, Encoding encoding)
        {
            System.IO.Stream stream = appAsm.GetManifestResourceStream(name);
            if (stream != null)
            {
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, (int)stream.Length);
                stream.Close();
                text = encoding.GetString(data);
            }
            else
                text = null;
        }


    }

}
