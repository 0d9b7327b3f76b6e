/*
 * Supplies the toolbar button images by decoding embedded PNG resources when they are asked for.
 * Every property passes its name to Load, which adds the namespace prefix and the .png suffix,
 * opens the assembly's manifest stream and builds a Bitmap from it; nothing is cached between
 * reads.
 */
using System.Drawing;
using System.IO;

namespace drvletcore.Properties
{
    /// <summary>
    /// The core's images: the toolbar buttons (Add, Delete, Save, Cancel) in their five states,
    /// embedded as PNG files (Properties/Images) under the name drvletcore.Properties.&lt;name&gt;.png.
    /// </summary>
    public static class Resources
    {
        private static Bitmap Load(string a_szName)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("drvletcore.Properties." + a_szName + ".png"))
            {
                // A name with no embedded resource gives a null stream, so the property returns
                // null rather than throwing.
                return (stream == null) ? null : new Bitmap(stream);
            }
        }

        /// <summary>
        /// Each read decodes a new Bitmap, so a caller that keeps one owns that instance and later
        /// reads are not affected by it.
        /// </summary>
        public static Bitmap Add => Load("Add");
        public static Bitmap AddFocus => Load("AddFocus");
        public static Bitmap AddHover => Load("AddHover");
        public static Bitmap AddPressed => Load("AddPressed");
        public static Bitmap AddDisabled => Load("AddDisabled");
        public static Bitmap Delete => Load("Delete");
        public static Bitmap DeleteFocus => Load("DeleteFocus");
        public static Bitmap DeleteHover => Load("DeleteHover");
        public static Bitmap DeletePressed => Load("DeletePressed");
        public static Bitmap DeleteDisabled => Load("DeleteDisabled");
        public static Bitmap Save => Load("Save");
        public static Bitmap SaveFocus => Load("SaveFocus");
        public static Bitmap SaveHover => Load("SaveHover");
        public static Bitmap SavePressed => Load("SavePressed");
        public static Bitmap SaveDisabled => Load("SaveDisabled");
        public static Bitmap Cancel => Load("Cancel");
        public static Bitmap CancelFocus => Load("CancelFocus");
        public static Bitmap CancelHover => Load("CancelHover");
        public static Bitmap CancelPressed => Load("CancelPressed");
        public static Bitmap CancelDisabled => Load("CancelDisabled");
    }
}
