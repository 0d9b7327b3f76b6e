using System.Diagnostics;
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// A temporary data root for the core, set for this process while a test runs.
/// </summary>
public sealed class DataRoot : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "drvlettest" + Guid.NewGuid().ToString("N"));

    public DataRoot()
    {
        Directory.CreateDirectory(Path);
        Environment.SetEnvironmentVariable(Oslib.DataRootVariable, Path);
    }

    /// <summary>
    /// Points the drvlets' driver at the stand-in driver beside the tests.
    /// </summary>
    public static void UseStandInDriver(string a_szDataRoot)
    {
        string szDriver = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubdriver.dll");
        File.WriteAllText(System.IO.Path.Combine(a_szDataRoot, "drvlet.ini"), "[drvlet]\npathdriverdll=" + szDriver + "\npathdriverextdll=" + szDriver + "\n");
    }

    /// <summary>
    /// Installs a drvlet beside the tests, with the libraries it needs, in the data root's
    /// drvlets folder, where the configuration store finds it.
    /// </summary>
    public static string InstallDrvlet(string a_szDataRoot, string a_szDrvlet)
    {
        string szFolder = System.IO.Path.Combine(a_szDataRoot, "drvlets", System.IO.Path.GetFileNameWithoutExtension(a_szDrvlet));
        Directory.CreateDirectory(szFolder);
        foreach (string szFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Append(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a_szDrvlet)))
        {
            File.Copy(szFile, System.IO.Path.Combine(szFolder, System.IO.Path.GetFileName(szFile)));
        }
        return System.IO.Path.Combine(szFolder, a_szDrvlet);
    }

    /// <summary>
    /// A program beside the tests with the arguments, to be started under Mono with the data root.
    /// </summary>
    public static ProcessStartInfo StartInfo(string a_szDataRoot, string a_szProgram, string a_szArguments)
    {
        ProcessStartInfo processstartinfo = new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a_szProgram) + "\" " + a_szArguments)
        {
            UseShellExecute = false
        };
        processstartinfo.EnvironmentVariables[Oslib.DataRootVariable] = a_szDataRoot;
        return processstartinfo;
    }

    /// <summary>
    /// Runs a program beside the tests with the arguments and the data root: its exit code and
    /// what it printed.
    /// </summary>
    public static int Run(string a_szDataRoot, string a_szProgram, string a_szArguments, out string a_szOutput)
    {
        ProcessStartInfo processstartinfo = StartInfo(a_szDataRoot, a_szProgram, a_szArguments);
        processstartinfo.RedirectStandardOutput = true;
        using Process process = Process.Start(processstartinfo);
        a_szOutput = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60000));
        return process.ExitCode;
    }

    /// <summary>
    /// The first window on the screen whose name matches, or "" (xdotool).
    /// </summary>
    public static string FindWindow(string a_szName)
    {
        using Process process = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name " + a_szName) { UseShellExecute = false, RedirectStandardOutput = true });
        return process.StandardOutput.ReadToEnd().Split('\n')[0].Trim();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(Oslib.DataRootVariable, null);
        try
        {
            Directory.Delete(Path, true);
        }
        catch (IOException)
        {
        }
    }
}
