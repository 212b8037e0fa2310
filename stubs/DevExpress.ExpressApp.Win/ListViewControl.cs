// Stand-in for the framework's list editor: a plain DataGridView over a list view's GridListEditor, with New, Delete and Refresh buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.ExpressApp.Win {
	public class ListViewControl : UserControl {
		readonly WinApplication application;
		/// <summary>
		/// Grid cells are always read-only, and the list view model's AllowEdit is not read,
		/// whereas the framework's grid list editor allows inline editing when AllowEdit is on.
		/// </summary>
		readonly DataGridView grid = new DataGridView {
			Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
			SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
			RowHeadersVisible = false, Name = "Grid"
		};
		readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
		readonly ActionsPanel actionsPanel = new ActionsPanel();
		ListView view;
		GridListEditor editor;
		Frame frame;
		bool filling;
		DateTime cellClickTime;
		public ListViewControl(WinApplication application) {
			this.application = application;
			var newButton = new Button { Text = "New", Name = "New", AutoSize = true };
			var deleteButton = new Button { Text = "Delete", Name = "Delete", AutoSize = true };
			var refreshButton = new Button { Text = "Refresh", Name = "Refresh", AutoSize = true };
			newButton.Click += (s, e) => NewObject();
			deleteButton.Click += (s, e) => { if(view != null && view.SelectedObjects.Count > 0 && WinApplication.Confirm("Delete the selected object(s)?")) DeleteSelected(); };
			refreshButton.Click += (s, e) => RefreshList();
			buttons.Controls.AddRange(new Control[] { newButton, deleteButton, refreshButton });
			Controls.Add(grid);
			Controls.Add(actionsPanel);
			Controls.Add(buttons);
			grid.SelectionChanged += (s, e) => { if(!filling && view != null) { view.SetSelection(SelectedRowObjects()); actionsPanel.UpdateEnabled(); } };
			grid.CellDoubleClick += (s, e) => { if(e.RowIndex >= 0) OpenObject(grid.Rows[e.RowIndex].Tag); };
			grid.CurrentCellChanged += (s, e) => { if(!filling) ShowCellEditor(); };
			grid.CellMouseDown += (s, e) => cellClickTime = DateTime.UtcNow;
			grid.KeyDown += CloseCellEditorOnEscape;
			grid.Scroll += (s, e) => { if(editor != null) editor.GridView.HideEditor(); };
		}
		public DataGridView Grid { get { return grid; } }
		public ActionsPanel ActionsPanel { get { return actionsPanel; } }
		public ListView View { get { return view; } }
		// Shows the frame's list view: columns for its visible members, one row per object, and the frame's active actions.
		public void SetView(Frame frame, ListView listView) {
			if(view != null) view.CollectionChanged -= View_CollectionChanged;
			this.frame = frame;
			view = listView;
			view.CollectionChanged += View_CollectionChanged;
			view.Editor = editor = new GridListEditor(listView);
			foreach(GridColumn column in editor.GridView.Columns.Where(c => c.ColumnEdit != null)) column.ColumnEdit.ReadOnly = grid.ReadOnly;
			view.SetControl(this);
			FillGrid();
			view.CreateControls();
			actionsPanel.Build(frame);
		}
		void View_CollectionChanged(object sender, EventArgs e) {
			if(IsHandleCreated && InvokeRequired) BeginInvoke(new Action(FillGrid)); else FillGrid();
		}
		List<object> SelectedRowObjects() { return grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => r.Tag).ToList(); }
		public void FillGrid() {
			if(view == null || view.IsDisposed) return;
			filling = true;
			editor.GridView.HideEditor();
			try {
				var selected = view.SelectedObjects.Cast<object>().ToList();
				IList<IMemberInfo> columns = view.Columns;
				grid.Rows.Clear();
				grid.Columns.Clear();
				foreach(IMemberInfo member in columns) grid.Columns.Add(member.Name, member.DisplayName);
				foreach(object obj in view.CollectionSource.List) {
					int index = grid.Rows.Add(columns.Select(m => (object)CellText(m, obj)).ToArray());
					grid.Rows[index].Tag = obj;
				}
				grid.ClearSelection();
				grid.CurrentCell = null;
				foreach(DataGridViewRow row in grid.Rows) if(selected.Contains(row.Tag)) row.Selected = true;
			}
			finally { filling = false; }
			view.SetSelection(SelectedRowObjects());
			actionsPanel.UpdateEnabled();
		}
		// A member the security does not let be read shows the protected content text; a column with a cell editor shows its display text.
		string CellText(IMemberInfo member, object obj) {
			if(!DataManipulationRight.CanRead(view.ObjectTypeInfo.Type, member.Name, obj, view.ObjectSpace)) return application.Model.ProtectedContentText;
			GridColumn column = editor.GridView.Columns.FirstOrDefault(c => c.FieldName == member.Name && c.ColumnEdit != null);
			return column != null ? column.ColumnEdit.GetDisplayText(SafeValue(member, obj)) : DevExpress.ExpressApp.View.GetDisplayText(SafeValue(member, obj));
		}
		// The current cell of a column with a cell editor opens that editor over the cell. Escape closes it; a click on it that completes
		// a double-click on the cell (or a double-click in it) opens the row's object.
		void ShowCellEditor() {
			editor.GridView.HideEditor();
			DataGridViewCell cell = grid.CurrentCell;
			if(cell == null || !editor.GridView.Columns.Any(c => c.FieldName == grid.Columns[cell.ColumnIndex].Name && c.ColumnEdit != null)) return;
			Control edit = editor.GridView.ShowEditor(grid.Rows[cell.RowIndex].Tag, grid.Columns[cell.ColumnIndex].Name);
			System.Drawing.Rectangle bounds = grid.GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, false);
			edit.SetBounds(bounds.X, bounds.Y, bounds.Width, Math.Max(bounds.Height, edit.Height));
			grid.Controls.Add(edit);
			object row = grid.Rows[cell.RowIndex].Tag;
			foreach(Control part in edit.Controls.Cast<Control>().Concat(new[] { edit })) {
				part.KeyDown += CloseCellEditorOnEscape;
				part.MouseDown += (s, e) => { if(e.Clicks > 1 || (DateTime.UtcNow - cellClickTime).TotalMilliseconds <= SystemInformation.DoubleClickTime) OpenObject(row); };
			}
		}
		void CloseCellEditorOnEscape(object sender, KeyEventArgs e) {
			if(e.KeyCode == Keys.Escape && editor.GridView.ActiveEditor != null) BeginInvoke(new Action(() => { editor.GridView.HideEditor(); grid.Focus(); }));
		}
		static object SafeValue(IMemberInfo member, object obj) {
			try { return member.GetValue(obj); } catch(Exception e) { return e.Message; }
		}
		public void Select(object obj) {
			grid.ClearSelection();
			foreach(DataGridViewRow row in grid.Rows) if(Equals(row.Tag, obj)) row.Selected = true;
		}
		// Opens the object in a detail form over a new object space; saving there refreshes this list.
		public DetailForm OpenObject(object obj) {
			if(obj == null || view == null) return null;
			IObjectSpace objectSpace = application.CreateObjectSpace(obj.GetType());
			object own = objectSpace.GetObject(obj);
			return ShowDetail(objectSpace, own);
		}
		public DetailForm NewObject() {
			if(view == null) return null;
			IObjectSpace objectSpace = application.CreateObjectSpace(view.ObjectTypeInfo.Type);
			return ShowDetail(objectSpace, objectSpace.CreateObject(view.ObjectTypeInfo.Type));
		}
		DetailForm ShowDetail(IObjectSpace objectSpace, object obj) {
			DetailView detailView = application.CreateDetailView(objectSpace, obj, true);
			Window window = application.CreateWindow(TemplateContext.View, null, true, false);
			window.SetView(detailView);
			var form = new DetailForm(application, window);
			window.Template = form;
			form.Saved += (s, e) => RefreshList();
			application.ShowForm(form, FindForm());
			return form;
		}
		public bool DeleteSelected() {
			if(view == null || view.SelectedObjects.Count == 0) return false;
			IObjectSpace objectSpace = view.ObjectSpace;
			try {
				objectSpace.Delete(view.SelectedObjects);
				objectSpace.CommitChanges();
				return true;
			}
			catch(Exception e) {
				objectSpace.Rollback(false);
				WinApplication.ShowErrorMessage(e.Message);
				return false;
			}
		}
		public void RefreshList() { if(view != null && !view.IsDisposed) view.ObjectSpace.Refresh(); }
	}

	// A window that shows a list view opened by an action.
	public class ListForm : Form {
		readonly Window window;
		public ListForm(WinApplication application, Window window) {
			this.window = window;
			Text = window.View.Caption;
			Width = 800; Height = 500;
			ListControl = new ListViewControl(application) { Dock = DockStyle.Fill };
			Controls.Add(ListControl);
			ListControl.SetView(window, (ListView)window.View);
			FormClosed += (s, e) => window.Dispose();
		}
		public ListViewControl ListControl { get; private set; }
	}
}
