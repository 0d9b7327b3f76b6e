using System;
using drvletcore;
using drvlet;

namespace drvlet
{
	/// <summary>
	/// Process entry point; all of the work is handed to ProgramCore.
	/// </summary>
	internal static class Program
	{
/// <summary>
/// entry point to the driver set
/// </summary>
/// <param name="a_aszArgs">commandline args</param>
		[System.STAThreadAttribute()]
		static void Main (string[] a_aszArgs)
		{
			var main = new ProgramCore();
			main.Main (a_aszArgs);
		}
	}
} //
