using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Information about this assembly is defined by the following attributes.
// Change them to the attribute values of this assembly.
[assembly: AssemblyTitle("TelviRa.Android")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright ©  2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguage("he")]

#pragma warning disable CA1416 // Validate platform compatibility
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.53")]
#pragma warning restore CA1416 // Validate platform compatibility
