namespace ObdeVex.I18nResources.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObdeVex.I18nResources.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Anova {
            get {
                return ResourceManager.GetString("Anova", resourceCulture);
            }
        }

        public static string ModelONE {
            get {
                return ResourceManager.GetString("ModelONE", resourceCulture);
            }
        }

        public static string Otosure {
            get {
                return ResourceManager.GetString("Otosure", resourceCulture);
            }
        }

        public static string Audiometer_270_plus {
            get {
                return ResourceManager.GetString("Audiometer_270_plus", resourceCulture);
            }
        }

        public static string Audiometer_260 {
            get {
                return ResourceManager.GetString("Audiometer_260", resourceCulture);
            }
        }

        public static string Audiometer_270 {
            get {
                return ResourceManager.GetString("Audiometer_270", resourceCulture);
            }
        }

        public static string Audiometer_116_170_240_PC850 {
            get {
                return ResourceManager.GetString("Audiometer_116_170_240_PC850", resourceCulture);
            }
        }

        public static string Tympanometer {
            get {
                return ResourceManager.GetString("Tympanometer", resourceCulture);
            }
        }

        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
    }
}
