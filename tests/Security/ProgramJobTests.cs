/*
 * Defines SecurityApp, helpers used by this file's tests and by EvaluationJobTests, and tests of
 * the running program's security. Those tests cover navigation and lists for User and Admin,
 * object and member criteria in list views, navigation by item path, the security diagnostic
 * action, and the security module's controllers and model updates. SecurityApp.StartAsUser lets a
 * test change the Default role and seed data before User logs on, so the changed permissions are
 * the ones loaded at logon.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo.Exceptions;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Syderex;
using Syderex.Win;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;

namespace Syderex.Tests.Security {
    static class SecurityApp {
        public const string MyDetails = "Application/NavigationItems/Items/Default/Items/MyDetails";
        /// <summary>
        /// A direct cast: it throws if the running strategy is of another type.
        /// </summary>
        public static SecurityStrategyComplex Security { get { return (SecurityStrategyComplex)SecuritySystem.Instance; } }
        // The program's application: the seeded data changed first (in a nonsecured object space), then User logs on.
        public static SyderexWindowsFormsApplication StartAsUser(Action<PermissionPolicyRole, IObjectSpace> prepare = null) {
            SyderexWindowsFormsApplication application = TestApp.Start();
            if (prepare != null) {
                // Changes go through a nonsecured space so that prepare can edit the role and
                // create objects User could not.
                using (IObjectSpace objectSpace = ((INonsecuredObjectSpaceProvider)application.ObjectSpaceProvider).CreateNonsecuredObjectSpace()) {
                    prepare(Find<PermissionPolicyRole>(objectSpace, "Name", "Default"), objectSpace);
                    // Committed before Logon, so the permissions read at logon include these
                    // changes.
                    objectSpace.CommitChanges();
                }
            }
            application.Logon(new AuthenticationStandardLogonParameters { UserName = "User", Password = "" });
            return application;
        }
        public static T Find<T>(IObjectSpace objectSpace, string property, string value) {
            // Finds by an equality BinaryOperator on one property.
            return objectSpace.FindObject<T>(new BinaryOperator(property, value));
        }
        public static ListView List<T>(XafApplication application) {
            // Each call creates a new object space for the list view.
            return application.CreateListView(application.CreateObjectSpace(), typeof(T), true);
        }
    }

    // The security jobs in the running program (Program.CreateApplication, the seeded Admin and User).
    public class ProgramJobTests {
        [Fact]
        public void UserSeesOwnRecordAndMyDetailsAdminSeesAll() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                // User's navigation holds only My Details, the users list only User's own record,
                // and the roles list nothing.
                Assert.Equal(new[] { "Default/My Details" }, application.GetNavigationItems().Select(i => i.ToString()));
                Assert.Equal(new[] { "User" }, SecurityApp.List<PermissionPolicyUser>(application).Items.Cast<PermissionPolicyUser>().Select(u => u.UserName));
                Assert.Empty(SecurityApp.List<PermissionPolicyRole>(application).Items);
                var details = (DetailView)application.CreateNavigationView(application.GetNavigationItems().Single());
                var user = (PermissionPolicyUser)details.CurrentObject;
                Assert.Equal("User", user.UserName);
                // Only ChangePasswordOnFirstLogon is editable in User's details. SetPassword still
                // commits because StoredPassword is writable on User's record, while a changed
                // UserName is rejected at commit.
                Assert.Equal(new[] { "ChangePasswordOnFirstLogon" }, details.Items.Where(e => !e.IsReadOnly).Select(e => e.PropertyName));
                user.ChangePasswordOnFirstLogon = true;
                user.SetPassword("new");
                details.ObjectSpace.CommitChanges();
                user.UserName = "Other";
                Assert.Throws<ObjectLayerSecurityException>(() => details.ObjectSpace.CommitChanges());
            }
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "Admin")) {
                // Admin's first three items are Roles, Users and My Details, and Ticket appears as
                // well.
                Assert.Equal(new[] { "Default/Roles", "Default/Users", "Default/My Details" }, application.GetNavigationItems().Take(3).Select(i => i.ToString()));
                Assert.Contains("Syderex/Ticket", application.GetNavigationItems().Select(i => i.ToString()));
                var roles = (ListView)application.CreateNavigationView(application.GetNavigationItems().First());
                Assert.Equal(new[] { "Administrators", "Default" }, roles.Items.Cast<PermissionPolicyRole>().Select(r => r.Name).OrderBy(n => n));
                DetailView details = application.CreateDetailView(roles.ObjectSpace, roles.Items[0]);
                // Every item in Admin's role details is editable, and a policy change commits
                // without error.
                Assert.All(details.Items, e => Assert.False(e.IsReadOnly));
                ((PermissionPolicyRole)roles.Items[0]).PermissionPolicy = SecurityPermissionPolicy.ReadOnlyAllByDefault;
                roles.ObjectSpace.CommitChanges();
            }
        }

        [Fact]
        public void ListViewsApplyObjectAndMemberCriteria() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                // Default gets navigation to Customer, read on every Customer except Hidden, and a
                // read deny on the Name of Secret; three customers are seeded.
                role.AddTypePermission<Customer>(SecurityOperations.Navigate, SecurityPermissionState.Allow);
                role.AddObjectPermission<Customer>(SecurityOperations.Read, "[Name] <> 'Hidden'", SecurityPermissionState.Allow);
                role.AddMemberPermission<Customer>(SecurityOperations.Read, "Name", "[Name] = 'Secret'", SecurityPermissionState.Deny);
                foreach (string name in new[] { "Open", "Secret", "Hidden" }) os.CreateObject<Customer>().Name = name;
            })) {
                ISelectDataSecurity security = SecurityApp.Security.CreateSelectDataSecurity();
                Assert.Equal(new[] { "[Name] <> 'Hidden'" }, security.GetObjectCriteria(typeof(Customer)));
                // The member criteria combine the object criteria with the negated member deny.
                Assert.Equal(new[] { "([Name] <> 'Hidden') And (Not ([Name] = 'Secret'))" }, security.GetMemberCriteria(typeof(Customer), "Name"));
                // Ticket has no permission and gets "1 = 0"; ModelDifference gets no criteria,
                // meaning no filter.
                Assert.Equal(new[] { "1 = 0" }, security.GetObjectCriteria(typeof(Ticket)));
                Assert.Empty(security.GetObjectCriteria(typeof(ModelDifference)));
                using (MainForm main = application.CreateMainForm()) {
                    main.Show();
                    ListView customers = main.ShowNavigationItem("Customer");
                    // In the grid Hidden is absent and Secret's name is masked as "*******";
                    // sorted, the mask comes before "Open".
                    string[] cells = main.ListControl.Grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Name"].Value).OrderBy(n => n).ToArray();
                    Assert.Equal(new[] { "*******", "Open" }, cells);
                    main.Close();
                }
            }
        }

        [Fact]
        public void NavigationGoesByItemPathParentsThenTypes() {
            const string syderex = "Application/NavigationItems/Items/Syderex";
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                // Navigation is allowed on the Syderex group and denied on its Ticket list view,
                // and a type-level Navigate grant on roles adds the Roles item.
                role.AddNavigationPermission(syderex, SecurityPermissionState.Allow);
                role.AddNavigationPermission(syderex + "/Items/Ticket_ListView", SecurityPermissionState.Deny);
                role.AddTypePermission<PermissionPolicyRole>(SecurityOperations.Navigate, SecurityPermissionState.Allow);
            })) {
                // The group allow brings Customer, Product and ScaleDefinition, Ticket drops out
                // through its own deny, and Users stays hidden.
                Assert.Equal(new[] { "Default/Roles", "Default/My Details", "Syderex/Customer", "Syderex/Product", "Syderex/ScaleDefinition" },
                    application.GetNavigationItems().Select(i => i.ToString()));
                // The Default parent path is granted, while its User_ListView item is not.
                Assert.True(SecuritySystem.IsGranted(new NavigationPermissionRequest("Application/NavigationItems/Items/Default", null)));
                Assert.False(SecuritySystem.IsGranted(new NavigationPermissionRequest("Application/NavigationItems/Items/Default/Items/User_ListView", typeof(PermissionPolicyUser))));
                // The concatenation has no slash and gives ".../SyderexReports", a path outside
                // the allowed group, so it is denied.
                Assert.False(SecuritySystem.IsGranted(new NavigationPermissionRequest(syderex + "Reports", typeof(PermissionPolicyUser))));
            }
        }

        [Fact]
        public void SecurityDiagnosticItemShowsTheDiagnosticLog() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "User")) {
                // A base show-view strategy records the windows it opens, so the diagnostic window
                // can be read from Windows.
                application.ShowViewStrategy = new ShowViewStrategyBase(application);
                Window window = application.CreateWindow(TemplateContext.View, null, true, false);
                window.SetView(application.CreateNavigationView(application.GetNavigationItems().Single()));
                // The diagnostic controller offers one choice; executing it opens a window whose
                // object carries the log as XML.
                var action = (SingleChoiceAction)window.GetController<DiagnosticInfoController>().Actions.Single();
                ChoiceActionItem item = action.Items.Single();
                Assert.Equal("Security Diagnostic", item.Caption);
                action.DoExecute(item);
                var info = (SecurityDiagnosticInfoObject)application.ShowViewStrategy.Windows.Single().View.CurrentObject;
                Assert.Contains("<ObjectCriteria TargetType=\"" + typeof(PermissionPolicyUser).FullName + "\" Operation=\"Read\"", info.DiagnosticLog);
                Assert.Contains("<PermissionRequestProcessor IsGranted=\"True\" />", info.DiagnosticLog);
                // Disposing the window clears the action's items.
                window.Dispose();
                Assert.Empty(action.Items);
            }
        }

        [Fact]
        public void SecurityDiagnosticOfAHiddenMemberAgreesWithIsGranted() {
            using (SyderexWindowsFormsApplication application = SecurityApp.StartAsUser((role, os) => {
                role.AddTypePermission<Customer>(SecurityOperations.Read, SecurityPermissionState.Allow);
                role.AddMemberPermission<Customer>(SecurityOperations.Read, "Name", "[Name] = 'Secret'", SecurityPermissionState.Deny);
                os.CreateObject<Customer>().Name = "Secret";
            })) {
                application.ShowViewStrategy = new ShowViewStrategyBase(application);
                IObjectSpace objectSpace = application.CreateObjectSpace();
                Customer customer = objectSpace.GetObjects<Customer>().Single();
                Window window = application.CreateWindow(TemplateContext.View, null, true, false);
                window.SetView(application.CreateDetailView(objectSpace, customer));
                var action = (SingleChoiceAction)window.GetController<DiagnosticInfoController>().Actions.Single();
                action.DoExecute(action.Items.Single());
                var info = (SecurityDiagnosticInfoObject)application.ShowViewStrategy.Windows.Single().View.CurrentObject;
                // Selecting the Name member adds its check to the log, which must report the same
                // denial that IsGranted returns.
                info.Member = info.MembersDataSource.Single(m => m.Name == "Name");
                Assert.False(SecuritySystem.IsGranted(new PermissionRequest(objectSpace, typeof(Customer), SecurityOperations.Read, customer, "Name")));
                Assert.Contains("<PermissionRequestProcessor IsGranted=\"False\" />", info.DiagnosticLog);
                window.Dispose();
            }
        }

        [Fact]
        public void ControllersAndModelUpdatersOfTheSecurityModuleWork() {
            using (SyderexWindowsFormsApplication application = TestApp.Start(userName: "Admin")) {
                var model = (ModelNode)application.Model;
                // The security module adds localization for ObjectAccess values and the
                // all-business-classes caption, and captions for the Default navigation items.
                ModelNode enums = model["Localization"]["Enums"][typeof(ObjectAccess).FullName];
                Assert.Equal(Enum.GetNames(typeof(ObjectAccess)), enums.Nodes.Select(n => n.Value));
                Assert.Equal(PermissionTargetBusinessClassListConverter.CommonBaseObjectTypeCaption, model["Localization"]["Security"]["AllBusinessClasses"].Value);
                ModelNode defaultItems = ((ModelNode)model.NavigationItems)["Items"]["Default"]["Items"];
                Assert.Equal(new[] { "My Details", "Roles", "Users" }, new[] { "MyDetails", "Role_ListView", "User_ListView" }.Select(id => defaultItems[id].Caption));

                IObjectSpace objectSpace = application.CreateObjectSpace();
                var role = SecurityApp.Find<PermissionPolicyRole>(objectSpace, "Name", "Default");
                Window window = application.CreateWindow(TemplateContext.View, null, true, false);
                // A detail view of one of Default's type permissions activates both permission
                // controllers.
                window.SetView(application.CreateDetailView(objectSpace, role.TypePermissions.First()));
                Assert.True(window.GetController<SavePersistentPermissionController>().IsActivated);
                Assert.True(window.GetController<DetectChangeOnCreateController>().IsActivated);
                // Marking an unrelated SecurityPermission modified still makes the role's first
                // type permission count as an object to save.
                objectSpace.SetModified(new SecurityPermission(PermissionState.None));
                Assert.True(objectSpace.IsObjectToSave(role.TypePermissions.First()));
                window.Dispose();

                Window main = application.CreateMainWindow();
                Assert.True(main.GetController<CheckCurrentUserIsDeletedController>().IsActivated);
                // Deleting Admin from a separate object space while Admin is logged on logs the
                // application off and leaves the deletion message in the show-view strategy.
                using (IObjectSpace users = application.CreateObjectSpace()) {
                    users.Delete(SecurityApp.Find<PermissionPolicyUser>(users, "UserName", "Admin"));
                    users.CommitChanges();
                }
                Assert.False(application.IsLoggedOn);
                Assert.Equal("The 'Admin' user account is deleted. Please, log in using another account.", application.ShowViewStrategy.LastMessage);
            }
        }
    }
}
