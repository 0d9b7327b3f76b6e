/*
 * Adds nothing to drvletcore.AppDriverInterface, so all its behavior is inherited.
 */
using System.Windows.Forms;
using drvletcore;

namespace drvlet
{
    class AppDriverInterface : drvletcore.AppDriverInterface
    {
    }
}
