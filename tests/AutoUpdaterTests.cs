/*
 * Checks that AutoUpdater.UpdateData asks the configured host for /DownloadData. It must then
 * write the file named in the response into the Data subfolder of References.DataDirectory, even
 * though that file did not exist before. A local HttpListener on a free loopback port sends the
 * response, and cleanup removes only what the test created.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ClientCard.Utils;
using Xunit;

namespace ClientCard.Tests
{
    public class AutoUpdaterTests
    {
        [Fact]
        public void DataUpdateWritesFileThatIsNotThereYet()
        {
            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // HttpListener can take the same port.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string host = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();

            // Настройки читаются один раз, при первом обращении к AutoUpdater.Instance
            string config = Path.Combine(Path.GetDirectoryName(typeof(AutoUpdater).Assembly.Location), "UpdateConfig.xml");
            // Written just before Instance is first touched and deleted right after, so the file
            // exists only for that one read.
            File.WriteAllText(config, "<UpdateConfig><Host>" + host + "</Host></UpdateConfig>");
            AutoUpdater updater = AutoUpdater.Instance;
            File.Delete(config);
            updater.UpdateId = Guid.NewGuid().ToString();

            string name = "update_" + Guid.NewGuid().ToString("N") + ".xml";
            byte[] content = Encoding.UTF8.GetBytes("<Schools />");
            var listener = new HttpListener();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            Task<string> served = listener.GetContextAsync().ContinueWith(t =>
            {
                using (var writer = new BinaryWriter(t.Result.Response.OutputStream))
                {
                    // Response body: entry count 1, then the file name as a length-prefixed
                    // string, the content length as a long, then the bytes.
                    writer.Write(1);
                    writer.Write(name);
                    writer.Write((long)content.Length);
                    writer.Write(content);
                }
                // Returns the requested path so the test can check which endpoint UpdateData
                // called.
                return t.Result.Request.Url.AbsolutePath;
            });

            // Remembered so cleanup deletes the data directory only when this test created it.
            bool dataDirectoryExisted = Directory.Exists(References.DataDirectory);
            string dataDir = Path.Combine(References.DataDirectory, "Data");
            Directory.CreateDirectory(dataDir);
            try
            {
                updater.UpdateData();

                // served.Result blocks until the request has been answered.
                Assert.Equal("/DownloadData", served.Result);
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(dataDir, name)));
            }
            finally
            {
                listener.Stop();
                File.Delete(Path.Combine(dataDir, name));
                if (!dataDirectoryExisted)
                {
                    Directory.Delete(References.DataDirectory, true);
                }
            }
        }
    }
}
