/*
 * Tests the repair tool on a scratch folder. It finds a product installation and copies its files
 * into the shared Common Files folder, removes settings folders whose Settings.xml does not parse,
 * and copies the report to the clipboard. Each test gets its own unique _dir, deleted by Dispose.
 * The first two tests point the working folder or XDG_CONFIG_HOME at _dir and restore the old
 * value in finally, so a failing assert cannot leave the process pointing there.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows.Forms;
using Microsoft.CSharp;
using RepairFenlaTra;
using Xunit;

// One class, so its tests run one after another: they change the working folder, the
// environment and the clipboard. Run with MONO_IOMAP=all under xvfb-run.
public class RepairTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "rft" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Directory.Delete throws on a missing folder. That is why every test creates _dir, even the
    /// clipboard test, which writes nothing into it.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

    [Fact]
    public void FindsInstallationAndCopiesItsFilesIntoCommonFilesKeepingBak()
    {
        string product = Path.Combine(_dir, "GARLETOR", "GARLETOR FenlaTra", "FenlaTra 2019");
        Write(Path.Combine(product, "log4net.dll"), "new");
        // Stand-in product exe: only its version resource is read.
        var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(product, "FenlaTra.exe") },
            "[assembly: System.Reflection.AssemblyCompany(\"GARLETOR\")][assembly: System.Reflection.AssemblyDescription(\"FenlaTra 2019\")]" +
            "[assembly: System.Reflection.AssemblyFileVersion(\"15.0.1.2\")] class P { static void Main() { } }");
        Assert.False(compiled.Errors.HasErrors);
        // GetCommonFilesFolder must resolve to this folder, because the copy below is checked
        // here.
        string common = Path.Combine(_dir, "Common Files", "GARLETOR", "FenlaTra15");
        Write(Path.Combine(common, "Garletor.FenlaTra.TMO.dll"), "");
        Write(Path.Combine(common, "log4net.dll"), "old");
        var report = new RichTextBoxReport(new RichTextBox());
        var collector = new InfoCollector(report);

        // Mono's Program Files is "", so the search starts in the working folder.
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = _dir;
        InstallationInfo info;
        try { info = Assert.Single(collector.GetInstallFolders()); }
        finally { Environment.CurrentDirectory = cwd; }
        Assert.Equal("FenlaTra 2019 (15.0.1.2)", info.ToString());

        // This is a backslash path as Windows writes it. The copy still lands in the common folder
        // only because the tests run with MONO_IOMAP=all.
        info.SourcePath = _dir + @"\GARLETOR\GARLETOR FenlaTra\FenlaTra 2019"; // as Windows names it
        info.TargetPath = collector.GetCommonFilesFolder(info);
        // CopyFiles overwrites log4net.dll with the product's copy and keeps the replaced file as
        // log4net.dll.bak.
        new Cleaner(report).CopyFiles(info);
        Assert.Equal("new", File.ReadAllText(Path.Combine(common, "log4net.dll")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(common, "log4net.dll.bak")));
    }

    [Fact]
    public void StartRemovesFoldersOfBrokenSettingsOnly()
    {
        string root = Path.Combine(_dir, "GARLETOR", "Garletor.FenlaTra.Tools.GlossaryConverter");
        // Three cases: an unclosed root element, a folder with no Settings.xml, and a valid file.
        // Only the valid one must survive.
        Write(Path.Combine(root, "14.0.2337.41856", "Settings.xml"), "<settings>");
        Directory.CreateDirectory(Path.Combine(root, "15.0.1.2"));
        Write(Path.Combine(root, "15.1.3.4", "Settings.xml"), "<settings/>");
        string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir); // Mono's ApplicationData
        try
        {
            using (var form = new MainForm())
            {
                form.Show();
                var start = (Button)Find(form, "startButton");
                start.PerformClick();
                // Start works in the background and re-enables the button when it is done.
                // DoEvents lets that happen, waiting at most 500 × 10 ms, about five seconds,
                // before the report is checked.
                for (int i = 0; i < 500 && !start.Enabled; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Contains("Done.", Find(form, "reportRichTextBox").Text);
            }
        }
        finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old); }
        Assert.False(Directory.Exists(Path.Combine(root, "14.0.2337.41856")));
        Assert.False(Directory.Exists(Path.Combine(root, "15.0.1.2")));
        Assert.True(File.Exists(Path.Combine(root, "15.1.3.4", "Settings.xml")));
    }

    [Fact]
    public void ClipboardButtonCopiesTheReport()
    {
        Directory.CreateDirectory(_dir);
        using (var form = new MainForm())
        {
            form.Show();
            // Pumps pending messages once after Show, so the form is fully up before the click.
            Application.DoEvents();
            ((Button)Find(form, "clipboardButton")).PerformClick();
            Assert.Equal(Find(form, "reportRichTextBox").Text, Clipboard.GetText());
        }
    }
}
