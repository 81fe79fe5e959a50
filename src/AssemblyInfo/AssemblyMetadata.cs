/*
 * Reads descriptive values from an assembly's custom attributes when first asked and caches them
 * in fields. Each getter reads its attribute only while its field still holds the placeholder, and
 * stores the first match it finds. If the attribute is missing, the field is left unchanged, so a
 * later call tries again. The project key is the only field that starts with a non-empty value.
 */
namespace AssemblyInfo {
    using System;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using VisualJS.Kernel;

    /// <summary>
    /// Represents the settings of a VisualJS app.
    /// </summary>
    internal sealed class AssemblyMetadata {
        /// <summary>
        /// The assembly whose attributes every getter reads; it is set once, in the constructor.
        /// </summary>
        private readonly Assembly sourceAssembly;
        /// <summary>
        /// These fields are internal and writable, so a value set here beforehand stops the
        /// matching getter from using reflection.
        /// </summary>
        internal string Product;
        internal string ProjectKey;
        internal string Guid;
        internal string Company;
        internal string Title;

        /// <summary>
        /// Initializes a new instance of the AssemblyMetadata class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssemblyMetadata(Assembly assembly) {
            Product = string.Empty;
            // This starting value is not one that GetProjectKey treats as unset, so its attribute
            // is read only after the field is set to empty or to the literal that method checks.
            ProjectKey = "vjsys260520130057080";
            Guid = string.Empty;
            Company = string.Empty;
            Title = string.Empty;
            sourceAssembly = assembly;
        }

        /// <summary>
        /// Gets app name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetProduct() {
            if (Product == string.Empty) {
                try {
                    // Inherited attributes are included. With no attribute, indexing the empty
                    // array throws, the catch swallows it, and Product stays empty.
                    Product = ((AssemblyProductAttribute)sourceAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true)[0]).Product;
                } catch (Exception) {
                }
            }
            return Product;
        }

        /// <summary>
        /// Gets app key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetProjectKey() {
            // Either value counts as unset, so the attribute value replaces it; any other value is
            // returned as is.
            if (ProjectKey == string.Empty || ProjectKey == "vjex11122012021802") {
                try {
                    ProjectKey = ((VisualJSProjectKeyAttribute)sourceAssembly.GetCustomAttributes(typeof(VisualJSProjectKeyAttribute), true)[0]).ProjectKey;
                } catch (Exception) {
                }
            }
            return ProjectKey;
        }

        /// <summary>
        /// Gets app guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetGuid() {
            if (Guid == string.Empty) {
                try {
                    Guid = ((System.Runtime.InteropServices.GuidAttribute)sourceAssembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0]).Value;
                } catch (Exception) {
                }
            }
            return Guid;
        }

        /// <summary>
        /// Gets app company.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCompany() {
            if (Company == string.Empty) {
                try {
                    // Written in two steps but with the same rule: an empty result array makes
                    // ret[0] throw, and Company stays empty.
                    object[] ret = sourceAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                    Company = ((AssemblyCompanyAttribute)ret[0]).Company;
                } catch (Exception) {
                }
            }
            return Company;
        }

        /// <summary>
        /// Gets app title.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTitle() {
            if (Title == string.Empty) {
                try {
                    Title = ((AssemblyTitleAttribute)sourceAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0]).Title;
                } catch (Exception) {
                }
            }
            return Title;
        }
    }
}
