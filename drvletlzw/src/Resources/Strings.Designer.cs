namespace drvlet.Resources {
    /// <summary>
    ///   The drvlet's texts, from Resources/Strings.resx.
    /// </summary>
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("drvlet.Resources.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title");
            }
        }
    }
}
