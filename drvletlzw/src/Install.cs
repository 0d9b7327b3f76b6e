/*
 * Declares Install with no members, so all its behavior comes from drvletcore.Install.
 */
using System.Windows.Forms;
using drvletcore;

namespace drvlet
{
    public class Install : drvletcore.Install
	{
    }
}
