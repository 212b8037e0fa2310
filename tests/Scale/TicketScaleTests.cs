/*
 * Checks that choosing a scale on a Ticket copies its tare and tare date and reads the live gross
 * from the scale server through Client, with Net as gross minus tare. The tests run both with a
 * server answering and with none.
 */
using System;
using System.Net;
using DevExpress.ExpressApp;
using Syderex.Module.BusinessObjects;
using Syderex.Module.Services;
using Syderex.Tests.Syderex;
using Xunit;

namespace Syderex.Tests.Scale {
    public class TicketScaleTests : ClientRestoringTest {
        static readonly DateTime TareDate = new DateTime(2024, 5, 1, 8, 30, 0);

        /// <summary>
        /// Adds a scale with the given tare and the shared TareDate; the caller commits.
        /// </summary>
        static ScaleDefinition AddScale(IObjectSpace os, string name, double tare) {
            ScaleDefinition scale = os.CreateObject<ScaleDefinition>();
            scale.Name = name;
            scale.Tare = tare;
            scale.TareDate = TareDate;
            return scale;
        }

        [Fact]
        public void PickingAScaleFillsTareAndLiveGrossAndSavingGivesNet() {
            string dataFile = TestApp.NewDataFile();
            using (var application = TestApp.Start(dataFile, "Admin"))
            using (IObjectSpace os = application.CreateObjectSpace()) {
                ScaleDefinition first = AddScale(os, "Scale 1", 3000);
                ScaleDefinition second = AddScale(os, "Scale 2", 1000);
                os.CommitChanges();
                // The server uses the same data file as the application, so it sees the scales
                // committed above.
                using (var server = new ScaleServerRun(dataFile, "Scale 1=12000 kg\nScale 2=8500 kg\n")) {
                    Client.Port = server.Port;
                    Ticket ticket = os.CreateObject<Ticket>();
                    ticket.Scale = first;
                    Assert.Equal(3000, ticket.Tare);
                    Assert.Equal(TareDate, ticket.TareDate);
                    Assert.Equal(12000, ticket.Gross);
                    os.CommitChanges();
                    Assert.Equal(9000, ticket.Net);

                    Ticket other = os.CreateObject<Ticket>();
                    other.Scale = second;
                    Assert.Equal(8500, other.Gross);
                    Assert.Equal(7500, other.Net);
                }
            }
        }

        [Fact]
        public void WithoutAServerPickingAScaleFailsTheTicketSavesAndALaterServerIsReached() {
            string dataFile = TestApp.NewDataFile();
            using (var application = TestApp.Start(dataFile, "Admin"))
            using (IObjectSpace os = application.CreateObjectSpace()) {
                ScaleDefinition scale = AddScale(os, "Scale 1", 3000);
                os.CommitChanges();
                Client.Port = ScaleServerRun.FreePort();
                Ticket ticket = os.CreateObject<Ticket>();
                Assert.Contains("could not be read", Assert.Throws<InvalidOperationException>(() => ticket.Scale = scale).Message);
                Assert.Equal(0, ticket.Gross);
                Assert.Equal(3000, ticket.Tare);
                os.CommitChanges();
                Assert.Equal(3000, ticket.Net);
                Assert.Equal(1, ticket.Number);
                Assert.Throws<WebException>(() => Client.GetScales());
                // A server started later on that same port is reached by the next ticket without
                // resetting Client.
                using (new ScaleServerRun(dataFile, "Scale 1=12000 kg", port: Client.Port)) {
                    Ticket later = os.CreateObject<Ticket>();
                    later.Scale = scale;
                    Assert.Equal(12000, later.Gross);
                }
            }
        }
    }
}
