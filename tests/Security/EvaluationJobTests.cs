/*
 * Tests the security core's permission evaluation against the seeded users User and Admin and the
 * Default role. It covers grants from both request processors, member-level criteria, the Can...
 * helpers, permission extraction and its binary round trip, mixed authentication, anonymous
 * security, the adapter's per-object-space cache, and verbose tracing. Most tests open a
 * nonsecured object space so that Admin and the roles load whatever User may see. They then build
 * an ISelectDataSecurity for a chosen user through CreateSelectDataSecurity. The expected arrays
 * encode what the seeded Default role allows, so a change to that seed data means revisiting them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Syderex;
using Syderex.Win;
using Xunit;

namespace Syderex.Tests.Security {
    // The security core's jobs on the program's seeded users and roles.
    public class EvaluationJobTests {
        /// <summary>
        /// Builds select-data security for any user without logging that user on. The user's
        /// permissions are extracted per role and handed to a SecuritySystemInfo together with the
        /// logon object space, and optimized picks one of the two permission request processors.
        /// This lets one running application and one object space compare User with Admin.
        /// </summary>
        static ISelectDataSecurity CreateSelectDataSecurity(IObjectSpace objectSpace, object user, bool optimized) {
            var info = new SecuritySystemInfo {
                UserType = typeof(PermissionPolicyUser), UseOptimizedPermissionRequestProcessor = optimized, LogonObjectSpace = objectSpace,
                PermissionsGroupedByRole = PermissionsExtractor.GetPermissionsGroupedByRole(user), AdapterFacade = new AdapterFacade(null)
            };
            // A new provider is built on each call, so the result reflects the roles as they are
            // now; role edits made later, as in the second test, need a new call.
            return new SelectDataSecurityProvider(info).CreateSelectDataSecurity(objectSpace);
        }

        [Fact]
        public void BothProcessorsGrantWhatTheRolesAllow() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                // The nonsecured space loads Admin and the Default role although User's own
                // permissions would hide them, so both can be request targets.
                IObjectSpace os = ((INonsecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace();
                var user = SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "User");
                var admin = SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "Admin");
                var role = SecurityApp.Find<PermissionPolicyRole>(os, "Name", "Default");
                // Both processors run the same checks against one shared expected array, so they
                // must agree.
                foreach (bool optimized in new[] { true, false }) {
                    ISelectDataSecurity security = CreateSelectDataSecurity(os, user, optimized);
                    // Each call makes one ServerPermissionRequest with a fresh
                    // SecurityExpressionEvaluator over os to evaluate criteria against the target.
                    // A null target asks about the type as a whole, and a null member asks about
                    // the whole object.
                    Func<Type, object, string, string, bool> granted = (type, target, member, operation) =>
                        security.IsGranted(new ServerPermissionRequest(type, target, member, operation, new SecurityExpressionEvaluator(os)));
                    // In order, User may read its own record but not Admin's, and may write
                    // ChangePasswordOnFirstLogon but not UserName. User may not write Admin's
                    // StoredPassword, create or delete users, or read the role. User may read and
                    // write ModelDifference, may not navigate to Ticket, and may delete
                    // SecurityDiagnosticInfoObject.
                    Assert.Equal(new[] { true, false, true, false, false, false, false, false, true, true, false, true }, new[] {
                        granted(typeof(PermissionPolicyUser), user, null, SecurityOperations.Read),
                        granted(typeof(PermissionPolicyUser), admin, null, SecurityOperations.Read),
                        granted(typeof(PermissionPolicyUser), user, "ChangePasswordOnFirstLogon", SecurityOperations.Write),
                        granted(typeof(PermissionPolicyUser), user, "UserName", SecurityOperations.Write),
                        granted(typeof(PermissionPolicyUser), admin, "StoredPassword", SecurityOperations.Write),
                        granted(typeof(PermissionPolicyUser), null, null, SecurityOperations.Create),
                        granted(typeof(PermissionPolicyUser), user, null, SecurityOperations.Delete),
                        granted(typeof(PermissionPolicyRole), role, null, SecurityOperations.Read),
                        granted(typeof(ModelDifference), null, null, SecurityOperations.Read),
                        granted(typeof(ModelDifference), null, null, SecurityOperations.Write),
                        granted(typeof(Ticket), null, null, SecurityOperations.Navigate),
                        granted(typeof(SecurityDiagnosticInfoObject), null, null, SecurityOperations.Delete) });
                    // Admin's security, built from the same object space, holds the administrative
                    // permission and is granted role deletion, which User's set does not allow.
                    ISelectDataSecurity adminSecurity = CreateSelectDataSecurity(os, admin, optimized);
                    Assert.True(adminSecurity.IsGranted(new AdministrativePermissionRequest()));
                    Assert.True(adminSecurity.IsGranted(new ServerPermissionRequest(typeof(PermissionPolicyRole), role, null, SecurityOperations.Delete, new SecurityExpressionEvaluator(os))));
                    // User lacks the administrative permission under either processor.
                    Assert.False(security.IsGranted(new AdministrativePermissionRequest()));
                }
            }
        }

        [Fact]
        public void AMemberDeniedByItsAssociationDeniesTheObjectAndAReadableOneFiltersTheDefaultMember() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                IObjectSpace os = ((INonsecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace();
                var user = SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "User");
                var admin = SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "Admin");
                var role = SecurityApp.Find<PermissionPolicyRole>(os, "Name", "Default");
                // Default gets read access to only the Roles and UserName members of Admin's
                // record; no object-level read is added.
                role.AddMemberPermission<PermissionPolicyUser>(SecurityOperations.Read, "Roles", "[UserName] = 'Admin'", SecurityPermissionState.Allow);
                role.AddMemberPermission<PermissionPolicyUser>(SecurityOperations.Read, "UserName", "[UserName] = 'Admin'", SecurityPermissionState.Allow);
                ISelectDataSecurity security = CreateSelectDataSecurity(os, user, false);
                // With the non-optimized processor, reading the whole Admin object is still
                // denied, while the UserName member alone is granted by its member permission.
                Assert.False(security.IsGranted(new ServerPermissionRequest(typeof(PermissionPolicyUser), admin, null, SecurityOperations.Read, new SecurityExpressionEvaluator(os))));
                Assert.True(security.IsGranted(new ServerPermissionRequest(typeof(PermissionPolicyUser), admin, "UserName", SecurityOperations.Read, new SecurityExpressionEvaluator(os))));
                // The new user and role are created in os and never committed; the extractor reads
                // the in-memory roles directly.
                var other = os.CreateObject<PermissionPolicyUser>();
                var rolesOnly = os.CreateObject<PermissionPolicyRole>();
                rolesOnly.AddMemberPermission<PermissionPolicyUser>(SecurityOperations.Read, "Roles", "[UserName] = 'Admin'", SecurityPermissionState.Allow);
                other.Roles.Add(rolesOnly);
                // No permission names UserName, yet its member criteria equal the criteria of the
                // Roles member permission.
                Assert.Equal(new[] { "[UserName] = 'Admin'" }, CreateSelectDataSecurity(os, other, false).GetMemberCriteria(typeof(PermissionPolicyUser), "UserName"));
            }
        }

        [Fact]
        public void CanChecksForCurrentUserGivenUserAndRole() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                // The running strategy and its logon object space, so these checks are for
                // security.User and Admin comes from that same session.
                SecurityStrategyComplex security = SecurityApp.Security;
                IObjectSpace os = security.LogonObjectSpace;
                var user = (PermissionPolicyUser)security.User;
                var admin = SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "Admin");
                Assert.True(security.CanRead(user));
                Assert.True(security.CanRead<PermissionPolicyUser>(user.Oid, "UserName"));
                Assert.False(security.CanRead(admin));
                Assert.True(security.CanWrite(user, "ChangePasswordOnFirstLogon"));
                Assert.False(security.CanWrite(user, "UserName"));
                Assert.False(security.CanDelete(user));
                Assert.False(security.CanCreate<PermissionPolicyUser>());
                Assert.True(security.CanRead<ModelDifference>());
                // MyDetails is the item path kept in SecurityApp; the Ticket list view path is not
                // granted.
                Assert.True(security.CanNavigate(SecurityApp.MyDetails));
                Assert.False(security.CanNavigate<Ticket>("Application/NavigationItems/Items/Syderex/Items/Ticket_ListView"));
                // The ByUser variants evaluate another user's permissions: Admin may delete User
                // and create a Ticket.
                Assert.True(security.CanDeleteByUser(admin, user));
                Assert.True(security.CanCreateByUser<Ticket>(admin));
                // User has exactly one role, and the ByRole variants evaluate that role alone. It
                // denies reading roles but grants writing StoredPassword on User's record and
                // navigating to My Details.
                PermissionPolicyRole role = user.Roles.Single();
                Assert.False(security.CanReadByRole<PermissionPolicyRole>(role));
                Assert.True(security.CanWriteByRole(role, user, "StoredPassword"));
                Assert.True(security.CanNavigateByRole(role, SecurityApp.MyDetails));
            }
        }

        [Fact]
        public void PermissionsComeFromRolesGroupedAndSerialize() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                var user = (PermissionPolicyUser)SecurityApp.Security.User;
                // User has one role, so the grouping yields a single group holding Default's
                // permissions.
                IEnumerable<IOperationPermission> permissions = PermissionsExtractor.GetPermissionsGroupedByRole(user).Single();
                // The dictionary indexes the same permissions by kind, type and operation; the
                // lookups that follow read Default's setup back as a deny-all policy, the role
                // name "Default", and no administrator flag.
                IPermissionDictionary dictionary = PermissionsExtractor.GetPermissionDictionary(user);
                Assert.Equal(SecurityPermissionPolicy.DenyAllByDefault, dictionary.FindFirst<PermissionPolicy>().SecurityPermissionPolicy);
                Assert.Equal("Default", dictionary.FindFirst<RoleNameOperationPermission>().RoleName);
                Assert.Null(dictionary.FindFirst<IsAdministratorPermission>());
                // Read on users is one object permission whose criteria match only the current
                // user's Oid, which is why User reads its own record and not Admin's.
                ObjectOperationStatePermission read = dictionary.GetPermissions<ObjectOperationStatePermission>(typeof(PermissionPolicyUser), SecurityOperations.Read).Single();
                Assert.Equal("[Oid] = CurrentUserId()", read.Criteria);
                // The two member write permissions are exactly the fields User may change on its
                // own record; the test also fixes their order.
                Assert.Equal(new[] { "ChangePasswordOnFirstLogon", "StoredPassword" },
                    dictionary.GetPermissions<MemberCriteriaOperationStatePermission>(typeof(PermissionPolicyUser), SecurityOperations.Write).Select(p => p.MemberName));
                // Read on roles is present as an explicit type permission in a non-granted state,
                // not merely absent.
                TypeOperationStatePermission denied = dictionary.GetPermissions<TypeOperationStatePermission>(typeof(PermissionPolicyRole), SecurityOperations.Read).Single();
                Assert.False(denied.IsGranted);
                // The only navigation permission is the My Details item path.
                Assert.Equal(SecurityApp.MyDetails, dictionary.GetPermissions<NavigationOperationStatePermission>().Single().ItemPath);
                // Each type-based or navigation permission must survive a BinaryFormatter round
                // trip with the same runtime type and equal values for every public property.
                var formatter = new BinaryFormatter();
                foreach (IOperationPermission permission in permissions.Where(p => p is ITypeOperationPermission || p is NavigationOperationStatePermission)) {
                    var stream = new MemoryStream();
                    formatter.Serialize(stream, permission);
                    // Rewinds so that Deserialize reads from the start of what Serialize wrote.
                    stream.Position = 0;
                    object copy = formatter.Deserialize(stream);
                    Assert.Equal(permission.GetType(), copy.GetType());
                    foreach (var property in permission.GetType().GetProperties()) {
                        Assert.Equal(property.GetValue(permission), property.GetValue(copy));
                    }
                }
            }
        }

        [Fact]
        public void MixedLogonByStandardThenByIdentityAndPasswordParametersNeverWithoutAUser() {
            // Built directly instead of through TestApp.Start so that the security strategy can be
            // replaced before Setup.
            SyderexWindowsFormsApplication application = Program.CreateApplication();
            application.ConnectionString = "XpoProvider=InMemoryDataStore;Data Source=" + TestApp.NewDataFile();
            // Mixed authentication with standard logon parameters by default. The standard
            // provider checks user name and password, and the identity provider logs on the user
            // named by a given identity.
            var mixed = new AuthenticationMixed { LogonParametersType = typeof(AuthenticationStandardLogonParameters) };
            mixed.AddAuthenticationStandardProvider(typeof(PermissionPolicyUser)).AddIdentityAuthenticationProvider(typeof(PermissionPolicyUser));
            application.Security = new SecurityStrategyComplex(typeof(PermissionPolicyUser), typeof(PermissionPolicyRole), mixed);
            using (application) {
                application.Setup();
                // User logs on through the standard provider with an empty password.
                application.Logon(new AuthenticationStandardLogonParameters { UserName = "User", Password = "" });
                Assert.Equal("User", SecuritySystem.CurrentUserName);
                application.LogOff();
                // Selecting the identity provider by its type name makes the parameterless Logon
                // use the GenericIdentity named Admin.
                mixed.SetupAuthenticationProvider(typeof(IdentityAuthenticationProvider).Name, new GenericIdentity("Admin"));
                application.Logon();
                Assert.Equal("Admin", SecuritySystem.CurrentUserName);
                application.LogOff();
                // A wrong password for Admin fails with AuthenticationException.
                Assert.Throws<AuthenticationException>(() => application.Logon(new AuthenticationStandardLogonParameters { UserName = "Admin", Password = "x" }));
                // An identity with no matching user fails with a message containing "Retype". The
                // application stays logged off, and nothing is granted.
                mixed.SetupAuthenticationProvider(typeof(IdentityAuthenticationProvider).Name, new GenericIdentity("Nobody"));
                Assert.Contains("Retype", Assert.Throws<AuthenticationException>(() => application.Logon()).Message);
                Assert.False(application.IsLoggedOn);
                Assert.False(SecuritySystem.IsGranted(new PermissionRequest(typeof(PermissionPolicyRole), SecurityOperations.Delete, null)));
            }
            // Checked after disposal: mixed authentication reports no password-change support,
            // while plain standard authentication does.
            Assert.False(mixed.IsSupportChangePassword);
            Assert.True(new AuthenticationStandard().IsSupportChangePassword);
            // Starting from non-empty values makes each clear a real change. ClearValues sets all
            // three fields to "" and raises PropertyChanged once per field, in the order
            // ConfirmPassword, NewPassword, OldPassword.
            var parameters = new ChangePasswordParameters { OldPassword = "a", NewPassword = "b", ConfirmPassword = "b" };
            var changed = new List<string>();
            parameters.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            parameters.ClearValues();
            Assert.Equal(new[] { "", "", "" }, new[] { parameters.OldPassword, parameters.NewPassword, parameters.ConfirmPassword });
            Assert.Equal(new[] { "ConfirmPassword", "NewPassword", "OldPassword" }, changed);
        }

        [Fact]
        public void WithoutLogonNoSecuredTypeIsGrantedAnonymousOnlyAllowedTypes() {
            // Started without a user name, which is also how StartAsUser begins before its own
            // Logon, so nobody is logged on here.
            using (SyderexWindowsFormsApplication application = TestApp.Start()) {
                ISelectDataSecurity none = SecurityApp.Security.CreateSelectDataSecurity(application.CreateObjectSpace());
                // With no logon the strategy hands out an anonymous select-data security.
                Assert.IsType<AnonymousSelectDataSecurity>(none);
                Assert.False(SecuritySystem.IsGranted(new PermissionRequest(typeof(PermissionPolicyRole), SecurityOperations.Delete, null)));
                // A secured type gets the always-false criteria "1 = 0", so the users list comes
                // back empty.
                Assert.Equal(new[] { "1 = 0" }, none.GetObjectCriteria(typeof(PermissionPolicyRole)));
                Assert.Empty(SecurityApp.List<PermissionPolicyUser>(application).Items);
                // This security allows Customer only. It grants writing Customer and denies
                // reading Ticket, yet still grants reading SecurityDiagnosticInfoObject, which is
                // not in its list.
                var anonymous = new AnonymousSelectDataSecurity(new[] { typeof(Customer) });
                Assert.Equal(new[] { true, false, true }, anonymous.IsGranted(new IPermissionRequest[] {
                    new PermissionRequest(typeof(Customer), SecurityOperations.Write, null),
                    new PermissionRequest(typeof(Ticket), SecurityOperations.Read, null),
                    new PermissionRequest(typeof(SecurityDiagnosticInfoObject), SecurityOperations.Read, null) }));
                // An allowed type gets no criteria, meaning no filter; a type outside the list
                // gets "1 = 0" even for a member.
                Assert.Empty(anonymous.GetObjectCriteria(typeof(Customer)));
                Assert.Equal(new[] { "1 = 0" }, anonymous.GetMemberCriteria(typeof(Ticket), "Gross"));
            }
        }

        [Fact]
        public void AdapterCachesGrantsPerObjectSpaceAndBatchesSerializableRequests() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                IObjectSpace os = ((INonsecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace();
                ISelectDataSecurity security = SecurityApp.Security.CreateSelectDataSecurity(os);
                var user = SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "User");
                // For one member request, the helper builds a batch that includes a type-level
                // request for each of the five operations plus the requested UserName write.
                IList<SerializablePermissionRequest> requests = IsGrantedAdapterHelper.CreateSerializablePermissionRequest(os, typeof(PermissionPolicyUser), user, "UserName", SecurityOperations.Write);
                Assert.Equal(new[] { "Create", "Delete", "Navigate", "Read", "Write" }, requests.Where(r => r.MemberName == null).Select(r => r.Operation).OrderBy(o => o));
                Assert.Single(requests, r => r.MemberName == "UserName" && r.Operation == SecurityOperations.Write);
                // The batch answer must equal asking each request alone, in the same order. The
                // mix of true and false shows that User's grants differ by operation.
                IList<bool> results = security.IsGranted(requests.Cast<IPermissionRequest>().ToList());
                Assert.Equal(requests.Select(r => security.IsGranted(new PermissionRequest(os, r.ObjectType, r.Operation, user, r.MemberName))), results);
                Assert.Contains(true, results);
                Assert.Contains(false, results);

                // Looks User up in the given space and asks the global security for read access,
                // so the same check can target os or a fresh space.
                Func<IObjectSpace, bool> mayReadUser = s => SecuritySystem.IsGranted(new PermissionRequest(s, typeof(PermissionPolicyUser), SecurityOperations.Read, SecurityApp.Find<PermissionPolicyUser>(s, "UserName", "User"), null));
                Assert.True(mayReadUser(os));
                // Removes Default, User's only role, commits, and reloads permissions, so User is
                // left with no grants.
                user.Roles.Remove(user.Roles.Single());
                os.CommitChanges();
                SecurityApp.Security.ReloadPermissions();
                // The program's adapter for this object space answers from its cache until the space is refreshed.
                Assert.True(mayReadUser(os));
                // A new object space has no earlier answer for User and already sees the removal.
                Assert.False(mayReadUser(((INonsecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace()));
                // After this refresh os agrees with the new space.
                os.Refresh();
                Assert.False(mayReadUser(os));
            }
        }

        /// <summary>
        /// Keeps each logged message in memory, ignoring level and id, so the tracing test can
        /// assert on exact entries.
        /// </summary>
        class ListLogWriter : ILogWriter {
            public readonly List<string> Entries = new List<string>();
            public void Write(string message, LogLevel level, int id) { Entries.Add(message); }
        }

        [Fact]
        public void VerboseTraceMakesTheProcessorsLog() {
            // The verbosity switch and the logger's writer list are process-wide, so the old level
            // is saved for the finally block.
            TraceLevel level = Tracing.Tracer.VerbositySwitch.Level;
            var logger = (Logger)Logger.Instance;
            var writer = new ListLogWriter();
            try {
                Tracing.Tracer.VerbositySwitch.Level = TraceLevel.Verbose;
                // The prepare step creates one Ticket, and User has no Ticket permission, so the
                // list is empty and the Read request is denied.
                using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => os.CreateObject<Ticket>())) {
                    // Added after startup and logon, so the writer only collects entries from the
                    // checks below.
                    logger.LogWriters.Add(writer);
                    Assert.Empty(SecurityApp.List<Ticket>(application).Items);
                    Assert.False(SecuritySystem.IsGranted(new PermissionRequest(typeof(Ticket), SecurityOperations.Read, null)));
                    // Switching to the non-optimized processor before the last query adds that
                    // processor's entries to the log.
                    SecurityApp.Security.UseOptimizedPermissionRequestProcessor = false;
                    SecurityApp.Security.CreateSelectDataSecurity().GetObjectCriteria(typeof(Ticket));
                }
                Assert.Contains("GetObjectCriteria started(type = " + typeof(Ticket).FullName + ")", writer.Entries);
                Assert.Contains("GetObjectCriteria finished, result = {1 = 0}", writer.Entries);
                Assert.Contains(writer.Entries, e => e.StartsWith("IsGrantedCore finished, result = False"));
                Assert.Contains("GetSelectObjectCriteriaCore started(type = " + typeof(Ticket).FullName + ")", writer.Entries);
            }
            finally {
                Tracing.Tracer.VerbositySwitch.Level = level;
                // Removes every writer from the shared logger, not only this test's.
                logger.LogWriters.Clear();
            }
        }
    }
}
