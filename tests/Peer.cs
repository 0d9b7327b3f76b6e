using drvletcore;

namespace Suite.Tests;

/// <summary>
/// The test assembly run as a second program: "event-set NAME" sets a shared event,
/// "cfg NAME..." starts the core with the command line and prints the configuration values.
/// </summary>
public static class Peer
{
    public static int Main(string[] a_aszArgs)
    {
        switch (a_aszArgs[0])
        {
            case "event-set":
                OslibEvent oslibevent = new OslibEvent();
                return Oslib.XmlIsStatusSuccess(oslibevent.Open(a_aszArgs[1])) && Oslib.XmlIsStatusSuccess(oslibevent.Set()) ? 0 : 1;
            case "cfg":
                Oslib.Initialize(null, typeof(Peer).Assembly, Oslib.DrvletType.driverext);
                foreach (string szName in a_aszArgs.Skip(1).TakeWhile(sz => !sz.StartsWith("--")))
                {
                    Console.WriteLine(szName + "=" + Oslib.CfgGetDrvlet((Oslib.CfgDrvlet)Enum.Parse(typeof(Oslib.CfgDrvlet), szName)));
                }
                return 0;
        }
        return 2;
    }
}
