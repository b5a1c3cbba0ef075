/*
 * Checks that the closer, given the invalid port 0 and then a real port, sends its shutdown to the
 * real one, so the app listening there exits.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MiveLor.Tests
{
    public class CloserTests
    {
        [Fact]
        public void ClosesTheAppOnTheLastValidPort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the app
            // can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var app = Run.StandIn(port))
            using (var closer = Run.Mono("MiveLor_Restoran_Kapat.exe", "--port 0 --port " + port)) {
                try {
                    Assert.True(app.WaitForExit(15000), "the app was not shut down");
                    Assert.Equal("shutdown requested", app.StandardOutput.ReadLine());
                } finally {
                    // The closer's message box waits for a click.
                    if (!closer.HasExited) closer.Kill();
                }
            }
        }
    }
}
