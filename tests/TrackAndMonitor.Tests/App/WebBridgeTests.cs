/*
 * Drives a separately started phone process through text commands and reads its output lines. The
 * tests check what the web page's jsBridge calls make the app do: dialer and e-mail, PDF download
 * and viewing, geolocation, QR code scanning, and the camera permission path. Every test starts
 * through StartOnMainPage, and Screen turns the phone's screen listing into lines. The WaitFor
 * patterns are anchored regular expressions, so literal brackets, parentheses and pipes are
 * escaped.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    /// <summary>The web page calls the app through jsBridge (the phone's "js" event) on a freshly started app.</summary>
    public class WebBridgeTests
    {
        /// <summary>A fresh app on MainPage, its start-up checks done and the battery exemption allowed.</summary>
        internal static PhoneProcess StartOnMainPage(string dataDir = null)
        {
            var phone = PhoneProcess.StartPhone(dataDir);
            // Picking the CSIT-LTE environment leads to MainPage, whose start-up checks ask for
            // the battery optimisation exemption. That request must be seen before Allow is
            // answered.
            phone.Send("tap CSIT-LTE");
            phone.WaitFor("REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
            phone.Send("answer Allow");
            return phone;
        }

        /// <summary>The texts of the screen now on the phone.</summary>
        internal static string[] Screen(PhoneProcess phone)
        {
            phone.Send("screen");
            phone.WaitFor("^screen: ");
            // The pause lets the indented lines after the screen header arrive. Unread lines are
            // then taken up to the first one that is not indented.
            Thread.Sleep(300);
            return phone.Unread().TakeWhile(line => line.StartsWith("  ")).ToArray();
        }

        [Fact]
        public void PhoneDialerAndEmailOpen()
        {
            using var phone = StartOnMainPage();
            phone.Send("js openPhoneDialer 0412345678");
            phone.WaitFor("^Dialer: 0412345678$");
            phone.Send("js sendEmail ops@example.com");
            phone.WaitFor("^E-mail composer: to ops@example.com$");
        }

        [Fact]
        public void PdfIsDownloadedAndShownInTheViewerOtherLinksOpenTheBrowser()
        {
            var dataDir = Directory.CreateTempSubdirectory("phone").FullName;
            var pdf = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34, 0x0A };
            var release = new ManualResetEventSlim();
            // Port 0 lets the system pick a free loopback port, which is read back from
            // LocalEndpoint to build the URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            var server = Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                using var stream = client.GetStream();
                // The server reads the request and then holds its answer until release is set, so
                // the download stays pending while the test looks at the screen.
                _ = stream.Read(new byte[4096], 0, 4096);
                release.Wait(TimeSpan.FromSeconds(30));
                // The answer carries the nine pdf bytes with a matching Content-Length and the
                // application/pdf type.
                stream.Write(System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/pdf\r\nContent-Length: {pdf.Length}\r\nConnection: close\r\n\r\n"));
                stream.Write(pdf);
            });
            try
            {
                using var phone = StartOnMainPage(dataDir);
                phone.Send($"js openPDFViewer {url}/docs/manual.pdf");
                Thread.Sleep(500);
                // While the download waits on the server, the screen must show both a spinner and
                // a blank view.
                Assert.Contains("  spinner", Screen(phone));
                Assert.Contains("  blank view", Screen(phone));
                release.Set();
                phone.WaitFor($"^Viewer \\(application/pdf\\): .*manual.pdf$");
                // Once the answer arrives, the viewer opens the file. The file must be saved byte
                // for byte under Download in the phone's data directory, and the spinner and blank
                // view must be gone.
                Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(dataDir, "Download", "manual.pdf")));
                Assert.DoesNotContain(Screen(phone), line => line == "  spinner" || line == "  blank view");

                // The same call with an .html link opens the browser instead.
                phone.Send($"js openPDFViewer {url}/docs/manual.html");
                phone.WaitFor($"^Browser: {url}/docs/manual.html$");
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GeoCoordinateIsPassedOnceAPositionIsKnown()
        {
            using var phone = StartOnMainPage();
            phone.Send("js getGeoCoordinate");
            // With no position known, no passGeoCoordinate may appear within 1.5 seconds. Once a
            // location is sent, the page receives it.
            Thread.Sleep(1500);
            Assert.DoesNotContain(phone.Unread(), line => line.Contains("passGeoCoordinate"));
            phone.Send("location -33.86 151.2");
            phone.WaitFor(@"^page runs: passGeoCoordinate\(-33.86,151.2\)$");
        }

        [Fact]
        public void ScanQRCodeOpensOneScanPageThatReturnsTheCode()
        {
            using var phone = StartOnMainPage();
            phone.Send("js scanQRCode");
            // Opening the scan page makes the app ask the page isSmbUser(). The help text is the
            // third screen line.
            phone.WaitFor(@"^page runs: isSmbUser\(\)$");
            Assert.Equal("  text: Scan the code on your device or packaging.", Screen(phone)[2]);
            // A second scanQRCode while the page is open must not open another one, so no further
            // isSmbUser() may appear.
            phone.Send("js scanQRCode");
            phone.Send("scan TRK-0042 QR_CODE");
            phone.WaitFor("^page runs: qrCodeScanOnSuccess\\(\"TRK-0042\"\\)$");
            phone.WaitFor(@"^page runs: qrCodeScanOnClose\(\)$");
            Assert.DoesNotContain(phone.Unread(), line => line.Contains("isSmbUser"));
            phone.Send("screen");
            phone.WaitFor("^screen: MainPage$");
        }

        [Fact]
        public void AScanThatFailsOnThePagesAnswerLetsTheNextOneOpen()
        {
            using var phone = StartOnMainPage();
            // The page's isSmbUser() answer is first set to maybe and then to false. After the
            // first scan, the next scanQRCode must still open the scan page.
            phone.Send("page isSmbUser() maybe");
            phone.Send("js scanQRCode");
            phone.WaitFor(@"^page runs: isSmbUser\(\)$");
            phone.Send("page isSmbUser() false");
            phone.Send("js scanQRCode");
            phone.Send("screen");
            phone.WaitFor("^screen: CodeScanPage$");
        }

        [Fact]
        public void ScanPageCancelAndHelpTellThePage()
        {
            using var phone = StartOnMainPage();
            phone.Send("js scanQRCode");
            phone.WaitFor(@"^page runs: isSmbUser\(\)$");
            Assert.Equal("  image: white_cross.png", Screen(phone)[0]);
            // The white cross closes the page and reports qrCodeScanOnClose(). The help link runs
            // showScanHelpScreen('True') and then closes.
            phone.Send("tap white_cross.png");
            phone.WaitFor(@"^page runs: qrCodeScanOnClose\(\)$");
            phone.Send("js scanQRCode");
            phone.WaitFor(@"^page runs: isSmbUser\(\)$");
            phone.Send("tap Tap for help scanning");
            phone.WaitFor(@"^page runs: showScanHelpScreen\('True'\)$");
            phone.WaitFor(@"^page runs: qrCodeScanOnClose\(\)$");
        }

        [Fact]
        public void ScanWithTheCameraDeniedShowsTheAlertAndOpensTheAppSettings()
        {
            using var phone = StartOnMainPage();
            // With the camera denied, the scan shows an alert whose Ok opens the app's settings.
            // Once permission is granted, the next scan opens the scan page.
            phone.Send("permission camera denied");
            phone.Send("js scanQRCode");
            phone.WaitFor("^permission dialog: android.permission.CAMERA -> denied$");
            phone.WaitFor(@"^alert: Camera Permissions Required \| Camera access is required to scan QR codes. \[Ok\]$");
            phone.Send("answer Ok");
            phone.WaitFor("^activity started: android.settings.APPLICATION_DETAILS_SETTINGS package:");
            phone.Send("permission camera granted");
            phone.Send("js scanQRCode");
            phone.Send("screen");
            phone.WaitFor("^screen: CodeScanPage$");
        }
    }
}
