/*
 * Checks how XAF security over XPO treats a restricted user. A member denied by criteria reads as
 * null, and a later save does not overwrite the stored value. A refused commit can be followed by
 * a valid one on the same object space. The select rule turns the role's permissions into filter
 * and member criteria. Stored values are read back through a nonsecured object space made from the
 * same provider.
 */
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.Xpo.Adapters;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Metadata;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Security;
using Syderex.Tests.Syderex;
using Syderex.Win;
using Xunit;

namespace Syderex.Tests.SecurityXpo {
    // The rules under the secured object spaces: masks, what a commit writes back, and what a refused commit leaves.
    public class SecurityXpoRuleTests {
        /// <summary>
        /// Bypasses the permission checks so tests can see what was really stored; the cast throws
        /// InvalidCastException if the application's provider is not a SecuredObjectSpaceProvider.
        /// </summary>
        static IObjectSpace Nonsecured(XafApplication application) {
            return ((SecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace();
        }

        /// <summary>
        /// The role may read and write Customer but may not read Name where it equals 'Secret'. The
        /// seeded customer matches that criteria, so Name reads null and the per-member cache
        /// records a refusal for it.
        /// </summary>
        [Fact]
        public void MaskedMembersReadEmptyAndAreNotWrittenBack() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                role.AddTypePermission<Customer>("Read;Write", SecurityPermissionState.Allow);
                role.AddMemberPermission<Customer>(SecurityOperations.Read, "Name", "[Name] = 'Secret'", SecurityPermissionState.Deny);
                os.CreateObject<Customer>().Name = "Secret";
            })) {
                IObjectSpace os = application.CreateObjectSpace();
                Customer customer = os.GetObjects<Customer>().Single();
                Assert.Null(customer.Name);
                bool granted;
                Assert.True(new XpoIntegratedCachedRequestSecurityAdapterProvider().TryGetIsGrantedCache(customer, "Name", out granted));
                Assert.False(granted);
                // Marking the object modified makes the commit consider its members; the
                // nonsecured read afterwards proves the null seen here was not saved over
                // 'Secret'.
                os.SetModified(customer);
                os.CommitChanges();
                Assert.Equal("Secret", Nonsecured(application).GetObjects<Customer>().Single().Name);
            }
        }

        /// <summary>
        /// User may not rename itself, so the first commit throws ObjectLayerSecurityException.
        /// After the name is restored, a second commit on the same object space must succeed and
        /// store the flag change.
        /// </summary>
        [Fact]
        public void RefusedCommitPutsTheDataBackSoTheNextCommitWritesOnlyItsOwnChanges() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                IObjectSpace os = application.CreateObjectSpace();
                PermissionPolicyUser user = os.GetObjects<PermissionPolicyUser>().Single();
                user.UserName = "Other";
                Assert.Throws<ObjectLayerSecurityException>(() => os.CommitChanges());
                user.UserName = "User";
                user.ChangePasswordOnFirstLogon = true;
                // Under this user's permissions Roles reads empty; the logon again below, which
                // still finds exactly one user, shows the commit left the user able to log on and
                // read itself.
                Assert.Empty(user.Roles);
                os.CommitChanges();
                Assert.True(SecurityApp.Find<PermissionPolicyUser>(Nonsecured(application), "UserName", "User").ChangePasswordOnFirstLogon);
                application.LogOff();
                application.Logon(new AuthenticationStandardLogonParameters("User", ""));
                Assert.Single(application.CreateObjectSpace().GetObjects<PermissionPolicyUser>());
            }
        }

        /// <summary>
        /// Builds the select rule straight from the XPO dictionary and the user's select security.
        /// PermissionPolicyRole has no permission, so its filter is the always-false '1 = 0';
        /// Customer is readable, so no filter is returned (false).
        /// </summary>
        [Fact]
        public void RuleFiltersDeniedClassesAndMasksMembersByTheirCriteria() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                role.AddTypePermission<Customer>(SecurityOperations.Read, SecurityPermissionState.Allow);
                role.AddMemberPermission<Customer>(SecurityOperations.Read, "Name", "[Name] = 'Secret'", SecurityPermissionState.Deny);
            })) {
                XPDictionary dictionary = XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary;
                var rule = new SecurityRule2(dictionary, SecurityApp.Security.CreateSelectDataSecurity());
                // Four nulls and a fresh UnitOfWork are enough for the rule calls below to
                // succeed.
                var context = new SecurityContext(null, null, null, null, new UnitOfWork());
                XPClassInfo role = dictionary.GetClassInfo(typeof(PermissionPolicyRole)), customer = dictionary.GetClassInfo(typeof(Customer));
                CriteriaOperator criteria;
                Assert.True(rule.GetSelectFilterCriteria(context, role, out criteria));
                Assert.Equal("1 = 0", criteria.ToString());
                Assert.False(rule.GetSelectFilterCriteria(context, customer, out criteria));
                // For the role's Name the member expression is a constant operand; for Customer's
                // Name the deny criteria becomes an Iif that yields null wherever [Name] =
                // 'Secret', so a row named 'Secret' reads null and 'Acme' reads 'Acme'.
                Assert.True(rule.GetSelectMemberExpression(context, role, role.GetMember("Name"), out criteria));
                Assert.IsType<OperandValue>(criteria);
                Assert.True(rule.GetSelectMemberExpression(context, customer, customer.GetMember("Name"), out criteria));
                Assert.Equal("Iif(Not ([Name] = 'Secret'), [Name], null)", criteria.ToString());
            }
        }
    }
}
