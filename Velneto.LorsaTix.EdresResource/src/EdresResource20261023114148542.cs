/*
 * An empty public class exposed to COM, holding no state and doing no work.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Velneto.LorsaTix.EdresResource {
    [ComVisible(true)]
    public class EdresResource20261023114148542 {

        /// <summary>
        /// COM activation needs this public parameterless constructor to create instances.
        /// </summary>
        public EdresResource20261023114148542() {
        }
    }
}
