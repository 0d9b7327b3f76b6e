using System.Reflection;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.EdresResource;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// Velneto.LorsaTix.EdresResource: every class of the library is there for COM clients, which
/// create it by its public parameterless constructor.
/// </summary>
public class EdresResourceTests
{
    [Fact]
    public void EveryPublicClassIsComCreatable()
    {
        Type[] atype = typeof(EdresResource20250509100431376).Assembly.GetExportedTypes();
        Assert.Equal(3, atype.Length);
        foreach (Type type in atype)
        {
            Assert.True(type.GetCustomAttribute<ComVisibleAttribute>()?.Value, type.Name);
            Assert.NotNull(Marshal.GenerateProgIdForType(type));
            Assert.IsType(type, Activator.CreateInstance(type));
        }
    }
}
