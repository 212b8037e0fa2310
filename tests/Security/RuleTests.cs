/*
 * Exercises the security rules through the program's own helpers. Permission constructors and role
 * builders are expected to throw on any operation that does not fit their kind, while IsGranted is
 * expected to answer false. The other two tests seed a role through the setup callback of
 * SecurityApp.StartAsUser. They then check deny against allow, the roles-merging mode, per-object
 * criteria on lists and edits, and commits that the role does not cover.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo.Exceptions;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Syderex;
using Syderex.Win;
using Xunit;

namespace Syderex.Tests.Security {
    // The rules the jobs rest on: valid operations only, deny over allow, role merging, criteria on each object, refused commits.
    public class RuleTests {
        [Fact]
        public void AnOperationThatIsNotOneIsRefused() {
            // Each kind of permission takes only its own operations: Create is not an object
            // operation and Delete is not a member operation, so both are expected to throw just
            // like an invented name.
            Assert.Throws<ArgumentOutOfRangeException>(() => new TypeOperationPermission(typeof(Customer), "Fly"));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ObjectOperationPermission(typeof(Customer), "1 = 1", SecurityOperations.Create));
            Assert.Throws<ArgumentOutOfRangeException>(() => new MemberOperationPermission(typeof(Customer), "Name", SecurityOperations.Delete));
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User"))
            using (IObjectSpace os = application.CreateObjectSpace()) {
                // Unlike the constructors, a request with an unknown operation is expected to be
                // answered false rather than throw.
                Assert.False(SecuritySystem.IsGranted(new PermissionRequest(typeof(ModelDifference), "Fly", null)));
                Assert.True(SecuritySystem.IsGranted(new PermissionRequest(typeof(ModelDifference), SecurityOperations.Read, null)));
                var role = os.CreateObject<PermissionPolicyRole>();
                // The list form is expected to fail as a whole when any one entry, here Fly, is
                // not an operation.
                Assert.Throws<ArgumentException>(() => role.AddTypePermission<Customer>("Read;Fly", SecurityPermissionState.Allow));
                Assert.Throws<ArgumentOutOfRangeException>(() => role.AddObjectPermission<Customer>(SecurityOperations.Create, "1 = 1", SecurityPermissionState.Allow));
                Assert.Throws<ArgumentOutOfRangeException>(() => role.AddMemberPermission<Customer>(SecurityOperations.Navigate, "Name", null, SecurityPermissionState.Allow));
            }
        }

        [Fact]
        public void DenyBeatsAllowInARoleAndRolesMergeByMode() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                role.AddTypePermission<Product>(SecurityOperations.Read, SecurityPermissionState.Allow);
                // The object-level deny on B outweighs the type-level allow in the same role, so
                // only A is expected in the list.
                role.AddObjectPermission<Product>(SecurityOperations.Read, "[Name] = 'B'", SecurityPermissionState.Deny);
                role.AddTypePermission<Customer>(SecurityOperations.Read, SecurityPermissionState.Deny);
                var extra = os.CreateObject<PermissionPolicyRole>();
                extra.Name = "Extra";
                // This second role allows what the first denies for Customer, and the two are
                // different roles, so the outcome depends on the merging mode rather than on deny
                // over allow.
                extra.AddTypePermission<Customer>(SecurityOperations.Read, SecurityPermissionState.Allow);
                SecurityApp.Find<PermissionPolicyUser>(os, "UserName", "User").Roles.Add(extra);
                os.CreateObject<Product>().Name = "A";
                os.CreateObject<Product>().Name = "B";
            })) {
                Assert.Equal(new[] { "A" }, SecurityApp.List<Product>(application).Items.Cast<Product>().Select(p => p.Name));
                Assert.True(SecuritySystem.IsGranted(new PermissionRequest(typeof(Customer), SecurityOperations.Read, null)));
                SecurityApp.Security.RolesMergingMode = RolesMergingMode.GrantedInAllRoles;
                // Permissions are reloaded so that the next check runs under GrantedInAllRoles,
                // where the first role's deny now decides.
                SecurityApp.Security.ReloadPermissions();
                Assert.False(SecuritySystem.IsGranted(new PermissionRequest(typeof(Customer), SecurityOperations.Read, null)));
            }
        }

        [Fact]
        public void ObjectCriteriaAreEvaluatedOnEachObjectAndCommitsChecked() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                role.AddObjectPermission<Ticket>("Read;Write", "[Customer.Name] = 'Mine' And [Net] > 100", SecurityPermissionState.Allow);
                // A criterion that names a member ScaleDefinition lacks is accepted here; the test
                // expects the failure only when a list of them is read.
                role.AddObjectPermission<ScaleDefinition>(SecurityOperations.Read, "[NoSuchMember] = 1", SecurityPermissionState.Allow);
                os.CreateObject<ScaleDefinition>();
                var mine = os.CreateObject<Customer>();
                mine.Name = "Mine";
                // Net is expected to come out as Gross minus Tare: 300 − 100 = 200 passes [Net] >
                // 100, 150 − 100 = 50 does not, and the 400 ticket has no customer, so exactly one
                // ticket should be visible.
                foreach (double gross in new[] { 300, 150, 400 }) {
                    var ticket = os.CreateObject<Ticket>();
                    ticket.Gross = gross;
                    ticket.Tare = 100;
                    ticket.Customer = gross == 400 ? null : mine;
                }
            })) {
                ListView tickets = SecurityApp.List<Ticket>(application);
                var own = (Ticket)tickets.Items.Cast<object>().Single();
                Assert.Equal(200, own.Net);
                Assert.ThrowsAny<Exception>(() => SecurityApp.List<ScaleDefinition>(application).Items.Count);
                Assert.True(DataManipulationRight.CanEdit(typeof(Ticket), "Gross", own, tickets.ObjectSpace));
                // 350 − 100 = 250 still satisfies the Write criterion, so this commit is expected
                // to pass.
                own.Gross = 350;
                tickets.ObjectSpace.CommitChanges();
                // The role grants nothing on Product, so adding one makes the next commit fail.
                tickets.ObjectSpace.CreateObject<Product>().Name = "New";
                Assert.Throws<ObjectLayerSecurityException>(() => tickets.ObjectSpace.CommitChanges());
                // Rolling back drops the refused Product, so the delete below is the only pending
                // change.
                tickets.ObjectSpace.Rollback();
                // The role allows Read and Write on tickets but not Delete.
                tickets.ObjectSpace.Delete(own);
                Assert.Throws<ObjectLayerSecurityException>(() => tickets.ObjectSpace.CommitChanges());
            }
        }
    }
}
