/*
 * Base UI class whose validation always passes; subclasses may override ValidateControls.
 */
using System.Security.Principal;
using System.Windows.Forms;

namespace drvletcore{
    public class AppUi {
        public virtual bool ValidateControls(bool a_blWantErrors = false) {
            return true;
        }
    }
}
