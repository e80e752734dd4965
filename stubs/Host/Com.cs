// Stand-in for the host program's COM helpers. This machine has no COM: GetActiveObject fails as on
// a machine where the asked program is not running.
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM;

public static class MarshalEx
{
    private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

    public static object GetActiveObject(string progId) =>
        throw new COMException($"Operation unavailable: no running object for {progId}.", MK_E_UNAVAILABLE);
}

public static class ReflectionDynamicWrapperExtension
{
    /// <summary>Gives the object to late binding, which resolves its members at run time.</summary>
    public static dynamic Wrap(object instance) => instance;
}
