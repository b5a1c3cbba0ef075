/*
 * Installs or upgrades the application in one folder, either silently or by handing off to a
 * wizard form. The silent run goes through three steps in order: stop whatever is running from the
 * folder, unpack the embedded zip over it, then (unless /NOREG) add shortcuts and a per-user
 * uninstall entry. The public helpers take only a target folder, so the wizard can call the same
 * steps. Every step except extraction swallows its own errors, so only extraction failures end the
 * silent run with exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WelvoZa {
    internal static class Program {
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Matching ignores case and accepts either slash, so "Public\Uploads\a.png" becomes
        /// "public/uploads/a.png" and matches. The bare "public/uploads/" folder itself does not
        /// match, because the length check demands at least one more character.
        /// </summary>
        public static bool IsProtectedUserData(string relPath) {
            string lower = relPath.Replace('\\', '/').ToLowerInvariant();
            if (lower == "mivelor.sqlite" || lower == "mivelor.sqlite-wal" || lower == "mivelor.sqlite-shm" || lower == "mivelor.sqlite-journal") return true;
            if (lower.StartsWith("public/uploads/") && lower.Length > "public/uploads/".Length) return true;
            return false;
        }

        public static void StopRunningApp(string targetDir) {
            try {
                // The first attempt is a polite shutdown request to the local server with a
                // one-second timeout. Any failure, such as nothing listening, is ignored so that
                // the process kills below still run.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:3000/api/shutdown");
                request.Method = "POST";
                request.ContentLength = 0;
                request.Timeout = 1000;
                using (request.GetResponse()) { }
                Thread.Sleep(500);
            } catch { }

            try {
                string dir = Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar).ToLowerInvariant() + Path.DirectorySeparatorChar;
                string exeName = Path.GetFileNameWithoutExtension("MiveLor_Restoran.exe");
                // Main app processes are matched by name alone, wherever they run from. Each one
                // gets a window-close request and 1.2 s to exit before it is killed.
                foreach (Process p in Process.GetProcessesByName(exeName)) {
                    try { p.CloseMainWindow(); if (!p.WaitForExit(1200)) p.Kill(); } catch { }
                }
                foreach (Process p in Process.GetProcessesByName("node")) {
                    try {
                        // Reading MainModule can throw for processes this installer may not
                        // inspect. The per-process catch skips only that process, so only node and
                        // cloudflared copies whose executable sits under the target folder are
                        // touched.
                        string imgPath = p.MainModule != null ? p.MainModule.FileName : "";
                        if (!string.IsNullOrEmpty(imgPath) && Path.GetFullPath(imgPath).ToLowerInvariant().StartsWith(dir)) { if (!p.WaitForExit(1000)) p.Kill(); }
                    } catch { }
                }
                foreach (Process p in Process.GetProcessesByName("cloudflared")) {
                    try {
                        string imgPath = p.MainModule != null ? p.MainModule.FileName : "";
                        // cloudflared is killed at once and then awaited, while node gets a
                        // one-second grace period before a kill.
                        if (!string.IsNullOrEmpty(imgPath) && Path.GetFullPath(imgPath).ToLowerInvariant().StartsWith(dir)) { p.Kill(); p.WaitForExit(1000); }
                    } catch { }
                }
                Thread.Sleep(250);
            } catch { }
        }

        public static void ExtractPayload(string targetDir, Action<int, string> onProgress) {
            Directory.CreateDirectory(targetDir);
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resName = "payload.zip";
            using (Stream resStream = assembly.GetManifestResourceStream(resName)) {
                if (resStream == null) throw new Exception("Kurulum paketi (payload.zip) bulunamadı.");
                using (ZipArchive archive = new ZipArchive(resStream, ZipArchiveMode.Read)) {
                    // Math.Max keeps the divisor at least 1 so an empty archive cannot divide by
                    // zero.
                    int total = Math.Max(1, archive.Entries.Count);
                    int idx = 0;
                    foreach (ZipArchiveEntry entry in archive.Entries) {
                        idx++;
                        string relPath = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                        string destPath = Path.Combine(targetDir, relPath);
                        // Zip directory entries have an empty Name, so they only create folders
                        // and never report progress.
                        if (string.IsNullOrEmpty(entry.Name)) {
                            Directory.CreateDirectory(destPath);
                        } else {
                            string dir = Path.GetDirectoryName(destPath);
                            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                            // An existing database or upload file is kept, but on a fresh folder
                            // these files are still written from the package. A skipped entry also
                            // skips its progress report, even when it falls on a tenth entry.
                            if (File.Exists(destPath) && IsProtectedUserData(entry.FullName)) continue;
                            entry.ExtractToFile(destPath, true);
                            if (onProgress != null && (idx % 10 == 0 || idx == total)) {
                                // Extraction fills 0–92 % of the bar, leaving the rest for later
                                // steps. With 200 entries, entry 50 gives 50*92/200 = 23. The long
                                // cast keeps idx*92 from overflowing.
                                int pct = (int)((long)idx * 92 / total);
                                onProgress(pct, "Dosyalar kopyalanıyor... (" + idx + "/" + total + ")");
                            }
                        }
                    }
                }
            }
            // The products upload folder is created even if the package contains no such entry,
            // and an existing one is left as is.
            Directory.CreateDirectory(Path.Combine(targetDir, "public", "uploads", "products"));
        }

        public static void CreateShortcuts(string targetDir, bool desktop, bool startMenu) {
            try {
                // WScript.Shell is bound late through COM. If it is not registered, no shortcuts
                // are made and no error is raised.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null) return;
                object shell = Activator.CreateInstance(shellType);
                string iconPath = Path.Combine(targetDir, "mivelor_icon_v6.ico");
                // The icon falls back to app.ico. MakeLnk sets no icon if neither file exists.
                if (!File.Exists(iconPath)) iconPath = Path.Combine(targetDir, "app.ico");
                string targetExe = Path.Combine(targetDir, "MiveLor_Restoran.exe");
                string stopExe = Path.Combine(targetDir, "MiveLor_Restoran_Kapat.exe");
                string uninstExe = Path.Combine(targetDir, "MiveLor_Restoran_Kaldir.exe");
                if (desktop) {
                    string deskDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    MakeLnk(shell, shellType, Path.Combine(deskDir, "MiveLor Pro Restoran.lnk"), targetExe, targetDir, "MiveLor Pro Restoran (restaurant)", iconPath);
                }
                if (startMenu) {
                    string smDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "MiveLor Pro Restoran");
                    Directory.CreateDirectory(smDir);
                    MakeLnk(shell, shellType, Path.Combine(smDir, "MiveLor Pro Restoran.lnk"), targetExe, targetDir, "MiveLor Pro Restoran", iconPath);
                    MakeLnk(shell, shellType, Path.Combine(smDir, "MiveLor Pro Restoran Kapat.lnk"), stopExe, targetDir, "MiveLor Pro Restoran Kapat", iconPath);
                    MakeLnk(shell, shellType, Path.Combine(smDir, "MiveLor Pro Restoran Kaldır.lnk"), uninstExe, targetDir, "MiveLor Pro Restoran Kaldır", iconPath);
                }
                // The shell is told something changed so new shortcuts show up without a refresh.
                // A failure here is ignored.
                try { SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero); } catch { }
            } catch { }
        }

        public static void RegisterUninstall(string targetDir, bool autoStart) {
            try {
                // The entry goes under HKEY_CURRENT_USER, so it applies to the current user only.
                // Repeated runs overwrite the same values.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\MiveLor_restaurant")) {
                    if (key != null) {
                        key.SetValue("DisplayName", "MiveLor Pro Restoran");
                        key.SetValue("Publisher", "MiveLor Pro");
                        key.SetValue("DisplayVersion", "2.12.0");
                        key.SetValue("InstallLocation", targetDir);
                        key.SetValue("DisplayIcon", Path.Combine(targetDir, "mivelor_icon_v6.ico"));
                        // Quoting the path keeps spaces in the install folder from splitting the
                        // command. The quiet variant adds /S.
                        key.SetValue("UninstallString", "\"" + Path.Combine(targetDir, "MiveLor_Restoran_Kaldir.exe") + "\"");
                        key.SetValue("QuietUninstallString", "\"" + Path.Combine(targetDir, "MiveLor_Restoran_Kaldir.exe") + "\" /S");
                        // Windows reads EstimatedSize in kilobytes.
                        key.SetValue("EstimatedSize", 115000, RegistryValueKind.DWord);
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    }
                }
                if (autoStart) {
                    using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run")) {
                        // Autostart passes --background to the app. The silent install never turns
                        // this on.
                        if (runKey != null) runKey.SetValue("MiveLor_restaurant", "\"" + Path.Combine(targetDir, "MiveLor_Restoran.exe") + "\" --background");
                    }
                }
            } catch { }
        }

        private static void MakeLnk(object shell, Type shellType, string lnkPath, string targetExe, string workDir, string desc, string iconPath) {
            // CreateShortcut only builds the object in memory; nothing is written until Save runs
            // at the end, and Save overwrites any existing .lnk at that path.
            object sc = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnkPath });
            Type scType = sc.GetType();
            scType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { targetExe });
            scType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { workDir });
            scType.InvokeMember("Description", BindingFlags.SetProperty, null, sc, new object[] { desc });
            // ",0" selects the first icon inside the .ico file.
            if (File.Exists(iconPath)) scType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, sc, new object[] { iconPath + ",0" });
            scType.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
        }

        [STAThread]
        static int Main(string[] args) {
            ModernWindowTheme.EnableDpiAwareness();
            bool silent = false;
            bool noReg = false;
            string defaultDir = Path.Combine(@"C:\MiveLor", "MiveLor_Restoran");
            // Later arguments override earlier ones. "/D=\"C:\Apps\X\"" yields C:\Apps\X after
            // trimming spaces and then quotes.
            foreach (var arg in args) {
                string a = arg ?? "";
                if (a.Equals("/S", StringComparison.OrdinalIgnoreCase) || a.Equals("--silent", StringComparison.OrdinalIgnoreCase)) silent = true;
                else if (a.Equals("/NOREG", StringComparison.OrdinalIgnoreCase)) noReg = true;
                else if (a.StartsWith("/D=", StringComparison.OrdinalIgnoreCase)) defaultDir = a.Substring(3).Trim().Trim('"');
            }
            if (silent) {
                try {
                    StopRunningApp(defaultDir);
                    ExtractPayload(defaultDir, null);
                    if (!noReg) {
                        CreateShortcuts(defaultDir, true, true);
                        RegisterUninstall(defaultDir, false);
                    }
                    // Silent mode reports its result only through the exit code and stderr: 0 on
                    // success, 1 with the exception message when stopping or extracting throws.
                    return 0;
                } catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 1; }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The wizard receives the chosen folder as its default. This path always returns 0,
            // whatever happens inside the form.
            Application.Run(new SetupWizardForm(defaultDir));
            return 0;
        }
    }
}
