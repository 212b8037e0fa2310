/*
 * Checks how the program wires security into the ORM layer. It covers the module's member masking
 * and permission reloading, and which object spaces are secured. It also covers how adapter
 * providers choose a mode from the object space and cache their answers, and how type records are
 * written to a data layer. CountingSecurity wraps the security strategy to show how many calls
 * actually reach it. Nonsecured opens an object space that bypasses permissions, for seeding and
 * checking data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.Strategy.PermissionMatrix;
using DevExpress.ExpressApp.Security.Xpo.Adapters;
using DevExpress.ExpressApp.Security.Xpo.Strategy;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using DevExpress.Xpo.Exceptions;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Security;
using Syderex.Tests.Syderex;
using Syderex.Win;
using Xunit;

namespace Syderex.Tests.SecurityXpo {
    // Counts the calls that reach the security it passes them to.
    class CountingSecurity : IRequestSecurity {
        readonly IRequestSecurity security;
        public CountingSecurity(IRequestSecurity security) { this.security = security; }
        public int Calls { get; private set; }
        /// <summary>
        /// Each IsGranted call counts one, whether it carries a single request or a list, so the
        /// count measures calls rather than requests.
        /// </summary>
        public bool IsGranted(IPermissionRequest request) { Calls++; return security.IsGranted(request); }
        public IList<bool> IsGranted(IList<IPermissionRequest> requests) { Calls++; return security.IsGranted(requests); }
    }

    // The ORM security (folder 004) as the program uses it: its module, its secured object spaces and its adapter providers.
    public class SecurityXpoJobTests {
        /// <summary>
        /// Works only when the application's provider is a SecuredObjectSpaceProvider, otherwise
        /// the cast throws; the space it returns sees past all permissions.
        /// </summary>
        static IObjectSpace Nonsecured(XafApplication application) {
            return ((SecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace();
        }

        [Fact]
        public void ModuleShowsProtectedContentAndReloadsPermissionsThroughTheOrm() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                role.AddTypePermission<Ticket>(SecurityOperations.Read, SecurityPermissionState.Allow);
                role.AddTypePermission<Customer>(SecurityOperations.Read, SecurityPermissionState.Allow);
                // Only the Name member is hidden, and only for the customer named 'Secret'; the
                // ticket and the customer object stay readable.
                role.AddMemberPermission<Customer>(SecurityOperations.Read, "Name", "[Name] = 'Secret'", SecurityPermissionState.Deny);
                foreach (string name in new[] { "Secret", "Open" }) {
                    var customer = os.CreateObject<Customer>();
                    customer.Name = name;
                    os.CreateObject<Ticket>().Customer = customer;
                }
            })) {
                // Sorting puts the masked "*******" before "Open", which fixes the expected order.
                string[] shown = application.CreateObjectSpace().GetObjects<Ticket>().Select(t => View.GetDisplayText(t.Customer)).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "*******", "Open" }, shown);

                Assert.Contains(typeof(PermissionMatrixGrantDenyController), application.ControllerTypes);
                Assert.Equal("Id", XafTypesInfo.Instance.FindTypeInfo(typeof(TypePermissionMatrixItem)).KeyMember.Name);
                SecurityStrategyComplex security = SecurityApp.Security;
                Assert.IsType<XpoReloadPermissionsStrategy>(security.ReloadPermissionsStrategy);
                // With the role in place, the user may read only itself, expressed as one
                // criterion on its own key.
                Assert.Equal(new[] { "[Oid] = CurrentUserId()" }, security.CreateSelectDataSecurity().GetObjectCriteria(typeof(PermissionPolicyUser)));
                using (IObjectSpace all = Nonsecured(application)) {
                    var stored = SecurityApp.Find<PermissionPolicyUser>(all, "UserName", "User");
                    // Single requires exactly one role. Removing it through the unsecured space
                    // and reloading leaves the criterion 1 = 0, which matches no user, not even
                    // the current one.
                    stored.Roles.Remove(stored.Roles.Single());
                    all.CommitChanges();
                }
                security.ReloadPermissions();
                Assert.Equal(new[] { "1 = 0" }, security.CreateSelectDataSecurity().GetObjectCriteria(typeof(PermissionPolicyUser)));
            }
        }

        [Fact]
        public void ProgramObjectSpacesAreSecuredTheNonsecuredOneAndTheUpdateSeeAll() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                IObjectSpace os = application.CreateObjectSpace();
                // Through the secured space the user finds only itself, and both its Roles list
                // and the roles table come back empty; the unsecured space shows both roles.
                PermissionPolicyUser user = os.GetObjects<PermissionPolicyUser>().Single();
                Assert.Equal("User", user.UserName);
                Assert.Empty(user.Roles);
                Assert.Empty(os.GetObjects<PermissionPolicyRole>());
                IObjectSpace all = Nonsecured(application);
                Assert.Equal(2, all.GetObjects<PermissionPolicyRole>().Count);
                var admin = SecurityApp.Find<PermissionPolicyUser>(all, "UserName", "Admin");
                // The Admin record exists but is not visible by key from the secured space.
                Assert.Null(os.GetObjectByKey<PermissionPolicyUser>(admin.Oid));
                os.CreateObject<PermissionPolicyRole>().Name = "Mine";
                Assert.Throws<ObjectLayerSecurityException>(() => os.CommitChanges());

                // Running the updater again is expected to leave exactly the two users, with no
                // duplicates.
                application.UpdateDatabase();
                Assert.Equal(new[] { "Admin", "User" }, Nonsecured(application).GetObjects<PermissionPolicyUser>().Select(u => u.UserName).OrderBy(n => n));
            }
        }

        [Fact]
        public void AdapterProvidersAreChosenByTheObjectLayerAndCacheTheirAnswers() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                // The test relies on the helper's order: the first provider's adapter serves the
                // integrated checks, and the third is cast to the client-server adapter.
                List<ISecurityAdapterProvider> providers = XPOSecurityAdapterHelper.GetXpoCachedRequestSecurityAdapters().ToList();
                var facade = new AdapterFacade(providers);
                IObjectSpace secured = application.CreateObjectSpace(), direct = Nonsecured(application);
                // The same facade gives different answers, because the mode is chosen from the
                // object space passed in.
                Assert.Equal(SecuritySystemMode.IntegratedCachedRequest, facade.GetSecuritySystemMode(secured));
                Assert.Equal(SecuritySystemMode.UICachedRequest, facade.GetSecuritySystemMode(direct));

                PermissionPolicyUser user = secured.GetObjects<PermissionPolicyUser>().Single();
                IObjectSpace realSpace;
                // The secured user shows no roles, but the real object behind it is a different
                // instance and has its one role.
                var real = (PermissionPolicyUser)facade.GetRealObject(user, secured, out realSpace);
                Assert.NotSame(user, real);
                Assert.Single(real.Roles);
                var counting = new CountingSecurity(SecurityApp.Security);
                ISecurityAdapter integrated = providers[0].CreateSecurityAdapter();
                bool handled;
                // Asking the same question twice reaches the counted security only once, so the
                // second answer comes from the adapter's cache.
                Assert.True(integrated.IsGranted(counting, secured, typeof(PermissionPolicyUser), user, null, SecurityOperations.Read, out handled) && handled);
                Assert.True(integrated.IsGranted(counting, secured, typeof(PermissionPolicyUser), user, null, SecurityOperations.Read, out handled));
                Assert.Equal(1, counting.Calls);

                var cache = new Dictionary<string, bool>();
                var clientServer = (XPOClientServerCachedRequestSecurityAdapter)providers[2].CreateSecurityAdapter();
                // The client-server adapter gets an empty external cache; the two member checks
                // below raise the count by only one.
                clientServer.SetRequestCache(cache);
                var directUser = SecurityApp.Find<PermissionPolicyUser>(direct, "UserName", "User");
                Assert.False(clientServer.IsGranted(counting, direct, typeof(PermissionPolicyUser), directUser, "UserName", SecurityOperations.Write, out handled));
                Assert.True(clientServer.IsGranted(counting, direct, typeof(PermissionPolicyUser), directUser, "ChangePasswordOnFirstLogon", SecurityOperations.Write, out handled));
                Assert.Equal(2, counting.Calls);
                // The cache ends up holding more than the two requested answers, including a
                // denied Delete, so that one call fetched a batch of operations.
                Assert.Contains(cache, e => e.Key.Contains("'Delete'") && !e.Value);
            }
        }

        [Fact]
        public void ObjectTypeRecordsAreWrittenOncePerPersistentClass() {
            // A hand-built dictionary holding just these two classes is the input to the record
            // writer.
            var dictionary = new DevExpress.Xpo.Metadata.ReflectionDictionary();
            dictionary.GetClassInfo(typeof(Customer));
            dictionary.GetClassInfo(typeof(SyderexObject));
            IDataLayer dataLayer = XpoDefault.GetDataLayer(InMemoryDataStoreFile(), dictionary, AutoCreateOption.DatabaseAndSchema);
            SecuredSerializableObjectLayerHelper.CreateObjectTypeRecords(dataLayer);
            // A second call must not add a second Customer record, and SyderexObject gets no
            // record at all.
            SecuredSerializableObjectLayerHelper.CreateObjectTypeRecords(dataLayer);
            string[] records = new UnitOfWork(dataLayer).Query<XPObjectType>().Select(t => t.TypeName).ToArray();
            Assert.Single(records, typeof(Customer).FullName);
            Assert.DoesNotContain(typeof(SyderexObject).FullName, records);
        }

        [Fact]
        public void ObjectTypeRecordsNeedAnExistingDataFile() {
            // A GUID in N format (32 hex digits, no hyphens) makes the folder name fresh, so the
            // path does not exist.
            string folder = Path.Combine(Path.GetTempPath(), "syderex-missing-" + Guid.NewGuid().ToString("N"));
            string connectionString = DevExpress.Xpo.DB.InMemoryDataStore.GetConnectionString(Path.Combine(folder, "data.xml"));
            // The writer is expected to fail on the missing file and to leave no folder behind.
            Assert.Throws<FileNotFoundException>(() => SecuredSerializableObjectLayerHelper.CreateObjectTypeRecords(connectionString));
            Assert.False(Directory.Exists(folder));
        }

        static string InMemoryDataStoreFile() {
            return DevExpress.Xpo.DB.InMemoryDataStore.GetConnectionString(TestApp.NewDataFile());
        }
    }
}
