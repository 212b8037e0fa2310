using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DevExpress.Xpo;
using RemObjects.SDK.Server;
using Syderex.Module.BusinessObjects;
using Syderex.Module.Services;

namespace Syderex.Tests.Scale {
    // The scale server stand-in run in this process as its Program.Main runs it: its ScaleService on the data file
    // and readings file, behind the HTTP server channel, on a free loopback port.
    sealed class ScaleServerRun : IDisposable {
        public const string Password = "secret";
        readonly IpHttpServerChannel channel;

        public ScaleServerRun(string dataFile, string readings, bool strictOrder = true, int port = 0) {
            Port = port == 0 ? FreePort() : port;
            ReadingsFile = Path.Combine(Path.GetTempPath(), "syderex-readings-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(ReadingsFile, readings);
            var service = new ScaleServer.ScaleService(ConnectionString(dataFile), new ScaleServer.Readings(ReadingsFile), Password);
            channel = new IpHttpServerChannel("127.0.0.1", Port, service.Handle) { RecordStrictOrder = strictOrder };
            channel.Open();
        }

        public int Port { get; }
        public string ReadingsFile { get; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/bin"; } }

        public void Dispose() {
            channel.Close();
            File.Delete(ReadingsFile);
        }

        public static int FreePort() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string ConnectionString(string dataFile) {
            return "XpoProvider=InMemoryDataStore;Data Source=" + dataFile;
        }

        // Adds ScaleDefinition records to the data file and gives back their Oids.
        public static Guid[] AddScales(string dataFile, params string[] names) {
            using (var unitOfWork = new UnitOfWork(XpoDefault.GetDataLayer(ConnectionString(dataFile), AutoCreateOption.DatabaseAndSchema))) {
                ScaleDefinition[] scales = names.Select(name => new ScaleDefinition(unitOfWork) { Name = name }).ToArray();
                unitOfWork.CommitChanges();
                return scales.Select(scale => scale.Oid).ToArray();
            }
        }
    }

    // Points Client at this machine's loopback (the tests set the port) and puts Client.Host and Client.Port back after each test.
    public abstract class ClientRestoringTest : IDisposable {
        readonly string host = Client.Host;
        readonly int port = Client.Port;

        protected ClientRestoringTest() {
            Client.Host = "127.0.0.1";
        }

        public void Dispose() {
            Client.Host = host;
            Client.Port = port;
        }
    }
}
