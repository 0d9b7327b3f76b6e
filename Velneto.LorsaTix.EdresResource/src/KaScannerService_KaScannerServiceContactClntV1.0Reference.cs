/*
 * Declares an empty public class that is visible to COM.
 */
namespace Velneto.LorsaTix.EdresResource {
    using System.Runtime.InteropServices;
    
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class EdresResource20250509100456389 {
        
        /// <summary>
        /// COM creation of a .NET class needs a public parameterless constructor.
        /// </summary>
        public EdresResource20250509100456389() {
        }
    }
}
