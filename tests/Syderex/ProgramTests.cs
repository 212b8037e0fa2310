/*
 * Runs the Syderex Windows Forms application end to end, mostly started through TestApp on a fresh
 * in-memory data file. It covers logon and the navigation tree, and database seeding that happens
 * once per file. It also covers ticket numbering and net weight, and a save that aborts when the
 * number sequence cannot be written. The last areas are the ticket list's date-range actions and
 * the keys and timestamps the base business objects set.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Localization;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using Syderex.Module.BusinessObjects;
using Xunit;

namespace Syderex.Tests.Syderex {
    public class ProgramTests {
        /// <summary>
        /// Looks up the localized text for a security exception id, so the logon assertions compare
        /// against whatever the current resources give.
        /// </summary>
        static string Message(SecurityExceptionId id) {
            return ExceptionLocalizerTemplate<SecurityExceptionResourceLocalizer, SecurityExceptionId>.GetExceptionMessage(id);
        }

        /// <summary>
        /// An empty user name and a wrong password each fail with their own message; Admin with an
        /// empty password succeeds. After that, the main window's Syderex navigation group must
        /// list exactly the four business classes, in this order.
        /// </summary>
        [Fact]
        public void LogonAdminReachesMainWindowOthersAreRefused() {
            using (var application = TestApp.Start()) {
                using (var logon = new LogonForm(application)) {
                    logon.UserName = "";
                    Assert.False(logon.TryLogon());
                    Assert.Equal(Message(SecurityExceptionId.UserNameIsEmpty), logon.ErrorMessage);
                    logon.UserName = "Admin";
                    logon.Password = "wrong";
                    Assert.False(logon.TryLogon());
                    Assert.Equal(Message(SecurityExceptionId.RetypeTheInformation), logon.ErrorMessage);
                    logon.Password = "";
                    Assert.True(logon.TryLogon());
                }
                Assert.Equal("Admin", SecuritySystem.CurrentUserName);
                using (MainForm main = application.CreateMainForm()) {
                    main.Show();
                    // Single throws if the Syderex group is missing or appears twice, so its
                    // uniqueness is checked too.
                    string[] items = main.Navigation.Nodes.Cast<System.Windows.Forms.TreeNode>().Single(n => n.Text == "Syderex")
                        .Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text).ToArray();
                    Assert.Equal(new[] { "Customer", "Product", "ScaleDefinition", "Ticket" }, items);
                }
            }
        }

        /// <summary>
        /// Starts the application twice on the same data file; the second start must find the same
        /// two users, two roles and single report. That shows the seeding adds no duplicates.
        /// User's only role, Default, carries four type permissions and one navigation permission.
        /// </summary>
        [Fact]
        public void DatabaseUpdateSeedsOnceOnTheSameDataFile() {
            string dataFile = TestApp.NewDataFile();
            for (int start = 0; start < 2; start++) {
                using (var application = TestApp.Start(dataFile))
                using (IObjectSpace os = ((INonsecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace()) {
                    // Sorting the names makes the check independent of storage order.
                    Assert.Equal(new[] { "Admin", "User" }, os.GetObjects<PermissionPolicyUser>().Select(u => u.UserName).OrderBy(n => n));
                    Assert.Equal(new[] { "Administrators", "Default" }, os.GetObjects<PermissionPolicyRole>().Select(r => r.Name).OrderBy(n => n));
                    Assert.Single(os.GetObjects<ReportDataV2>(), r => r.DisplayName == "Ticket Report");
                    Assert.Single(os.GetObjects<ReportDataV2>());
                    PermissionPolicyRole admin = os.FindObject<PermissionPolicyRole>(new BinaryOperator("Name", "Administrators"));
                    Assert.True(admin.IsAdministrative);
                    PermissionPolicyUser user = os.FindObject<PermissionPolicyUser>(new BinaryOperator("UserName", "User"));
                    PermissionPolicyRole role = Assert.Single(user.Roles.Cast<PermissionPolicyRole>());
                    Assert.Equal("Default", role.Name);
                    Assert.Equal(4, role.TypePermissions.Count);
                    Assert.Single(role.NavigationPermissions);
                }
            }
        }

        /// <summary>
        /// Numbers are assigned at commit: the first saved ticket gets 1, the next 2, and saving
        /// again keeps 1. A ticket not yet saved reads 0. Net is the distance between Gross and
        /// Tare: 12000 and 15000 give 3000, then 16000 and 15000 give 1000.
        /// </summary>
        [Fact]
        public void TicketsAreNumberedAndNetIsTheDifference() {
            using (var application = TestApp.Start(userName: "Admin"))
            using (IObjectSpace os = application.CreateObjectSpace()) {
                Ticket first = os.CreateObject<Ticket>();
                // Time is filled in when the ticket is created, before any commit.
                Assert.True((DateTime.Now - first.Time).TotalSeconds < 10);
                first.Gross = 12000;
                first.Tare = 15000;
                os.CommitChanges();
                Ticket second = os.CreateObject<Ticket>();
                os.CommitChanges();
                Assert.Equal(1, first.Number);
                Assert.Equal(2, second.Number);
                Assert.Equal(3000, first.Net);
                first.Gross = 16000;
                os.CommitChanges();
                Assert.Equal(1, first.Number);
                Assert.Equal(1000, first.Net);
                Assert.Equal(0, os.CreateObject<Ticket>().Number);
            }
        }

        [Fact]
        public void SequenceFailureAbortsTheSave() {
            // The data file's folder is a plain file, so the sequence's own commit cannot be written.
            string blocker = System.IO.Path.GetTempFileName();
            string unwritable = System.IO.Path.Combine(blocker, "data.xml");
            // A bare data layer without the application, so only the Ticket's own save logic and
            // its sequence are involved.
            IDataLayer dataLayer = XpoDefault.GetDataLayer("XpoProvider=InMemoryDataStore;Data Source=" + unwritable, AutoCreateOption.DatabaseAndSchema);
            using (UnitOfWork uow = new UnitOfWork(dataLayer)) {
                Ticket ticket = new Ticket(uow);
                // The failure surfaces as UserFriendlyException and leaves the ticket new and
                // still unnumbered.
                Assert.Throws<UserFriendlyException>(() => uow.CommitChanges());
                Assert.True(uow.IsNewObject(ticket));
                Assert.Equal(0, ticket.Number);
            }
        }

        /// <summary>
        /// Seeds five tickets around today: yesterday at 23:59 (23.99 hours), today at midnight,
        /// today at 23:59, tomorrow and the day after. Both actions start at today and the range
        /// covers the whole To day, so only today's two tickets show.
        /// </summary>
        [Fact]
        public void DateRangeFiltersTheTicketList() {
            using (var application = TestApp.Start(userName: "Admin")) {
                DateTime today = DateTime.Today;
                using (IObjectSpace os = application.CreateObjectSpace()) {
                    foreach (DateTime time in new[] { today.AddDays(-1).AddHours(23.99), today, today.AddHours(23.99), today.AddDays(1), today.AddDays(2) }) {
                        os.CreateObject<Ticket>().Time = time;
                    }
                    os.CommitChanges();
                }
                using (MainForm main = application.CreateMainForm()) {
                    main.Show();
                    ListView list = main.ShowNavigationItem("Ticket");
                    var from = (ParametrizedAction)main.FindAction("TicketFromDateAction");
                    // The To Date action is found by its id; the caption check below confirms it
                    // is the To Date one.
                    var to = (ParametrizedAction)main.FindAction("5532c468-a7a6-4ecf-980c-a1df67a6063f");
                    Func<DateTime[]> times = () => list.CollectionSource.List.Cast<Ticket>().Select(t => t.Time).OrderBy(t => t).ToArray();
                    Assert.Equal("From Date", from.Caption);
                    Assert.Equal("To Date", to.Caption);
                    Assert.Equal(today, from.Value);
                    Assert.Equal(today, to.Value);
                    Assert.Equal(new[] { today, today.AddHours(23.99) }, times());
                    // Moving From past To drags To along. With From set to tomorrow, To becomes
                    // tomorrow and only tomorrow's ticket remains.
                    from.DoExecute(today.AddDays(1));
                    Assert.Equal(today.AddDays(1), to.Value);
                    Assert.Equal(new[] { today.AddDays(1) }, times());
                    to.DoExecute(today.AddDays(2));
                    Assert.Equal(new[] { today.AddDays(1), today.AddDays(2) }, times());
                    // Moving To before From pulls From back to yesterday, leaving only yesterday's
                    // 23:59 ticket in range.
                    to.DoExecute(today.AddDays(-1));
                    Assert.Equal(today.AddDays(-1), from.Value);
                    Assert.Equal(new[] { today.AddDays(-1).AddHours(23.99) }, times());
                    to.DoExecute(today);
                    from.DoExecute(today);
                }
            }
        }

        /// <summary>
        /// A new Customer gets Created at once but an empty Oid until commit, which then assigns
        /// one. A Product whose Oid was preset keeps that Oid. DateModified stays default through
        /// the first commit and is set by a later commit that changes Name. A RelayObject built
        /// directly on the session is active and has a key without any commit.
        /// </summary>
        [Fact]
        public void SyderexObjectAndRelayObjectKeysAndStamps() {
            using (var application = TestApp.Start(userName: "Admin"))
            using (IObjectSpace os = application.CreateObjectSpace()) {
                Customer customer = os.CreateObject<Customer>();
                Assert.True((DateTime.Now - customer.Created).TotalSeconds < 10);
                Assert.Equal(Guid.Empty, customer.Oid);
                Product product = os.CreateObject<Product>();
                Guid preset = Guid.NewGuid();
                product.Oid = preset;
                os.CommitChanges();
                Assert.NotEqual(Guid.Empty, customer.Oid);
                Assert.Equal(preset, product.Oid);
                Assert.Equal(default(DateTime), customer.DateModified);
                customer.Name = "Acme";
                os.CommitChanges();
                Assert.True((DateTime.Now - customer.DateModified).TotalSeconds < 10);
                // RelayObject is built on the XPO Session, reached by casting the object space to
                // XPObjectSpace.
                var relay = new RelayObject(((DevExpress.ExpressApp.Xpo.XPObjectSpace)os).Session);
                Assert.True(relay.IsActive);
                Assert.NotEqual(Guid.Empty, relay.Oid);
            }
        }
    }
}
