/*
 * Drives the program's Windows Forms UI the way a user does, through helpers on MainForm,
 * DetailForm, NestedListControl and LogonForm, and checks that security edits made in windows take
 * effect. Admin grants Ticket to the Default role, and User changes a password at logon and again
 * in My Details. A deleted current user is logged off with a message on the logon form, and a new
 * user keeps a typed name after a role is linked. Tests spanning two sessions share one file from
 * TestApp.NewDataFile, so what the first session saves is what the second loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Localization;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using Syderex.Module.BusinessObjects;
using Syderex.Tests.Syderex;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;

namespace Syderex.Tests.Security {
    // The security jobs in the program's windows, driven as a user drives them.
    public class HostSecurityTests {
        /// <summary>
        /// Looks up the localized text for a security exception id, so the expected errors follow
        /// the current localization.
        /// </summary>
        static string Message(SecurityExceptionId id) {
            return ExceptionLocalizerTemplate<SecurityExceptionResourceLocalizer, SecurityExceptionId>.GetExceptionMessage(id);
        }
        /// <summary>
        /// The template of the most recently opened window, cast to DetailForm; this is how dialogs
        /// opened by actions are reached.
        /// </summary>
        static DetailForm LastWindow(XafApplication application) {
            return (DetailForm)application.ShowViewStrategy.Windows.Last().Template;
        }
        // A click on an action bar button (those buttons take no focus).
        static void Click(Control button) {
            // Invokes the protected Control.OnClick by reflection, raising Click on any control
            // type.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }
        /// <summary>
        /// Reads a grid cell's value cast to string.
        /// </summary>
        static string Cell(NestedListControl list, int row, string column) { return (string)list.Grid.Rows[row].Cells[column].Value; }

        [Fact]
        public void AdminGivesTheDefaultRoleTicketInItsFormAndUserSeesTicket() {
            string dataFile = TestApp.NewDataFile();
            using (var application = TestApp.Start(dataFile, "Admin"))
            using (MainForm main = application.CreateMainForm()) {
                main.Show();
                ListView roles = main.ShowNavigationItem("Roles");
                DetailForm roleForm = main.ListControl.OpenObject(roles.Items.Cast<PermissionPolicyRole>().Single(r => r.Name == "Default"));
                var typePermissions = (NestedListControl)roleForm.Controls.Find("TypePermissions", true).Single();
                // Counting rows first gives the index of the new permission's row, which is
                // appended at before.
                int before = typePermissions.Grid.Rows.Count;
                DetailForm permissionForm = typePermissions.NewObject();
                permissionForm.SetEditorValue("TargetType", typeof(Ticket));
                permissionForm.SetEditorValue("ReadState", SecurityPermissionState.Allow);
                permissionForm.SetEditorValue("NavigateState", SecurityPermissionState.Allow);
                Assert.True(permissionForm.SaveAndClose());
                Assert.Equal(before + 1, typePermissions.Grid.Rows.Count);
                Assert.Equal("Ticket", Cell(typePermissions, before, "TargetType"));
                var users = (NestedListControl)roleForm.Controls.Find("Users", true).Single();
                // The link dialog lists only users not yet in Default, here just Admin. Checking
                // it and pressing OK puts Admin beside User.
                Form link = users.Link();
                var candidates = (CheckedListBox)link.Controls["Objects"];
                Assert.Equal(new[] { "Admin" }, candidates.Items.Cast<string>());
                candidates.SetItemChecked(0, true);
                ((Button)link.Controls["OK"]).PerformClick();
                Assert.Equal(new[] { "Admin", "User" }, Enumerable.Range(0, 2).Select(i => Cell(users, i, "UserName")).OrderBy(n => n));
                // Saving the role commits both the Ticket type permission and the new user link to
                // the shared file.
                Assert.True(roleForm.SaveAndClose());
            }
            // A new session as User on the same file sees Ticket under Syderex, because Default
            // now allows Read and Navigate on it.
            using (var application = TestApp.Start(dataFile, "User"))
            using (MainForm main = application.CreateMainForm()) {
                main.Show();
                Assert.Contains("Ticket", main.Navigation.Nodes["Syderex"].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.NotNull(main.ShowNavigationItem("Ticket"));
            }
        }

        [Fact]
        public void UserSetsANewPasswordAtLogonWhenAskedThenChangesItInMyDetails() {
            string dataFile = TestApp.NewDataFile();
            var errors = new List<string>();
            // Errors are collected instead of shown, and the original handler is restored in
            // finally.
            Action<string> showError = WinApplication.ShowErrorMessage;
            WinApplication.ShowErrorMessage = errors.Add;
            try {
                using (var application = TestApp.Start(dataFile, "Admin"))
                using (MainForm main = application.CreateMainForm()) {
                    main.Show();
                    ListView users = main.ShowNavigationItem("Users");
                    DetailForm user = main.ListControl.OpenObject(users.Items.Cast<PermissionPolicyUser>().Single(u => u.UserName == "User"));
                    // Admin sets the flag so that User is asked for a new password at the next
                    // logon.
                    user.SetEditorValue("ChangePasswordOnFirstLogon", true);
                    Assert.True(user.SaveAndClose());
                }
                using (var application = TestApp.Start(dataFile, "User")) {
                    using (MainForm main = application.CreateMainForm()) {
                        main.Show();
                        // Right after the main form is shown, the last window is the
                        // change-password-on-logon dialog, owned by the main form.
                        DetailForm dialog = LastWindow(application);
                        Assert.Equal(typeof(ChangePasswordOnLogonParameters), dialog.View.CurrentObject.GetType());
                        Assert.Same(main, dialog.Owner);
                        // Three attempts against the empty old password. "" and "" is rejected as
                        // equal to the old password, "a" and "b" as different, and "a" and "a" is
                        // accepted, which closes the dialog.
                        foreach (var attempt in new[] { new[] { "", "" }, new[] { "a", "b" }, new[] { "a", "a" } }) {
                            dialog.SetEditorValue("NewPassword", attempt[0]);
                            dialog.SetEditorValue("ConfirmPassword", attempt[1]);
                            Click(dialog.ActionsPanel.Controls["DialogOK"]);
                        }
                        Assert.True(dialog.IsDisposed);
                        main.ShowNavigationItem("My Details");
                        DetailForm details = LastWindow(application);
                        // The flag is cleared once a new password has been set.
                        Assert.False((bool)((CheckBox)details.GetEditorControl("ChangePasswordOnFirstLogon")).Checked);
                        Click(details.ActionsPanel.Controls["ChangeMyPassword"]);
                        dialog = LastWindow(application);
                        // In My Details the old password "wrong" fails with OldPasswordIsWrong,
                        // and "a" then changes the password to "b", which closes the dialog.
                        foreach (string old in new[] { "wrong", "a" }) {
                            dialog.SetEditorValue("OldPassword", old);
                            dialog.SetEditorValue("NewPassword", "b");
                            dialog.SetEditorValue("ConfirmPassword", "b");
                            Click(dialog.ActionsPanel.Controls["DialogOK"]);
                        }
                        Assert.True(dialog.IsDisposed);
                        // The errors arrive in the order of the attempts: the two from logon
                        // first, then the one from My Details.
                        Assert.Equal(new[] { SecurityExceptionId.NewPasswordIsEqualToOldPassword, SecurityExceptionId.PasswordsAreDifferent, SecurityExceptionId.OldPasswordIsWrong }.Select(Message), errors);
                        details.Close();
                        ((Button)main.Controls.Find("LogOff", true).Single()).PerformClick();
                    }
                    // After logging off, the logon form rejects the old password "a" and accepts
                    // "b".
                    using (var logon = new LogonForm(application)) {
                        logon.UserName = "User";
                        logon.Password = "a";
                        Assert.False(logon.TryLogon());
                        logon.Password = "b";
                        Assert.True(logon.TryLogon());
                    }
                    // User's navigation is unchanged and still holds only My Details.
                    Assert.Equal(new[] { "Default/My Details" }, application.GetNavigationItems().Select(i => i.ToString()));
                }
            }
            finally { WinApplication.ShowErrorMessage = showError; }
        }

        [Fact]
        public void DeletedUserMessageStaysOnTheLogonFormAfterTheLogOff() {
            using (var application = TestApp.Start(userName: "Admin")) {
                using (MainForm main = application.CreateMainForm()) {
                    main.Show();
                    ListView users = main.ShowNavigationItem("Users");
                    // Admin deletes its own account, which disposes the main form and logs the
                    // application off.
                    main.ListControl.Select(users.Items.Cast<PermissionPolicyUser>().Single(u => u.UserName == "Admin"));
                    Assert.True(main.ListControl.DeleteSelected());
                    Assert.True(main.IsDisposed);
                }
                Assert.False(application.IsLoggedOn);
                using (var logon = new LogonForm(application)) {
                    // A logon form opened afterwards still shows the deletion message.
                    Assert.Equal("The 'Admin' user account is deleted. Please, log in using another account.", logon.ErrorMessage);
                }
            }
        }
    
        [Fact]
        public void TypedUserNameStaysWhenARoleIsLinkedAndIsSaved() {
            string dataFile = TestApp.NewDataFile();
            using (var application = TestApp.Start(dataFile, "Admin"))
            using (MainForm main = application.CreateMainForm()) {
                main.Show();
                main.ShowNavigationItem("Users");
                DetailForm user = main.ListControl.NewObject();
                user.SetEditorValue("UserName", "Carol");
                var roles = (NestedListControl)user.Controls.Find("Roles", true).Single();
                Form link = roles.Link();
                var candidates = (CheckedListBox)link.Controls["Objects"];
                // Administrators is chosen by its caption rather than by position.
                candidates.SetItemChecked(candidates.Items.IndexOf("Administrators"), true);
                ((Button)link.Controls["OK"]).PerformClick();
                // Runs pending UI messages, so any refresh triggered by the link happens before
                // the typed name is checked.
                Application.DoEvents();
                Assert.Equal("Carol", user.GetEditorControl("UserName").Text);
                Assert.True(user.SaveAndClose());
            }
            // A new session as Carol shows that the user and its single Administrators role were
            // saved.
            using (var application = TestApp.Start(dataFile, "Carol"))
                Assert.Equal("Administrators", application.CreateObjectSpace().GetObjects<PermissionPolicyUser>().Single(u => u.UserName == "Carol").Roles.Single().Name);
        }
    }
}
