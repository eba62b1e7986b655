using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace GarletorTmConverter.Tests
{
    /// <summary>
    /// Runs GarletorTmConverter.exe under Mono as 002 does, with the Studio stand-in (stubs/bin/Studio)
    /// registered in a registry of each test's own (MONO_REGISTRY_PATH), so no root is needed.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Four levels up from the test output folder is the repository root; for example,
        /// /repo/tests/GarletorTmConverter.Tests/bin/Debug/ resolves to /repo.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(BinDir, "..", "..", "..", ".."));
        /// <summary>
        /// The name of the test's own configuration folder (such as Debug) is reused, so a Release
        /// test run calls the Release build of the converter.
        /// </summary>
        private static readonly string Exe = Path.Combine(Root, "001_GarletorTmConverter", "bin", new DirectoryInfo(BinDir).Name, "GarletorTmConverter.exe");

        private const string Tmx = @"<?xml version=""1.0"" encoding=""utf-8""?>
<tmx version=""1.4""><header srclang=""en""><prop type=""x-Client:SinglePicklist"">Acme, Globex</prop></header><body>
<tu><prop type=""x-Client:SinglePicklist"">Acme</prop><tuv xml:lang=""en""><seg>house</seg></tuv><tuv xml:lang=""de""><seg>Haus</seg></tuv></tu>
<tu><prop type=""x-Client:SinglePicklist"">Globex</prop><tuv xml:lang=""en""><seg>tree</seg></tuv><tuv xml:lang=""de""><seg>Baum</seg></tuv></tu>
</body></tmx>";

        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) makes the folder unique per test
        /// instance, so tests running side by side never share a registry or output files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "GarletorTmConverterTests-" + Guid.NewGuid().ToString("N"));

        public ConnectorTests()
        {
            var register = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "stubs", "register-studio.sh") + "\"") { UseShellExecute = false };
            register.EnvironmentVariables["MONO_REGISTRY_PATH"] = P("registry");
            using (var process = Process.Start(register))
            {
                process.WaitForExit();
            }
            // _dir is also handed to the converter as XDG_DATA_HOME, so this folder lies inside
            // the converter's LocalApplicationData.
            Directory.CreateDirectory(Path.Combine(_dir, "GARLETOR OpenExchange", "GlossaryConverter"));
            File.WriteAllText(P("in.tmx"), Tmx);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string P(string name) => Path.Combine(_dir, name);

        /// <summary>
        /// Returns the exit code as the host reports it: Unix keeps its low 8 bits.
        /// </summary>
        private int Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so a temp path containing spaces still
            // arrives as one argument.
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = P("registry");
            // MONO_IOMAP=all lets Mono map Windows-style paths (backslashes, any letter case) onto
            // the Unix file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_DATA_HOME"] = _dir; // LocalApplicationData, where debug mode logs first
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode & 0xFF;
            }
        }

        [Fact]
        public void FoundStudioVersionReturnsTheRegisteredVersion()
        {
            Assert.Equal(2024 & 0xFF, Run("FoundStudioVersion"));
        }

        // A separate *debug* argument keeps debug logging on for the mode after it.
        [Fact]
        public void ToSdltmAndFromSdltmBringTheUnitsAndFieldsBackAsTmx()
        {
            Assert.Equal(0, Run("*debug*", "ToSdltm", P("in.tmx"), P("out.sdltm"), P("out.log"), "en", "de"));
            Assert.True(File.Exists(P("out.sdltm")));
            Assert.Contains("Filtered arguments", File.ReadAllText(P("out.log")));
            // This second run, without *debug*, reads the .sdltm written above back out to TMX.
            Assert.Equal(0, Run("FromSdltm", P("out.sdltm"), P("back.tmx"), P("back.log")));
            var back = XDocument.Load(P("back.tmx"));
            // Seg elements come in document order, so each unit gives its source and then its
            // target.
            Assert.Equal(new[] { "house", "Haus", "tree", "Baum" }, back.Descendants("seg").Select(s => s.Value));
            // The first prop of each tu is its Client value, in the order the units were imported.
            Assert.Equal(new[] { "Acme", "Globex" }, back.Descendants("tu").Select(tu => tu.Element("prop").Value));
            // The header keeps the field definition, with its picklist items joined by commas.
            Assert.Equal("Acme,Globex", back.Descendants("header").Elements("prop").Single(p => (string)p.Attribute("type") == "x-Client:SinglePicklist").Value);
        }

        [Fact]
        public void ErrorsExitWithTheirCodes()
        {
            // Expected codes after masking: -1 gives 255 for a missing input file, -3 gives 253
            // for the unknown mode ToTbx, -5 gives 251 for ToSdltm with no target language, and -6
            // gives 250 for FromSdltm given a fourth argument.
            Assert.Equal(-1 & 0xFF, Run("ToSdltm", P("missing.tmx"), P("x.sdltm"), P("x.log"), "en", "de"));
            Assert.Equal(-3 & 0xFF, Run("ToTbx", P("in.tmx"), P("x.sdltm"), P("x.log")));
            Assert.Equal(-5 & 0xFF, Run("ToSdltm", P("in.tmx"), P("x.sdltm"), P("x.log"), "en"));
            Assert.Equal(-6 & 0xFF, Run("FromSdltm", P("in.tmx"), P("x.tmx"), P("x.log"), "de"));
        }
    }
}
