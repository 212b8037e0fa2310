// Stand-in for the framework's desktop application: logon form, then the main window, with views shown in plain WinForms windows.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Win {
	public partial class WinApplication : XafApplication {
		bool restartAfterLogOff;
		// Shows an error text; a test may replace it to run without a person.
		public static Action<string> ShowErrorMessage = message => MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		// Asks a yes/no question; a test may replace it.
		public static Func<string, bool> Confirm = question => MessageBox.Show(question, "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

		public MainForm MainForm { get; private set; }
		protected override ShowViewStrategyBase CreateShowViewStrategy() { return new WinShowViewStrategy(this); }

		// Logon form (when the security needs logon parameters), then the main window; after LogOff the logon form comes again.
		public void Start() {
			if(!IsSetupComplete) Setup();
			do {
				restartAfterLogOff = false;
				if(!ShowLogon()) return;
				MainForm form = CreateMainForm();
				System.Windows.Forms.Application.Run(form);
			} while(restartAfterLogOff);
		}
		bool ShowLogon() {
			if(Security == null || !Security.NeedLogonParameters) { Logon(); return true; }
			using(var form = new LogonForm(this)) return form.ShowDialog() == DialogResult.OK;
		}
		// Builds the main window (not shown); the host or a test shows it.
		public MainForm CreateMainForm() {
			Window window = CreateMainWindow();
			MainForm = new MainForm(this, window);
			MainForm.Load += (s, e) => SystemModule.ChangePasswordController.AskAtLogon(this);
			MainForm.FormClosed += (s, e) => { if(MainWindow == window) { MainWindow = null; window.Dispose(); } MainForm = null; };
			return MainForm;
		}
		// A detail window opens as a document of the main window when that is a documents host (ribbon style).
		public void ShowForm(Form form, Form owner) {
			if(MainForm != null && MainForm.IsMdiContainer && form is DetailForm) { form.MdiParent = MainForm; form.Show(); }
			else form.Show(owner);
		}
		// The main window's last message, kept for the logon form that follows the log-off.
		public string LogOffMessage { get; internal set; }
		protected override void OnLoggingOff() {
			restartAfterLogOff = MainForm != null;
			MainForm form = MainForm;
			LogOffMessage = form != null ? form.StatusText : null;
			base.OnLoggingOff();
			if(form != null && !form.IsDisposed) form.Close();
		}
	}

	public class WinShowViewStrategy : ShowViewStrategyBase {
		public WinShowViewStrategy(WinApplication application) : base(application) { }
		WinApplication WinApplication { get { return (WinApplication)Application; } }
		protected override void ShowWindow(Window window, bool modal, Frame sourceFrame) {
			Form form = window.View is DetailView ? (Form)new DetailForm(WinApplication, window) : new ListForm(WinApplication, window);
			window.Template = form;
			if(modal) { form.ShowDialog(); form.Dispose(); }
			else WinApplication.ShowForm(form, null);
		}
		protected override void ShowViewInFrame(Frame frame, View view) {
			MainForm main = WinApplication.MainForm;
			if(main != null && frame == WinApplication.MainWindow) main.ShowView(view);
		}
		protected override void ShowMessageCore(string message, InformationType type, int displayInterval) {
			base.ShowMessageCore(message, type, displayInterval);
			MainForm main = WinApplication.MainForm;
			if(main != null && !main.IsDisposed) main.SetStatusText(message);
		}
	}
}
