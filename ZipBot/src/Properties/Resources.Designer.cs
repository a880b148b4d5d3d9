namespace ZipBot.Properties {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZipBot.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Icon robothead2 {
            get {
                object obj = ResourceManager.GetObject("robothead2");
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap compbot_plain_txtbar {
            get {
                object obj = ResourceManager.GetObject("compbot_plain_txtbar");
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap compbot_txtbar_PR {
            get {
                object obj = ResourceManager.GetObject("compbot_txtbar_PR");
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap decompbot {
            get {
                object obj = ResourceManager.GetObject("decompbot");
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap decompbot_pr {
            get {
                object obj = ResourceManager.GetObject("decompbot_pr");
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
