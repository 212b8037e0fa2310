/*
 * Runs the program's data as a network server or as a client of it, chosen by the first argument.
 * In server mode, Server sets up the Syderex application on the given data file and then opens two
 * TCP service hosts. One is a secured data server that keeps a session per client; the other is
 * StatelessDataServer, which logs the caller on again for every call. In client mode, RunClient
 * builds an application whose object spaces and security both go through the data server, then
 * logs on and tries to add a customer. Both sides build their endpoints from Binding and Address,
 * so a client reaches a server only with the same port and path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.ClientServer.Wcf;
using DevExpress.ExpressApp.Security.Xpo.Adapters;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using Syderex.Module;
using Syderex.Module.BusinessObjects;

namespace MiddleTierExample {
    // "server <data file> <port> <stateless port>": the servers on 127.0.0.1 until the input ends.
    // "client <port> <user> <password>": logs on through the server, shows what the user may read and adds a customer.
    public static class Program {
        /// <summary>
        /// Transport with no message security, shared by every host and client here, so both sides
        /// use the same binding settings.
        /// </summary>
        public static readonly Binding Binding = new NetTcpBinding(SecurityMode.None);
        /// <summary>
        /// Joins the fixed loopback host, the port and the path into a net.tcp address; server and
        /// client must pass the same port and path to meet.
        /// </summary>
        public static string Address(int port, string path) { return "net.tcp://127.0.0.1:" + port + "/" + path; }
        /// <summary>
        /// Returns 0 after a server run or a finished client run, 1 when the client's logon is
        /// refused and 2 for bad arguments. int.Parse throws on a non-numeric port.
        /// </summary>
        static int Main(string[] args) {
            if(args.Length == 4 && args[0] == "server") {
                using(var server = new Server(args[1], int.Parse(args[2]), int.Parse(args[3]))) {
                    Console.WriteLine("ready");
                    // Blocks until one line is read or the input ends; leaving the using block
                    // then closes both hosts through Server.Dispose.
                    Console.In.ReadLine();
                }
                return 0;
            }
            if(args.Length == 4 && args[0] == "client") return RunClient(int.Parse(args[1]), args[2], args[3]);
            Console.Error.WriteLine("usage: MiddleTierExample server <data file> <port> <stateless port> | client <port> <user> <password>");
            return 2;
        }
        /// <summary>
        /// A new strategy on every call: the data server asks for one per session and the stateless
        /// server for one per request, so no strategy is shared between clients.
        /// </summary>
        public static SecurityStrategyComplex CreateServerSecurity() {
            return new SecurityStrategyComplex(typeof(PermissionPolicyUser), typeof(PermissionPolicyRole), new AuthenticationStandard());
        }
        // The stateless protocol's clients; their operations get the serializer setting (with it, on Mono, their known types).
        public static WcfSecuredDataServerClient CreateStatelessClient(int port) {
            // The Stateless path matches the one Server opens, so port must be the server's
            // stateless port.
            var client = new WcfSecuredDataServerClient(Binding, new EndpointAddress(Address(port, "Stateless")));
            SetMaxItemsInObjectGraphAttribute.SetDataContractSerializerBehavior(client.Endpoint.Contract);
            return client;
        }
        public static WcfSecuredDataServerClient2 CreateStatelessClient2(int port) {
            // Same as CreateStatelessClient for the second contract; on the server both contracts
            // share one address and are told apart by contract.
            var client = new WcfSecuredDataServerClient2(Binding, new EndpointAddress(Address(port, "Stateless")));
            SetMaxItemsInObjectGraphAttribute.SetDataContractSerializerBehavior(client.Endpoint.Contract);
            return client;
        }
        public static WcfSecuredClient CreateWcfClient(int port) {
            // Uses the DataServer path, so port must be the server's first port, not the stateless
            // one.
            return new WcfSecuredClient(Binding, new EndpointAddress(Address(port, "DataServer")));
        }
        // A client application: the program's module (its business classes), the client security over the server's security
        // calls and object spaces through the server's data calls.
        public static XafApplication CreateClient(WcfSecuredClient client, IMiddleTierServerSecurity serverSecurity) {
            // The adapters and the user and role types are registered before Setup, since only
            // SyderexModule is added to this application.
            IsGrantedAdapter.RegisterAdapterProviders(XPOSecurityAdapterHelper.GetXpoCachedRequestSecurityAdapters());
            XafTypesInfo.Instance.RegisterEntity(typeof(PermissionPolicyUser));
            XafTypesInfo.Instance.RegisterEntity(typeof(PermissionPolicyRole));
            // Never updates the database; the server's application set up the data file.
            var application = new XafApplication { DatabaseUpdateMode = DatabaseUpdateMode.Never };
            application.Modules.Add(new SyderexModule());
            // Setup ties the object space provider and the client security together; object spaces
            // created after Logon go through client.
            application.Setup("MiddleTierClient", new MiddleTierServerObjectSpaceProvider(client), application.Modules, new MiddleTierClientSecurity(serverSecurity));
            return application;
        }
        static int RunClient(int port, string userName, string password) {
            WcfSecuredClient client = CreateWcfClient(port);
            // client is passed twice because it is both the WCF data client and the
            // IMiddleTierServerSecurity, so one connection carries data and security calls.
            XafApplication application = CreateClient(client, client);
            try {
                // A refused logon comes back as a WCF fault, caught below, and the method then
                // returns 1.
                application.Logon(new AuthenticationStandardLogonParameters(userName, password));
            }
            catch(FaultException<ExceptionDetail> e) {
                Console.WriteLine("Logon refused: " + e.Message);
                return 1;
            }
            // The object space is created only after a successful logon, so reads run under that
            // user's rules.
            using(IObjectSpace objectSpace = application.CreateObjectSpace()) {
                Console.WriteLine("Logged on as " + SecuritySystem.CurrentUserName);
                // Lists only the users the server lets this user read.
                Console.WriteLine("Users: " + string.Join(", ", objectSpace.GetObjects<PermissionPolicyUser>().Select(u => u.UserName)));
                Console.WriteLine("Roles: " + objectSpace.GetObjects<PermissionPolicyRole>().Count);
                // The permission answer is only printed; it does not stop the attempt below, so
                // the object is created locally and the commit decides.
                Console.WriteLine("May create customers: " + SecuritySystem.IsGranted(new PermissionRequest(typeof(Customer), SecurityOperations.Create, null)));
                objectSpace.CreateObject<Customer>().Name = "Added by " + userName;
                try {
                    objectSpace.CommitChanges();
                    Console.WriteLine("Customer added");
                }
                catch(FaultException<ExceptionDetail> e) {
                    Console.WriteLine("Commit refused: " + e.Message);
                }
            }
            application.LogOff();
            client.Dispose();
            return 0;
        }
    }

    // The program's application set up on the data file (its database update seeds the users and roles), the secured data
    // server (one security strategy per client session; the clients learn which members they may not write) and the stateless
    // protocol's server (a plain service host: its endpoints get the serializer setting here).
    public sealed class Server : IDisposable {
        /// <summary>
        /// Both hosts live as long as this object and are closed in Dispose.
        /// </summary>
        readonly ServiceHost dataServer, statelessServer;
        public Server(string dataFile, int port, int statelessPort) {
            // The application, the data server and the stateless data layer all open this one
            // string, so they share one data file.
            string connectionString = InMemoryDataStore.GetConnectionString(dataFile);
            // Reuses the desktop factory, so the same App.config settings apply; the connection
            // string is then replaced before Setup.
            Syderex.Win.SyderexWindowsFormsApplication application = Syderex.Win.Program.CreateApplication();
            application.ConnectionString = connectionString;
            application.Setup();
            // A static setting, so it covers every session in the process; it is set before either
            // host opens and accepts calls.
            SerializableSecuredObjectLayer.LoadReadOnlyMembers = true;
            // The lambda gives each client session its own strategy.
            dataServer = new WcfXafServiceHost(connectionString, () => Program.CreateServerSecurity());
            dataServer.AddServiceEndpoint(typeof(IWcfXafDataServer), Program.Binding, Program.Address(port, "DataServer"));
            dataServer.Open();
            // The stateless server gets its own data layer over the same file, built from the
            // registered types' ORM dictionary; DatabaseAndSchema lets it create what is missing.
            statelessServer = new ServiceHost(new StatelessDataServer(XpoDefault.GetDataLayer(connectionString, XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary, AutoCreateOption.DatabaseAndSchema)));
            // Both contracts share one address; AddEndpoint gives each endpoint's contract the
            // serializer setting.
            AddEndpoint(statelessServer, typeof(IWcfSecuredDataServer), Program.Address(statelessPort, "Stateless"));
            AddEndpoint(statelessServer, typeof(IWcfSecuredDataServer2), Program.Address(statelessPort, "Stateless"));
            statelessServer.Open();
        }
        static void AddEndpoint(ServiceHost host, Type contract, string address) {
            ServiceEndpoint endpoint = host.AddServiceEndpoint(contract, Program.Binding, address);
            SetMaxItemsInObjectGraphAttribute.SetDataContractSerializerBehavior(endpoint.Contract);
        }
        public void Dispose() {
            // The data server is closed first, then the stateless server.
            dataServer.Close();
            statelessServer.Close();
        }
    }

    // The stateless protocol: every call logs its client on afresh (ServerSecurity for the security calls) and serves the data
    // through a unit of work under that client's rules. The v2 calls count the calls in the state the client carries.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class StatelessDataServer : IWcfSecuredDataServer, IWcfSecuredDataServer2, IRequestSecurityStrategyProvider {
        /// <summary>
        /// Shared by all calls; each call opens its own UnitOfWork on it.
        /// </summary>
        readonly IDataLayer dataLayer;
        readonly IServerSecurity security;
        public StatelessDataServer(IDataLayer dataLayer) {
            this.dataLayer = dataLayer;
            // ServerSecurity gets this object as its strategy provider, so the security calls also
            // log on through CreateAndLogonSecurity.
            security = new ServerSecurity(this);
        }
        /// <summary>
        /// Makes a fresh strategy. Anonymous logon parameters skip the logon and return it
        /// unlogged; otherwise SetInstance makes it SecuritySystem's current instance before Logon
        /// reads the user through a new object space.
        /// </summary>
        public IDataServerSecurity CreateAndLogonSecurity(IClientInfo clientInfo) {
            SecurityStrategyComplex strategy = Program.CreateServerSecurity();
            if(!(clientInfo.LogonParameters is AnonymousLogonParameters)) {
                strategy.SetLogonParameters(clientInfo.LogonParameters);
                SecuritySystem.SetInstance(strategy);
                strategy.Logon(new XPObjectSpace(new UnitOfWork(dataLayer)));
            }
            return strategy;
        }
        /// <summary>
        /// Each data call gets a new unit of work and a strategy logged on for its client; the
        /// lambda creates the select-data security from that strategy when the layer asks for it.
        /// </summary>
        MiddleTierSerializableObjectLayer Layer(IClientInfo clientInfo) {
            var strategy = (SecurityStrategy)CreateAndLogonSecurity(clientInfo);
            return new MiddleTierSerializableObjectLayer(new UnitOfWork(dataLayer), () => strategy.CreateSelectDataSecurity(), false);
        }
        /// <summary>
        /// Counts calls in the state the client sent back: null or no Calls entry counts as 0, so
        /// the first call returns Calls = 1 and a client echoing it gets 2 next. The new dictionary
        /// holds only Calls, so any other keys are dropped.
        /// </summary>
        static Dictionary<string, object> Next(Dictionary<string, object> state) {
            object calls;
            return new Dictionary<string, object> { { "Calls", (state != null && state.TryGetValue("Calls", out calls) ? (int)calls : 0) + 1 } };
        }
        /// <summary>
        /// Each v1 data call builds a fresh layer with Layer, passes its arguments through, and
        /// returns the result member its contract needs.
        /// </summary>
        public SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(IClientInfo c, XPDictionaryStub d, ObjectStubsQuery[] q) => Layer(c).LoadObjects(d, q).SerializableObjectLayerResults;
        public CommitObjectStubsResult[] CommitObjects(IClientInfo c, XPDictionaryStub d, XPObjectStubCollection del, XPObjectStubCollection save, LockingOption l) => Layer(c).CommitObjects(d, del, save, l, null).CommitObjectStubsResult;
        public SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(IClientInfo c, XPDictionaryStub d, GetObjectStubsByKeyQuery[] q) => Layer(c).GetObjectsByKey(d, q).SerializableObjectLayerResults;
        public object[][] SelectData(IClientInfo c, XPDictionaryStub d, ObjectStubsQuery q, CriteriaOperatorCollection p, CriteriaOperatorCollection g, CriteriaOperator gc) => Layer(c).SelectData(d, q, p, g, gc);
        public bool CanLoadCollectionObjects(IClientInfo c) => Layer(c).CanLoadCollectionObjects();
        public SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(IClientInfo c, XPDictionaryStub d, string r, XPObjectStub o) => Layer(c).LoadCollectionObjects(d, r, o).SerializableObjectLayerResult;
        public PurgeResult Purge(IClientInfo c) => Layer(c).Purge();
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo c, XPDictionaryStub d, XPObjectStub o, string[] p) => Layer(c).LoadDelayedProperties(d, o, p);
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo c, XPDictionaryStub d, XPObjectStubCollection o, string p) => Layer(c).LoadDelayedProperties(d, o, p);
        public bool IsParentObjectToSave(IClientInfo c, XPDictionaryStub d, XPObjectStub o) => Layer(c).IsParentObjectToSave(d, o);
        public bool IsParentObjectToDelete(IClientInfo c, XPDictionaryStub d, XPObjectStub o) => Layer(c).IsParentObjectToDelete(d, o);
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave(IClientInfo c) => Layer(c).GetParentObjectsToSave();
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete(IClientInfo c) => Layer(c).GetParentObjectsToDelete();
        public string[] GetParentTouchedClassInfos(IClientInfo c) => Layer(c).GetParentTouchedClassInfos();
        public void CreateObjectType(IClientInfo c, string assemblyName, string typeName) => Layer(c).CreateObjectType(assemblyName, typeName);
        public object Do(IClientInfo c, string command, object args) => Layer(c).Do(command, args);
        /// <summary>
        /// Nothing to end, since no per-client state is kept between calls.
        /// </summary>
        public void FinalizeSession(IClientInfo c) { }
        /// <summary>
        /// Each v2 call sets the returned state with Next, then delegates to the v1 overload with
        /// the same arguments.
        /// </summary>
        public SerializableObjectLayerResult<XPObjectStubCollection[]> LoadObjects(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, ObjectStubsQuery[] q) { n = Next(s); return LoadObjects(c, d, q); }
        public CommitObjectStubsResult[] CommitObjects(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, XPObjectStubCollection del, XPObjectStubCollection save, LockingOption l) { n = Next(s); return CommitObjects(c, d, del, save, l); }
        public SerializableObjectLayerResult<XPObjectStubCollection[]> GetObjectsByKey(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, GetObjectStubsByKeyQuery[] q) { n = Next(s); return GetObjectsByKey(c, d, q); }
        public object[][] SelectData(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, ObjectStubsQuery q, CriteriaOperatorCollection p, CriteriaOperatorCollection g, CriteriaOperator gc) { n = Next(s); return SelectData(c, d, q, p, g, gc); }
        public SerializableObjectLayerResult<XPObjectStubCollection> LoadCollectionObjects(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, string r, XPObjectStub o) { n = Next(s); return LoadCollectionObjects(c, d, r, o); }
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, XPObjectStub o, string[] p) { n = Next(s); return LoadDelayedProperties(c, d, o, p); }
        public SerializableObjectLayerResult<object[]> LoadDelayedProperties(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, XPDictionaryStub d, XPObjectStubCollection o, string p) { n = Next(s); return LoadDelayedProperties(c, d, o, p); }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n) { n = Next(s); return GetParentObjectsToSave(c); }
        public SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n) { n = Next(s); return GetParentObjectsToDelete(c); }
        public object Do(IClientInfo c, Dictionary<string, object> s, out Dictionary<string, object> n, string command, object args) { n = Next(s); return Do(c, command, args); }
        /// <summary>
        /// The security calls go to ServerSecurity unchanged.
        /// </summary>
        public void Logon(IClientInfo c) => security.Logon(c);
        public void Logoff(IClientInfo c) => security.Logoff(c);
        public bool IsGranted(IClientInfo c, IPermissionRequest r) => security.IsGranted(c, r);
        public IList<bool> IsGranted(IClientInfo c, IList<IPermissionRequest> r) => security.IsGranted(c, r);
        public object GetUserId(IClientInfo c) => security.GetUserId(c);
        public string GetUserName(IClientInfo c) => security.GetUserName(c);
        public object GetLogonParameters(IClientInfo c) => security.GetLogonParameters(c);
        public bool GetNeedLogonParameters(IClientInfo c) => security.GetNeedLogonParameters(c);
        public bool GetIsLogoffEnabled(IClientInfo c) => security.GetIsLogoffEnabled(c);
        /// <summary>
        /// Sends the assembly-qualified type name rather than the Type, or null when no type is
        /// returned.
        /// </summary>
        public string GetUserTypeName(IClientInfo c) => security.GetUserType(c)?.AssemblyQualifiedName;
        public string GetRoleTypeName(IClientInfo c) => security.GetRoleType(c)?.AssemblyQualifiedName;
    }
}
