using drvletcore;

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
