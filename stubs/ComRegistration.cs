// Part of the stand-ins: Mono creates a [ComImport] class through a callback that
// ExtensibleClassFactory keeps, as there is no COM registry here. This puts one for each stand-in
// class into that table when the assembly loads, so `new SystemClass()` and `new GWCommanderClass()`
// make real runtime-callable wrappers over the managed implementations.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evveto.Formativ.Windows.AdminAPI;
using Evveto.Formativ.Windows.CommanderAPI;

namespace Evveto.Formativ.Windows
{
    internal static class ComRegistration
    {
        [ModuleInitializer]
        internal static void Register()
        {
            Hashtable callbacks = (Hashtable)typeof(ExtensibleClassFactory)
                .GetField("hashtable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            callbacks[typeof(SystemClass)] = new ObjectCreationDelegate(outer => Marshal.GetIUnknownForObject(new AdminSystem()));
            callbacks[typeof(GWCommanderClass)] = new ObjectCreationDelegate(outer => Marshal.GetIUnknownForObject(new Commander()));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
