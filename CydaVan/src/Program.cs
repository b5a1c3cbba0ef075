/*
 * Sends an empty POST to a shutdown endpoint on this machine, on a port taken from an optional
 * "--port" argument, and shows the result in a message box; any request failure is reported as the
 * server already being closed.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace CydaVan
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            int port = 3000;
            for (int i = 0; i < args.Length; i++) {
                int p;
                // A "--port" with a missing, non-numeric or non-positive value is ignored, and if
                // the flag repeats the last valid one wins, so "--port 0 --port 8080" gives 8080.
                if (args[i] == "--port" && (i + 1) < args.Length && int.TryParse(args[i + 1], out p) && p > 0) port = p;
            }
            try {
                var req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/api/shutdown");
                req.Method = "POST";
                req.ContentLength = 0;
                // The timeout is in milliseconds, so a server that never answers lands in the
                // catch after three seconds.
                req.Timeout = 3000;
                // GetResponse throws on an error status as well as on network failure, so the next
                // line runs only after a success reply.
                using (req.GetResponse()) { }
                MessageBox.Show("MiveLor Pro Restoran güvenli şekilde kapatıldı.", "MiveLor Pro Restoran", MessageBoxButtons.OK, MessageBoxIcon.Information);
            } catch {
                MessageBox.Show("MiveLor Pro Restoran zaten kapalı görünüyor.", "MiveLor Pro Restoran", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
