/*
 * Runs the example's middle-tier server as a separate process and drives it over WCF.
 * MiddleTierServer starts the server on two distinct free ports around a fresh data file. xUnit
 * shares that one process among all tests of MiddleTierTests, so the data file and the users in it
 * carry over from test to test. The tests log on through a stateful client, which may be wrapped
 * by CountingServerSecurity to count permission queries, or they name their user on each call
 * through the stateless clients. OpenDataFile reaches the data file directly, to seed records or
 * to check what the server stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.ClientServer.Wcf;
using DevExpress.ExpressApp.Security.Xpo.Adapters;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using MiddleTierExample;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Scale;
using Syderex.Tests.Syderex;
using Xunit;

namespace Syderex.Tests.SecurityXpo {
    // The example's servers in a process of their own (as "MiddleTierExample server" runs them) on free loopback ports, around a new data file.
    public sealed class MiddleTierServer : IDisposable {
        readonly Process process;
        public MiddleTierServer() {
            DataFile = TestApp.NewDataFile();
            Port = ScaleServerRun.FreePort();
            // Two separate draws can return the same number, so the loop draws again until the
            // ports differ.
            do StatelessPort = ScaleServerRun.FreePort(); while (StatelessPort == Port);
            // CodeBase is a URI and LocalPath turns it into a file path; the data file is quoted
            // so that a path with spaces stays one argument.
            string exe = new Uri(typeof(Server).Assembly.CodeBase).LocalPath, arguments = "server \"" + DataFile + "\" " + Port + " " + StatelessPort;
            // On Mono the assembly is launched through the mono runtime with its path as the first
            // argument; elsewhere it is started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Redirecting the standard streams requires shell execution to be off.
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments) {
                UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe), RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // Blocks until the server prints its first line. Anything other than "ready",
            // including null when the process ends without output, is reported together with
            // everything written to standard error.
            string line = process.StandardOutput.ReadLine();
            if (line != "ready") throw new InvalidOperationException("The middle-tier server did not start: " + line + process.StandardError.ReadToEnd());
        }
        public string DataFile { get; }
        public int Port { get; }
        public int StatelessPort { get; }
        /// <summary>
        /// Opens the data file without the server or any security, so tests can seed records and
        /// check what a commit stored.
        /// </summary>
        public UnitOfWork OpenDataFile() {
            return new UnitOfWork(XpoDefault.GetDataLayer(DevExpress.Xpo.DB.InMemoryDataStore.GetConnectionString(DataFile), AutoCreateOption.DatabaseAndSchema));
        }
        public void Dispose() {
            // Standard input is closed first, and the process then gets 10000 ms to exit before it
            // is killed; the data file is deleted only after that.
            process.StandardInput.Close();
            if (!process.WaitForExit(10000)) process.Kill();
            File.Delete(DataFile);
        }
    }

    // Passes the client's security calls on to the server and counts the permission queries.
    class CountingServerSecurity : IMiddleTierServerSecurity {
        readonly IMiddleTierServerSecurity server;
        public CountingServerSecurity(IMiddleTierServerSecurity server) { this.server = server; }
        public int IsGrantedCalls { get; private set; }
        public void Logon() { server.Logon(); }
        public void Logoff() { server.Logoff(); }
        /// <summary>
        /// Both IsGranted overloads add one per call, so a batch of requests counts once; every
        /// other member is forwarded unchanged.
        /// </summary>
        public bool IsGranted(IPermissionRequest request) { IsGrantedCalls++; return server.IsGranted(request); }
        public IList<bool> IsGranted(IList<IPermissionRequest> requests) { IsGrantedCalls++; return server.IsGranted(requests); }
        public object GetUserId() { return server.GetUserId(); }
        public string GetUserName() { return server.GetUserName(); }
        public SecurityStrategyServerInfo GetSecurityStrategyInfo() { return server.GetSecurityStrategyInfo(); }
        public IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions() { return server.GetSecurityPermissions(); }
        public void Dispose() { server.Dispose(); }
    }

    // The middle tier over WCF: the example's client against its servers, with the server's permissions in force.
    public class MiddleTierTests : IClassFixture<MiddleTierServer> {
        /// <summary>
        /// xUnit builds one MiddleTierServer for the whole class and passes the same instance to
        /// each test.
        /// </summary>
        readonly MiddleTierServer server;
        public MiddleTierTests(MiddleTierServer server) { this.server = server; }

        [Fact]
        public void ClientLogsOnThroughTheServerWhichKeepsItsPermissions() {
            WcfSecuredClient client = Program.CreateWcfClient(server.Port);
            var counting = new CountingServerSecurity(client);
            // The client is passed once as itself and once inside the counting wrapper, so queries
            // routed through the second argument are counted.
            XafApplication application = Program.CreateClient(client, counting);
            // A wrong password comes back from the server as a WCF fault.
            Assert.Throws<FaultException<ExceptionDetail>>(() => application.Logon(new AuthenticationStandardLogonParameters("User", "wrong")));
            application.Logon(new AuthenticationStandardLogonParameters("User", ""));
            Assert.Equal("User", SecuritySystem.CurrentUserName);
            IObjectSpace os = application.CreateObjectSpace();
            Assert.Equal(SecuritySystemMode.ClientServerCachedRequest, new AdapterFacade(XPOSecurityAdapterHelper.GetXpoCachedRequestSecurityAdapters()).GetSecuritySystemMode(os));
            // The secured client sees only its own user record and no roles at all.
            PermissionPolicyUser user = os.GetObjects<PermissionPolicyUser>().Single();
            Assert.Equal("User", user.UserName);
            Assert.Empty(os.GetObjects<PermissionPolicyRole>());

            // The four checks below are expected to add only one counted query in total, so the
            // others are answered without a further counted query.
            int calls = counting.IsGrantedCalls;
            Assert.True(SecuritySystem.IsGranted(new PermissionRequest(os, typeof(PermissionPolicyUser), SecurityOperations.Write, user, "ChangePasswordOnFirstLogon")));
            Assert.False(SecuritySystem.IsGranted(new PermissionRequest(os, typeof(PermissionPolicyUser), SecurityOperations.Write, user, "UserName")));
            IObjectSpace other = application.CreateObjectSpace();
            var customer = other.CreateObject<Customer>();
            Assert.False(SecuritySystem.IsGranted(new PermissionRequest(other, typeof(Customer), SecurityOperations.Write, customer, "Name")));
            Assert.False(SecuritySystem.IsGranted(new PermissionRequest(other, typeof(Customer), SecurityOperations.Read, customer, "Name")));
            Assert.Equal(calls + 1, counting.IsGrantedCalls);
            customer.Name = "New";
            // The change is accepted locally; the commit is refused by the server, which answers
            // with a fault.
            Assert.Throws<FaultException<ExceptionDetail>>(() => other.CommitChanges());

            // ChangePasswordOnFirstLogon is writable for User, so this commit succeeds, while the
            // rename below is refused with a fault that names the member.
            user.ChangePasswordOnFirstLogon = true;
            os.CommitChanges();
            user.UserName = "Other";
            Assert.Contains("UserName", Assert.Throws<FaultException<ExceptionDetail>>(() => os.CommitChanges()).Message);
            // Reading the file past the server shows that the first commit was stored. The lookup
            // still uses the old name, so it only succeeds if the refused rename was not stored.
            Assert.True(server.OpenDataFile().FindObject<PermissionPolicyUser>(new BinaryOperator("UserName", "User")).ChangePasswordOnFirstLogon);
            application.LogOff();
            application.Logon(new AuthenticationStandardLogonParameters("User", ""));
            Assert.Single(application.CreateObjectSpace().GetObjects<PermissionPolicyUser>());
            application.LogOff();
            client.Dispose();
        }

        [Fact]
        public void ClientThatNeverLogsOnReadsNothingAndMayNotCommit() {
            WcfSecuredClient client = Program.CreateWcfClient(server.Port);
            // Before any logon the server reports that logon parameters are needed; the client
            // then serves as both arguments without ever logging on.
            Assert.True(client.GetSecurityStrategyInfo().NeedLogonParameters);
            IObjectSpace os = Program.CreateClient(client, client).CreateObjectSpace();
            Assert.Empty(os.GetObjects<PermissionPolicyUser>());
            Assert.Empty(os.GetObjects<PermissionPolicyRole>());
            os.CreateObject<Customer>().Name = "Anonymous";
            Assert.Throws<FaultException<ExceptionDetail>>(() => os.CommitChanges());
            client.Dispose();
        }

        [Fact]
        public void ServerRefusesACommitWhenTheObjectsPermissionsChangedSinceItWasLoaded() {
            // Seeds the data file directly with three things. An Editors role may read any
            // Customer but write only the one named 'Mine'. A user Editor with an empty password
            // holds that role. The data file also gets that single customer.
            using (UnitOfWork data = server.OpenDataFile()) {
                var role = new PermissionPolicyRole(data) { Name = "Editors" };
                role.AddTypePermission<Customer>(SecurityOperations.Read, SecurityPermissionState.Allow);
                role.AddObjectPermission<Customer>(SecurityOperations.Write, "[Name] = 'Mine'", SecurityPermissionState.Allow);
                var editor = new PermissionPolicyUser(data) { UserName = "Editor" };
                editor.SetPassword("");
                editor.Roles.Add(role);
                new Customer(data) { Name = "Mine" };
                data.CommitChanges();
            }
            WcfSecuredClient client = Program.CreateWcfClient(server.Port);
            XafApplication application = Program.CreateClient(client, client);
            application.Logon(new AuthenticationStandardLogonParameters("Editor", ""));
            IObjectSpace os = application.CreateObjectSpace();
            Customer customer = os.GetObjects<Customer>().Single();
            // At load time the customer still matches [Name] = 'Mine', so Write is granted.
            Assert.True(SecuritySystem.IsGranted(new PermissionRequest(os, typeof(Customer), SecurityOperations.Write, customer, null)));
            using (UnitOfWork data = server.OpenDataFile()) {
                // Once renamed behind the client's back, the stored customer no longer matches the
                // write criterion. The server is expected to judge the commit by this stored
                // state, not by what the client saw at load.
                data.FindObject<Customer>(new BinaryOperator("Name", "Mine")).Name = "Theirs";
                data.CommitChanges();
            }
            customer.Name = "Mine again";
            Assert.Contains("permissions are updated", Assert.Throws<FaultException<ExceptionDetail>>(() => os.CommitChanges()).Message);
            application.LogOff();
            client.Dispose();
        }

        [Fact]
        public void StatelessClientsNameTheirUserOnEveryCall() {
            // Each ClientInfo carries two fresh GUIDs and its credentials, and every stateless
            // call takes one as its first argument to name its user.
            var user = new ClientInfo(Guid.NewGuid(), Guid.NewGuid(), new AuthenticationStandardLogonParameters("User", ""));
            var admin = new ClientInfo(Guid.NewGuid(), Guid.NewGuid(), new AuthenticationStandardLogonParameters("Admin", ""));
            var readRoles = new SerializablePermissionRequest(typeof(PermissionPolicyRole), null, null, SecurityOperations.Read);
            var users = new[] { new ObjectStubsQuery { ClassName = typeof(PermissionPolicyUser).FullName } };
            using (WcfSecuredDataServerClient client = Program.CreateStatelessClient(server.StatelessPort)) {
                IServerSecurity security = client;
                // Only User is logged on explicitly; the calls for Admin below rely on the
                // credentials that its ClientInfo carries.
                security.Logon(user);
                Assert.Equal("User", security.GetUserName(user));
                Assert.Equal(typeof(PermissionPolicyUser), security.GetUserType(user));
                Assert.Equal(new[] { false, true }, new[] { security.IsGranted(user, readRoles), security.IsGranted(admin, readRoles) });
                // The same query is filtered by each caller's permissions: User's returns one user
                // stub, Admin's returns two.
                Assert.Single(client.LoadObjects(user, new XPDictionaryStub(), users).Result[0].Items);
                Assert.Equal(2, client.LoadObjects(admin, new XPDictionaryStub(), users).Result[0].Items.Count);
            }
            using (WcfSecuredDataServerClient2 client = Program.CreateStatelessClient2(server.StatelessPort)) {
                // This client also carries a state dictionary. After the two calls below, the test
                // expects a "Calls" entry of 2 and the client's own "Mine" entry unchanged.
                var state = new Dictionary<string, object> { { "Mine", "kept" } };
                XPObjectStub own = client.LoadObjects(user, state, new XPDictionaryStub(), users).Result[0].Items.Single();
                var byKey = new GetObjectStubsByKeyQuery { ClassName = own.ClassName, Keys = new[] { own.Key } };
                Assert.Single(client.GetObjectsByKey(user, state, new XPDictionaryStub(), new[] { byKey }).Result[0].Items);
                Assert.Equal(2, state["Calls"]);
                Assert.Equal("kept", state["Mine"]);
            }
            using (WcfSecuredDataServerClient client = Program.CreateStatelessClient(server.StatelessPort)) {
                var wrong = new ClientInfo(Guid.NewGuid(), Guid.NewGuid(), new AuthenticationStandardLogonParameters("User", "wrong"));
                Assert.ThrowsAny<FaultException>(() => ((IServerSecurity)client).Logon(wrong));
            }
        }
    }
}
