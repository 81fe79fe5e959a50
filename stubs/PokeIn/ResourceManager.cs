// Stand-in for the comet library's resource store (PokeIn.Comet.ResourceManager): named
// resources kept in memory and served by CometWorker.Handle under CometSettings.ResourceTarget.
using System.Collections.Generic;
using System.Web;

namespace PokeIn.Comet
{
    public enum ResourceType
    {
        TEXT,
        IMG_JPG,
        Image
    }

    public static class ResourceManager
    {
        internal class Resource
        {
            internal byte[] Data;
            internal ResourceType Type;
            internal string ContentType;
            internal bool OneShot;
        }

        static readonly Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

        /// <summary>
        /// kind is a content type ("text/html") or a file extension ("js"); without one the
        /// resource type decides.
        /// </summary>
        static string ContentTypeOf(ResourceType type, string kind)
        {
            if (!string.IsNullOrEmpty(kind))
                return kind.Contains("/") ? kind : MimeMapping.GetMimeMapping("resource." + kind);
            return type == ResourceType.TEXT ? "text/plain" : type == ResourceType.IMG_JPG ? "image/jpeg" : "application/octet-stream";
        }

        public static void AddResource(ref byte[] data, string name, ResourceType type, string kind, string description)
        {
            lock (resources)
            {
                resources.Add(name, new Resource { Data = data, Type = type, ContentType = ContentTypeOf(type, kind) });
            }
        }

        public static void UpdateResource(ref byte[] data, string name, ResourceType type)
        {
            UpdateResource(ref data, name, type, null);
        }

        public static void UpdateResource(ref byte[] data, string name, ResourceType type, string kind)
        {
            lock (resources)
            {
                Resource r = resources[name];
                r.Data = data;
                r.Type = type;
                if (kind != null) r.ContentType = ContentTypeOf(type, kind);
            }
        }

        public static void AddReplaceResource(ref byte[] data, string name, ResourceType type)
        {
            AddReplaceResource(ref data, name, type, null, null);
        }

        public static void AddReplaceResource(ref byte[] data, string name, ResourceType type, string kind)
        {
            AddReplaceResource(ref data, name, type, kind, null);
        }

        public static void AddReplaceResource(ref byte[] data, string name, ResourceType type, string kind, string description)
        {
            lock (resources)
            {
                resources[name] = new Resource { Data = data, Type = type, ContentType = ContentTypeOf(type, kind) };
            }
        }

        public static void DeleteResource(string name)
        {
            lock (resources)
            {
                resources.Remove(name);
            }
        }

        public static bool IsResourceExist(string name)
        {
            lock (resources)
            {
                return resources.ContainsKey(name);
            }
        }

        /// <summary>
        /// data is null when there is no resource of that name.
        /// </summary>
        public static void GetBytes(string name, ResourceType type, out byte[] data)
        {
            Resource r = Find(name);
            data = r == null ? null : r.Data;
        }

        /// <summary>
        /// The resource is deleted once it has been served.
        /// </summary>
        public static void ResourceOneShot(string name)
        {
            lock (resources)
            {
                resources[name].OneShot = true;
            }
        }

        internal static Resource Find(string name)
        {
            lock (resources)
            {
                Resource r;
                resources.TryGetValue(name, out r);
                return r;
            }
        }

        /// <summary>
        /// The resource to serve, removed from the store when it is one-shot.
        /// </summary>
        internal static Resource Serve(string name)
        {
            lock (resources)
            {
                Resource r = Find(name);
                if (r != null && r.OneShot) resources.Remove(name);
                return r;
            }
        }
    }
}
