/*
 * Declares a public, COM-visible class whose only member is an empty parameterless constructor.
 */
using System.Runtime;
using System.Runtime.InteropServices;
namespace Velneto.LorsaTix.EdresResource
{
    #region EdresResource20250509100431376 Class
    [ComVisible(true)]
    public class EdresResource20250509100431376
    {
        /// <summary>
        /// COM clients need a public parameterless constructor to create instances of this class.
        /// </summary>
        public EdresResource20250509100431376()
        {
           
        }
    }
    #endregion
}	
