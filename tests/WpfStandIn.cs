/*
 * Makes [ModuleInitializer] compile here, and uses it to send requests for the two WPF assemblies
 * to WpfStandIn.dll in the base directory before any test runs.
 */
using System;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler recognises this attribute by its full name, so declaring it here is enough to
    /// allow a module initializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace VStart.Tests
{
    static class WpfStandIn
    {
        /// <summary>
        /// Mono has no WPF: its two assemblies are answered with the stand-in in stubs/Wpf.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string name = new AssemblyName(e.Name).Name;
                // Any other name returns null, so resolution fails as it would without this
                // handler.
                return name == "PresentationFramework" || name == "PresentationCore"
                    ? Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WpfStandIn.dll"))
                    : null;
            };
        }
    }
}
