/*
 * Runs the scale service in this process through ScaleServerRun and calls it over HTTP. Calls go
 * through the synchronous proxy, the async proxy in its Begin/End and Task forms, and the Client
 * helper. The tests check listing, reading, zeroing, rebooting, refreshing, error replies and
 * ScaleData serialization. The constructor adds two scales to a new data file, and each test
 * starts its own server on that file. A scale added while a server runs is not listed until
 * Refresh is called. The base class points Client at loopback and restores Client.Host and
 * Client.Port after each test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using RemObjects.SDK;
using Syderex.Module;
using Syderex.Module.Services;
using Syderex.Tests.Syderex;
using Xunit;

namespace Syderex.Tests.Scale {
    public class ScaleServiceTests : ClientRestoringTest {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own data file.
        /// </summary>
        readonly string dataFile = TestApp.NewDataFile();
        readonly Guid[] scales;

        public ScaleServiceTests() {
            // scales[0] is Scale 1 and scales[1] is Scale 2, matching the names in the readings
            // text.
            scales = ScaleServerRun.AddScales(dataFile, "Scale 1", "Scale 2");
        }

        static ScaleServerRun Serve(string dataFile, bool strictOrder = true) {
            // Each line maps a scale name to the weight string the server reports for it.
            return new ScaleServerRun(dataFile, "Scale 1=12000 kg\nScale 2=8500 kg\n", strictOrder);
        }

        [Fact]
        public void ProxyListsReadsZeroesRebootsAndRefreshes() {
            using (ScaleServerRun server = Serve(dataFile))
            using (var channel = new IpHttpClientChannel { TargetUrl = server.Url })
            using (var message = new BinMessage()) {
                // The proxy sends BinMessage requests over the HTTP channel to the server's /bin
                // URL.
                IScaleService service = CoScaleService.Create(message, channel);
                ScaleData[] all = service.GetScales();
                Assert.Equal(new[] { "Scale 1", "Scale 2" }, all.Select(s => s.Name).OrderBy(n => n));
                // Every listed scale has both ShowZero and ShowReboot set.
                Assert.All(all, s => Assert.True(s.ShowZero && s.ShowReboot));
                ScaleData second = service.GetScale(scales[1]);
                Assert.Equal(scales[1], second.Oid);
                Assert.Equal("8500 kg", second.Weight);

                // A wrong password returns false and leaves 12000 kg. The right password sets
                // Scale 1 to 0 kg and leaves Scale 2 at 8500 kg.
                Assert.False(service.ZeroScale(scales[0], "wrong"));
                Assert.Equal("12000 kg", service.GetScale(scales[0]).Weight);
                Assert.True(service.ZeroScale(scales[0], ScaleServerRun.Password));
                Assert.Equal("0 kg", service.GetScale(scales[0]).Weight);
                Assert.Equal("8500 kg", service.GetScale(scales[1]).Weight);
                Assert.True(service.Reboot(scales[1], ScaleServerRun.Password));
                Assert.False(service.Reboot(scales[1], "wrong"));

                // Scale 3 is added while the server runs. The list stays at 2 until Refresh, after
                // which Scale 3 reads 0 kg; the readings text has no line for it.
                Guid third = ScaleServerRun.AddScales(dataFile, "Scale 3")[0];
                Assert.Equal(2, service.GetScales().Length);
                service.Refresh();
                Assert.Equal("0 kg", service.GetScale(third).Weight);
                Assert.Equal(3, service.GetScales().Length);
            }
        }

        /// <summary>
        /// The Begin/End proxy built from a URL string invokes the callback and carries the state
        /// object. With null callback and state, calling End right after Begin gives the same
        /// results as the synchronous proxy.
        /// </summary>
        [Fact]
        public void AsyncProxyBeginEndFromUrlCallsBackWithTheReply() {
            using (ScaleServerRun server = Serve(dataFile)) {
                IScaleService_Async service = CoScaleServiceAsync.Create(server.Url);
                var called = new ManualResetEvent(false);
                IAsyncResult pending = service.BeginGetScales(result => called.Set(), "state");
                // Waits up to ten seconds for the callback before ending the call.
                Assert.True(called.WaitOne(10000));
                Assert.Equal("state", pending.AsyncState);
                Assert.Equal(2, service.EndGetScales(pending).Length);

                Assert.Equal("12000 kg", service.EndGetScale(service.BeginGetScale(scales[0], null, null)).Weight);
                Assert.False(service.EndZeroScale(service.BeginZeroScale(scales[0], "wrong", null, null)));
                Assert.True(service.EndZeroScale(service.BeginZeroScale(scales[0], ScaleServerRun.Password, null, null)));
                Assert.Equal("0 kg", service.EndGetScale(service.BeginGetScale(scales[0], null, null)).Weight);
                Assert.True(service.EndReboot(service.BeginReboot(scales[0], ScaleServerRun.Password, null, null)));
                ScaleServerRun.AddScales(dataFile, "Scale 3");
                service.EndRefresh(service.BeginRefresh(null, null));
                Assert.Equal(3, service.EndGetScales(service.BeginGetScales(null, null)).Length);
            }
        }

        /// <summary>
        /// The same sequence through the Task forms on a proxy built from a Uri, this time zeroing
        /// and rebooting Scale 2.
        /// </summary>
        [Fact]
        public async Task AsyncProxyTaskFormsFromUri() {
            using (ScaleServerRun server = Serve(dataFile)) {
                IScaleService_Async service = CoScaleServiceAsync.Create(new Uri(server.Url));
                Assert.Equal(2, (await service.GetScalesAsync()).Length);
                Assert.Equal("8500 kg", (await service.GetScaleAsync(scales[1])).Weight);
                Assert.False(await service.ZeroScaleAsync(scales[1], "wrong"));
                Assert.True(await service.ZeroScaleAsync(scales[1], ScaleServerRun.Password));
                Assert.Equal("0 kg", (await service.GetScaleAsync(scales[1])).Weight);
                Assert.True(await service.RebootAsync(scales[1], ScaleServerRun.Password));
                Assert.False(await service.RebootAsync(scales[1], "wrong"));
                ScaleServerRun.AddScales(dataFile, "Scale 3");
                await service.RefreshAsync();
                Assert.Equal(3, (await service.GetScalesAsync()).Length);
            }
        }

        /// <summary>
        /// An unknown Oid comes back as ServerException from the synchronous proxy and from both
        /// async forms. The server keeps answering afterwards.
        /// </summary>
        [Fact]
        public async Task UnknownScaleFailsFromDispatchAndFromTheAsyncRead() {
            using (ScaleServerRun server = Serve(dataFile)) {
                Guid unknown = Guid.NewGuid();
                IScaleService service = CoScaleService.Create(server.Url);
                // The message names the unknown Oid.
                Assert.Contains(unknown.ToString(), Assert.Throws<ServerException>(() => service.GetScale(unknown)).Message);
                Assert.Throws<ServerException>(() => service.ZeroScale(unknown, ScaleServerRun.Password));
                Assert.Equal(2, service.GetScales().Length);

                IScaleService_Async async = CoScaleServiceAsync.Create(server.Url);
                IAsyncResult pending = async.BeginReboot(unknown, ScaleServerRun.Password, null, null);
                // BeginReboot itself does not throw; the error surfaces from EndReboot.
                Assert.Throws<ServerException>(() => async.EndReboot(pending));
                await Assert.ThrowsAsync<ServerException>(() => async.GetScaleAsync(unknown));
                Assert.Equal("12000 kg", (await async.GetScaleAsync(scales[0])).Weight);
            }
        }

        /// <summary>
        /// Client.GetNet parses the number at the start of the weight string with a decimal point,
        /// even under de-DE, whose decimal separator is a comma. An unknown Oid gives
        /// InvalidOperationException.
        /// </summary>
        [Fact]
        public void ClientReadsTheLeadingNumberAndListsTheScales() {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try {
                using (ScaleServerRun server = new ScaleServerRun(dataFile, "Scale 1=12000 kg\nScale 2=8500.5 kg\n")) {
                    // Only the port is set here; the base class already points Host at loopback.
                    Client.Port = server.Port;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    Assert.Equal(12000, Client.GetNet(scales[0]));
                    Assert.Equal(8500.5, Client.GetNet(scales[1]));
                    Assert.Throws<InvalidOperationException>(() => Client.GetNet(Guid.NewGuid()));
                    Assert.Equal(new[] { "Scale 1", "Scale 2" }, Client.GetScales().Select(s => s.Name).OrderBy(n => n));
                }
            }
            finally {
                // Restored in finally so de-DE does not carry over to later code on this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// ScaleData survives a Serializer write and read with strict record order both on and off.
        /// The data includes non-ASCII text, a comma in the weight, an unset ShowZero and a null
        /// array element, and the server answers with either setting.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ScaleDataRoundTripsInBothFieldOrders(bool strictOrder) {
            var sent = new ScaleData { Oid = Guid.NewGuid(), Name = "Báscula 1", Description = "Entrée", Weight = "12,5 kg", ShowReboot = true };
            var stream = new MemoryStream();
            new Serializer(stream) { RecordStrictOrder = strictOrder }.Write("Result", new[] { sent, null }, typeof(ScaleData[]), StreamingFormat.Default);
            stream.Position = 0;
            var read = (ScaleData[])new Serializer(stream) { RecordStrictOrder = strictOrder }.Read("Result", typeof(ScaleData[]), StreamingFormat.Default);
            Assert.Null(read[1]);
            Assert.Equal(new object[] { sent.Oid, sent.Name, sent.Description, sent.Weight, true, false },
                new object[] { read[0].Oid, read[0].Name, read[0].Description, read[0].Weight, read[0].ShowReboot, read[0].ShowZero });

            // A server started with the same RecordStrictOrder setting still serves GetScale.
            using (ScaleServerRun server = Serve(dataFile, strictOrder))
                Assert.Equal("8500 kg", CoScaleService.Create(server.Url).GetScale(scales[1]).Weight);
        }
    }
}
