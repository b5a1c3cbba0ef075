/*
 * Runs the built installer under mono with a private HOME for the silent cases, and calls
 * Program's ExtractPayload, IsProtectedUserData and RegisterUninstall directly for the rest. The
 * silent runs check exit codes, stderr, the unpacked files, that /NOREG leaves no Mono registry
 * behind and that a running app is stopped; the direct calls check upgrades, the user-data path
 * rule and the registry entries.
 */
using System;
using System.IO;
using Microsoft.Win32;
using WelvoZa;
using Xunit;

namespace MiveLor.Tests
{
    public class InstallerTests
    {
        const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MiveLor_restaurant";
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Reads stderr to its end before waiting, so a full pipe cannot stall the installer before
        /// it exits.
        /// </summary>
        static int Install(string args, string home, out string stderr)
        {
            using (var p = Run.Mono("MiveLor_Restoran_Kurulum.exe", args, home)) {
                stderr = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void SilentInstallUnpacksThePayloadAndNoRegWritesNoRegistry()
        {
            // The target folder name has a space, so the whole /D= argument is quoted.
            string home = Run.TempDir(), dir = Path.Combine(Run.TempDir(), "MiveLor Restoran"), err;
            Assert.Equal(0, Install("/S /NOREG \"/D=" + dir + "\"", home, out err));
            foreach (string file in new[] { "MiveLor_Restoran.exe", "MiveLor_Restoran_Kapat.exe", "mivelor.sqlite" })
                Assert.True(File.Exists(Path.Combine(dir, file)), file);
            Assert.True(Directory.Exists(Path.Combine(dir, "public", "uploads", "products")));
            // Mono keeps its registry in files under HOME/.mono/registry, so an absent folder
            // shows that nothing was written.
            Assert.False(Directory.Exists(Path.Combine(home, ".mono", "registry")));
        }

        [Fact]
        public void SilentInstallIntoAFileExitsOneWithTheMessage()
        {
            string file = Path.Combine(Run.TempDir(), "taken"), err;
            File.WriteAllText(file, "");
            // An existing file as the target must fail with exit code 1 and some text on stderr.
            Assert.Equal(1, Install("/S /NOREG /D=" + file, Run.TempDir(), out err));
            Assert.NotEqual("", err.Trim());
        }

        [Fact]
        public void SilentInstallStopsTheRunningApp()
        {
            // The app's first line was already read by Run.StandIn, so the next one shows whether
            // the installer's shutdown reached it before Install returned.
            using (var app = Run.StandIn(3000)) {
                string err;
                Assert.Equal(0, Install("/S /NOREG /D=" + Run.TempDir(), Run.TempDir(), out err));
                Assert.True(app.HasExited);
                Assert.Equal("shutdown requested", app.StandardOutput.ReadLine());
            }
        }

        [Fact]
        public void UpgradeKeepsTheDatabaseAndUploads()
        {
            string dir = Run.TempDir(), db = Path.Combine(dir, "mivelor.sqlite");
            string photo = Path.Combine(dir, "public", "uploads", "products", "a.png");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            File.WriteAllText(db, "user data");
            File.WriteAllText(photo, "photo");
            // Extracting over a folder that already holds the database and an upload must keep
            // both while still writing the program files.
            Program.ExtractPayload(dir, null);
            Assert.Equal("user data", File.ReadAllText(db));
            Assert.Equal("photo", File.ReadAllText(photo));
            Assert.True(File.Exists(Path.Combine(dir, "MiveLor_Restoran.exe")));
        }

        [Fact]
        public void ProtectedUserDataRule()
        {
            // Matching ignores case and accepts backslashes; the uploads folder alone, a backup
            // copy of the database and other public files are not protected.
            Assert.True(Program.IsProtectedUserData(@"Public\Uploads\a.png"));
            Assert.True(Program.IsProtectedUserData("mivelor.sqlite-journal"));
            Assert.False(Program.IsProtectedUserData("public/uploads/"));
            Assert.False(Program.IsProtectedUserData("mivelor.sqlite.bak"));
            Assert.False(Program.IsProtectedUserData("public/index.html"));
        }

        [Fact]
        public void RegisterUninstallWritesTheEntryAndAutostartOnlyWhenAsked()
        {
            string dir = Run.TempDir(), exe = Path.Combine(dir, "MiveLor_Restoran.exe");
            // Removes both the uninstall key and the autostart value, ignoring either when absent,
            // so the test starts and ends without them.
            Action clear = () => {
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
                using (var run = Registry.CurrentUser.CreateSubKey(RunKey)) run.DeleteValue("MiveLor_restaurant", false);
            };
            try {
                clear();
                // Without autostart no Run value is written; with it, the uninstall entry and a
                // Run value ending in --background follow.
                Program.RegisterUninstall(dir, false);
                using (var run = Registry.CurrentUser.OpenSubKey(RunKey)) Assert.Null(run.GetValue("MiveLor_restaurant"));
                Program.RegisterUninstall(dir, true);
                using (var key = Registry.CurrentUser.OpenSubKey(UninstallKey)) {
                    Assert.Equal("MiveLor Pro Restoran", key.GetValue("DisplayName"));
                    Assert.Equal(dir, key.GetValue("InstallLocation"));
                    Assert.Equal("\"" + Path.Combine(dir, "MiveLor_Restoran_Kaldir.exe") + "\" /S", key.GetValue("QuietUninstallString"));
                    Assert.Equal(115000, key.GetValue("EstimatedSize"));
                }
                using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
                    Assert.Equal("\"" + exe + "\" --background", run.GetValue("MiveLor_restaurant"));
            } finally { clear(); }
        }
    }
}
