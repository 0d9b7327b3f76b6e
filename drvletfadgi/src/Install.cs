/*
 * Declares an Install subclass of the shared drvletcore Install; its empty constructor adds no
 * behaviour of its own.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using drvletcore;

namespace drvlet
{
    public class Install : drvletcore.Install
    {
        public Install ()
        {

        }
    }
}
