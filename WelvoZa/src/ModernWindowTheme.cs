/*
 * Windows look-and-feel helpers for the installer: DPI awareness, a dark title bar and the
 * sidebar logo. The Windows calls fail quietly where user32 or dwmapi is not there, so
 * the installer still runs, only without the effect.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WelvoZa {
    internal static class ModernWindowTheme {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        // DWMWA_USE_IMMERSIVE_DARK_MODE on Windows 10 20H1 and later.
        private const int DarkModeAttribute = 20;

        public static void EnableDpiAwareness() {
            try { SetProcessDPIAware(); } catch { }
        }

        public static void ApplyDarkTitleBar(Form form) {
            try {
                int on = 1;
                DwmSetWindowAttribute(form.Handle, DarkModeAttribute, ref on, sizeof(int));
            } catch { }
        }

        /// <summary>
        /// Returns a copy of the embedded logo, so the resource stream can be closed, or null when
        /// the resource is missing or unreadable.
        /// </summary>
        public static Image LoadEmbeddedLogo() {
            try {
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.png")) {
                    if (s == null) return null;
                    using (Image img = Image.FromStream(s)) return new Bitmap(img);
                }
            } catch { return null; }
        }
    }
}
