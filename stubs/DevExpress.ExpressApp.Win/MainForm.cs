// Stand-in for the framework's main window: navigation tree on the left, the chosen list view with its actions on the right;
// in ribbon style a ribbon, and the detail windows as its documents (MDI children) below.
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.ExpressApp.Win {
	public class MainForm : RibbonForm, IDocumentsHostWindow {
		readonly WinApplication application;
		readonly Window window;
		readonly TreeView navigation = new TreeView { Dock = DockStyle.Fill, Name = "Navigation", HideSelection = false };
		readonly ListViewControl listControl;
		readonly StatusStrip status = new StatusStrip();
		readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel { Name = "Status" };
		readonly DocumentManager documentManager = new DocumentManager();
		public MainForm(WinApplication application, Window window) {
			this.application = application;
			this.window = window;
			window.Template = this;
			Text = application.Title ?? application.ApplicationName;
			Width = 1000; Height = 650;
			StartPosition = FormStartPosition.CenterScreen;
			listControl = new ListViewControl(application) { Dock = DockStyle.Fill };
			var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
			split.Panel1.Controls.Add(navigation);
			split.Panel2.Controls.Add(listControl);
			status.Items.Add(statusLabel);
			var logOff = new Button { Text = "Log Off", Name = "LogOff", AutoSize = true, Dock = DockStyle.Bottom };
			logOff.Click += (s, e) => application.LogOff();
			if(application.Security != null) split.Panel1.Controls.Add(logOff);
			if(application.RibbonStyle) { IsMdiContainer = true; split.Dock = DockStyle.Top; split.Height = 260; }
			Controls.Add(split);
			Controls.Add(status);
			if(IsMdiContainer) Controls.Add(Ribbon = new RibbonControl { Name = "Ribbon" });
			MdiChildActivate += (s, e) => documentManager.View.ActivateDocument(ActiveMdiChild != null ? new BaseDocument { Control = ActiveMdiChild } : null);
			documentManager.View = new BaseView();
			split.SplitterDistance = 200;
			foreach(NavigationItemInfo item in application.GetNavigationItems()) {
				TreeNode group = navigation.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == item.Group) ?? navigation.Nodes.Add(item.Group, item.Group);
				group.Nodes.Add(new TreeNode(item.Caption) { Tag = item, Name = item.ViewId });
			}
			navigation.ExpandAll();
			navigation.AfterSelect += (s, e) => { var item = e.Node.Tag as NavigationItemInfo; if(item != null) ShowNavigationItem(item); };
			FormClosed += (s, e) => { if(window.View != null && !window.View.IsDisposed) window.View.Dispose(); };
		}
		public Window Window { get { return window; } }
		public DocumentManager DocumentManager { get { return documentManager; } }
		public TreeView Navigation { get { return navigation; } }
		public ListViewControl ListControl { get { return listControl; } }
		public View CurrentView { get { return window.View; } }
		public string StatusText { get { return statusLabel.Text; } }
		public void SetStatusText(string text) { statusLabel.Text = text; }

		// Opens the list view of the navigation item with this caption (or view id); null when there is none or it opens a detail view.
		public ListView ShowNavigationItem(string caption) {
			NavigationItemInfo item = application.GetNavigationItems().FirstOrDefault(i => i.Caption == caption || i.ViewId == caption);
			return item != null ? ShowNavigationItem(item) : null;
		}
		// A list view goes into this window; a detail view (My Details) opens in a detail window.
		ListView ShowNavigationItem(NavigationItemInfo item) {
			ListView current = window.View as ListView;
			if(current != null && current.Id == item.ViewId && !current.IsDisposed) return current;
			View created = application.CreateNavigationView(item);
			ListView view = created as ListView;
			if(view == null) {
				if(created != null) application.ShowViewStrategy.ShowView(new ShowViewParameters(created) { TargetWindow = TargetWindow.NewWindow }, null);
				return null;
			}
			ShowView(view);
			TreeNode node = navigation.Nodes.Find(item.ViewId, true).FirstOrDefault();
			if(node != null && navigation.SelectedNode != node) navigation.SelectedNode = node;
			return view;
		}
		// Puts the view into the main window: the old view is closed, controllers are activated for the new one.
		public void ShowView(View view) {
			View old = window.View;
			if(old != view) window.SetView(view);
			if(old != null && old != view && !old.IsDisposed) old.Dispose();
			ListView listView = view as ListView;
			if(listView != null) listControl.SetView(window, listView);
			Text = (application.Title ?? application.ApplicationName) + " - " + view.Caption;
		}
		public ActionBase FindAction(string id) { return window.FindAction(id); }
	}
}
