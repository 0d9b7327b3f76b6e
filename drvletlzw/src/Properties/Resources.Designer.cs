namespace drvlet.Properties {
    /// <summary>
    ///   The drvlet's images, from Properties/Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("drvlet.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Icon AppIcon {
            get {
                return (System.Drawing.Icon)ResourceManager.GetObject("AppIcon");
            }
        }
        
        internal static System.Drawing.Bitmap AppPng {
            get {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("AppPng");
            }
        }
    }
}
