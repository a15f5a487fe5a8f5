namespace QProductBrowse.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("QProductBrowse.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string System_SupplyAir {
            get {
                return ResourceManager.GetString("System_SupplyAir", resourceCulture);
            }
        }
        
        internal static string System_Exhaust {
            get {
                return ResourceManager.GetString("System_Exhaust", resourceCulture);
            }
        }
        
        internal static string System_default {
            get {
                return ResourceManager.GetString("System_default", resourceCulture);
            }
        }
        
        internal static string Process_General {
            get {
                return ResourceManager.GetString("Process_General", resourceCulture);
            }
        }
        
        internal static string Process_Ventilation {
            get {
                return ResourceManager.GetString("Process_Ventilation", resourceCulture);
            }
        }
        
        internal static string Process_Heating {
            get {
                return ResourceManager.GetString("Process_Heating", resourceCulture);
            }
        }
        
        internal static string Process_Cooling {
            get {
                return ResourceManager.GetString("Process_Cooling", resourceCulture);
            }
        }
        
        internal static string Process_None {
            get {
                return ResourceManager.GetString("Process_None", resourceCulture);
            }
        }
        
        internal static string Search_Invalid_Value {
            get {
                return ResourceManager.GetString("Search_Invalid_Value", resourceCulture);
            }
        }
        
        internal static string Search_Error {
            get {
                return ResourceManager.GetString("Search_Error", resourceCulture);
            }
        }
        
        internal static string Search_Too_Many_Results {
            get {
                return ResourceManager.GetString("Search_Too_Many_Results", resourceCulture);
            }
        }
        
        internal static string Search_No_Products_Found {
            get {
                return ResourceManager.GetString("Search_No_Products_Found", resourceCulture);
            }
        }
        
        internal static string Status_IndexUpdate {
            get {
                return ResourceManager.GetString("Status_IndexUpdate", resourceCulture);
            }
        }
        
        internal static string Status_Empty {
            get {
                return ResourceManager.GetString("Status_Empty", resourceCulture);
            }
        }
        
        internal static string Status_IndexingFailed {
            get {
                return ResourceManager.GetString("Status_IndexingFailed", resourceCulture);
            }
        }
        
        internal static string Status_Reading_Database {
            get {
                return ResourceManager.GetString("Status_Reading_Database", resourceCulture);
            }
        }
    }
}
