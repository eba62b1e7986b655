// Stands in for GARLETORTradosStudio.exe, the Studio executable. StudioConnector only checks that it
// exists in the registered install folder and reads its file version (18.x is Studio 2024).
using System;
using System.Diagnostics;
using System.Reflection;

[assembly: AssemblyTitle("GARLETORTradosStudio")]
[assembly: AssemblyVersion("18.0.0.0")]
[assembly: AssemblyFileVersion("18.0.1.0")]

namespace GarletorTradosStudio
{
    internal static class Program
    {
        private static void Main()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            Console.WriteLine("Studio stand-in " + version + ": the TM API stand-in lies beside this file.");
        }
    }
}
