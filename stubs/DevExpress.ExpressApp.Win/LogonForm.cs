// Stand-in for the framework's logon window: user name and password bound to the security's logon parameters, Log On and Cancel.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Win {
	public class LogonForm : Form {
		readonly XafApplication application;
		readonly TextBox userNameBox = new TextBox { Name = "UserName", Width = 220 };
		readonly TextBox passwordBox = new TextBox { Name = "Password", Width = 220, UseSystemPasswordChar = true };
		readonly Label errorLabel = new Label { Name = "Error", ForeColor = Color.DarkRed, AutoSize = false, Width = 330, Height = 40 };
		readonly Button logOnButton = new Button { Text = "Log On", Name = "LogOn" };
		readonly Button cancelButton = new Button { Text = "Cancel", Name = "Cancel", DialogResult = DialogResult.Cancel };

		public LogonForm(XafApplication application) {
			this.application = application;
			Text = (application.Title ?? application.ApplicationName) + " - Log On";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10), Dock = DockStyle.Fill };
			layout.Controls.Add(new Label { Text = "User Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			layout.Controls.Add(userNameBox, 1, 0);
			layout.Controls.Add(new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
			layout.Controls.Add(passwordBox, 1, 1);
			layout.Controls.Add(errorLabel, 0, 2);
			layout.SetColumnSpan(errorLabel, 2);
			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(logOnButton);
			layout.Controls.Add(buttons, 0, 3);
			layout.SetColumnSpan(buttons, 2);
			Controls.Add(layout);
			AcceptButton = logOnButton;
			CancelButton = cancelButton;
			logOnButton.Click += (s, e) => { if(TryLogon()) { DialogResult = DialogResult.OK; Close(); } };
			userNameBox.Text = Convert.ToString(GetParameter("UserName"));
			var host = application as WinApplication;
			if(host != null) { errorLabel.Text = host.LogOffMessage; host.LogOffMessage = null; }
		}
		public string UserName { get { return userNameBox.Text; } set { userNameBox.Text = value; } }
		public string Password { get { return passwordBox.Text; } set { passwordBox.Text = value; } }
		public string ErrorMessage { get { return errorLabel.Text; } }

		object LogonParameters { get { return application.Security != null ? application.Security.LogonParameters : null; } }
		object GetParameter(string name) {
			object parameters = LogonParameters;
			PropertyInfo property = parameters != null ? parameters.GetType().GetProperty(name) : null;
			return property != null && property.CanRead ? property.GetValue(parameters, null) : null;
		}
		void SetParameter(string name, string value) {
			object parameters = LogonParameters;
			PropertyInfo property = parameters != null ? parameters.GetType().GetProperty(name) : null;
			if(property != null && property.CanWrite) property.SetValue(parameters, value, null);
		}
		// Writes the typed values into the logon parameters and logs on; a failure shows its message and leaves the form open.
		public bool TryLogon() {
			errorLabel.Text = string.Empty;
			SetParameter("UserName", userNameBox.Text);
			SetParameter("Password", passwordBox.Text);
			try {
				application.Logon();
				return true;
			}
			catch(Exception e) {
				errorLabel.Text = e.Message;
				passwordBox.Text = string.Empty;
				passwordBox.Focus();
				return false;
			}
		}
	}
}
