/*
 * Holds process-wide client script settings: the theme, chart support, jQuery support and the base
 * script text that is added to the generated page script. The static constructor loads that base
 * text from an embedded resource of this assembly. Setting JQuerySupport or JQueryBase rebuilds
 * the combined script from FormRegistry.CachedScript and registers it again as a Script resource.
 * Setting ActiveTheme instead rebuilds every bundle through FormRegistry.BuildResourceBundles.
 * While CachedScript is still empty, the script setters only store their value, and the bundle
 * build is left to pick it up later.
 */
namespace VisualJS.Kernel { 
    using Comet.Sessions;
    using z;
    
    
    public static class Settings {
        
        /// <summary>
        /// Backing field for ActiveTheme. It starts as Theme.Modern.
        /// </summary>
        internal static Theme ThemeValue;
        
        internal static bool ChartSupportValue;
        
        internal static bool JQuerySupportValue;
        
        /// <summary>
        /// Script text inserted between the cached script and the optional charts script whenever a
        /// combined script is built. It is read from the embedded resource at startup and replaced
        /// by the JQueryBase setter.
        /// </summary>
        internal static string EmbeddedScriptText;
        
        /// <summary>
        /// Startup.Bootstrap.Touch runs before any field is set. The defaults are chart support off
        /// and jQuery support on.
        /// </summary>
        static Settings() {
            Startup.Bootstrap.Touch();
            ThemeValue = Theme.Modern;
            ChartSupportValue = false;
            JQuerySupportValue = true;
            EmbeddedScriptText = "";
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            byte[] bdata;
            // The resource bytes are decoded as UTF-8, and the result replaces the empty default.
            ComponentRegister.ReadEmbeddedResource(asm, out bdata, ResourceStrings.awr(54668));
            EmbeddedScriptText = System.Text.Encoding.UTF8.GetString(bdata, 0, bdata.Length);
        }
        
        public static VisualJS.Kernel.Theme ActiveTheme {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return ThemeValue;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                // There is no equality check here, so assigning even the current theme rebuilds
                // all resource bundles.
                ThemeValue = value;
                FormRegistry.BuildResourceBundles();
            }
        }
        
        public static bool ChartSupport {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return ChartSupportValue;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                // Changing chart support first forces the jQuery flag to false and then sets
                // JQuerySupport to true. That passes the equality guard in the JQuerySupport
                // setter, so the script is rebuilt with or without the charts text. For example,
                // setting ChartSupport to true while jQuery is off registers the cached script
                // plus the base text plus the charts script, and jQuery support ends up on either
                // way.
                if ((ChartSupportValue == value)) {
                    return;
                }
                ChartSupportValue = value;
                JQuerySupportValue = false;
                JQuerySupport = true;
            }
        }
        
        public static bool JQuerySupport {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return JQuerySupportValue;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                if ((JQuerySupportValue == value)) {
                    return;
                }
                JQuerySupportValue = value;
                // Until FormRegistry.CachedScript has been built, only the flag changes and
                // nothing is registered.
                if ((FormRegistry.CachedScript == "")) {
                    return;
                }
                if (value) {
                    string chartsScript = "";
                    if (ChartSupportValue) {
                        chartsScript = ComponentRegister.GetText(ResourceStrings.awr(54468));
                    }
                    // Builds the combined text: the cached script, a separator,
                    // EmbeddedScriptText, a second separator, then the charts script. The charts
                    // part stays empty unless chart support is on.
                    byte[] combinedBytes = System.Text.Encoding.UTF8.GetBytes(((FormRegistry.CachedScript 
                                    + (ResourceStrings.awr(54508) + (EmbeddedScriptText + (ResourceStrings.awr(54516) + chartsScript))))));
                    ComponentRegister.RegisterResource(ResourceStrings.awr(54526), ResourceStrings.awr(54546), VisualJS.Service.ClientSideDocuments.Script, ref combinedBytes, System.Text.Encoding.UTF8);
                    return;
                }
                // With jQuery support off, only the cached script is registered, without the base
                // text or the charts script.
                byte[] scriptBytes = System.Text.Encoding.UTF8.GetBytes(FormRegistry.CachedScript);
                ComponentRegister.RegisterResource(ResourceStrings.awr(54554), ResourceStrings.awr(54574), VisualJS.Service.ClientSideDocuments.Script, ref scriptBytes, System.Text.Encoding.UTF8);
            }
        }
        
        public static string JQueryBase {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return EmbeddedScriptText;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                EmbeddedScriptText = value;
                if ((FormRegistry.CachedScript == "")) {
                    return;
                }
                // Builds the same combined script as enabling JQuerySupport does, using the new
                // base text. The current jQuery flag is not checked here.
                string chartsScript = "";
                if (ChartSupportValue) {
                    chartsScript = ComponentRegister.GetText(ResourceStrings.awr(54582));
                }
                byte[] combinedBytes = System.Text.Encoding.UTF8.GetBytes(((FormRegistry.CachedScript 
                                + (ResourceStrings.awr(54622) + (EmbeddedScriptText + (ResourceStrings.awr(54630) + chartsScript))))));
                ComponentRegister.RegisterResource(ResourceStrings.awr(54640), ResourceStrings.awr(54660), VisualJS.Service.ClientSideDocuments.Script, ref combinedBytes, System.Text.Encoding.UTF8);
            }
        }
    }
}
