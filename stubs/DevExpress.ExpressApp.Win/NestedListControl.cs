// Stand-in for the framework's nested list on a detail form: a collection property's objects with New, Delete, Link and Unlink; a row opens its own detail form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Win {
	public class NestedListControl : UserControl {
		readonly WinApplication application;
		readonly DetailView view;
		readonly IMemberInfo member;
		readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, Name = "Grid" };
		// One nested list per visible collection property of the view's object, in rows of the detail form's layout from the given row on.
		public static int AddLists(WinApplication application, DetailView view, TableLayoutPanel layout, int row) {
			foreach(IMemberInfo member in view.ObjectTypeInfo.Members.Where(m => m.IsVisible && m.IsList && (m.FindAttribute<VisibleInDetailViewAttribute>() == null || m.FindAttribute<VisibleInDetailViewAttribute>().Value))) {
				layout.Controls.Add(new Label { Text = member.DisplayName + ":", AutoSize = true }, 0, row);
				layout.Controls.Add(new NestedListControl(application, view, member), 1, row++);
				layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 160));
			}
			return row;
		}
		public NestedListControl(WinApplication application, DetailView view, IMemberInfo member) {
			this.application = application;
			this.view = view;
			this.member = member;
			Name = member.Name;
			Dock = DockStyle.Fill;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			var actions = new Dictionary<string, Action> { { "New", () => NewObject() }, { "Delete", Delete } };
			if(member.IsAssociation && !member.IsAggregated) { actions.Add("Link", () => Link()); actions.Add("Unlink", Unlink); }
			foreach(KeyValuePair<string, Action> action in actions) {
				var button = new Button { Text = action.Key, Name = action.Key, AutoSize = true };
				button.Click += (s, e) => action.Value();
				buttons.Controls.Add(button);
			}
			Controls.Add(grid);
			Controls.Add(buttons);
			grid.CellDoubleClick += (s, e) => { if(e.RowIndex >= 0) OpenObject(grid.Rows[e.RowIndex].Tag); };
			EventHandler refill = (s, e) => { if(!IsDisposed) Fill(); };
			view.CurrentObjectChanged += refill;
			view.ObjectSpace.Committed += refill;
			view.ObjectSpace.Reloaded += refill;
			Fill();
		}
		public DataGridView Grid { get { return grid; } }
		IList List { get { return view.CurrentObject != null ? (IList)member.GetValue(view.CurrentObject) : new object[0]; } }
		public void Fill() {
			IList<IMemberInfo> columns = ListView.GetColumns(member.ListElementTypeInfo);
			grid.Rows.Clear();
			grid.Columns.Clear();
			foreach(IMemberInfo column in columns) grid.Columns.Add(column.Name, column.DisplayName);
			foreach(object obj in List) grid.Rows[grid.Rows.Add(columns.Select(c => (object)DevExpress.ExpressApp.View.GetDisplayText(c.GetValue(obj))).ToArray())].Tag = obj;
		}
		public void Select(object obj) { foreach(DataGridViewRow row in grid.Rows) row.Selected = Equals(row.Tag, obj); }
		List<object> Selected() { return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag).ToList(); }
		// A new object of the element type joins the collection in the detail form's object space and opens in its own form.
		public DetailForm NewObject() {
			object obj = view.ObjectSpace.CreateObject(member.ListElementType);
			List.Add(obj);
			Fill();
			return OpenObject(obj);
		}
		// The object's detail form shares this form's object space: its Save saves both.
		public DetailForm OpenObject(object obj) {
			DetailView detailView = application.CreateDetailView(view.ObjectSpace, obj, false);
			application.ShowViewStrategy.ShowView(new ShowViewParameters(detailView) { TargetWindow = TargetWindow.NewWindow }, null);
			return (DetailForm)detailView.Frame.Template;
		}
		// Deleted and unlinked objects leave the collection at once; they are saved with the detail form.
		void Delete() {
			List<object> selected = Selected();
			Unlink();
			view.ObjectSpace.Delete(selected);
		}
		void Unlink() {
			foreach(object obj in Selected()) List.Remove(obj);
			Fill();
		}
		// A window to tick objects of the element type that are not in the collection yet; OK adds them.
		public Form Link() {
			List<object> candidates = view.ObjectSpace.GetObjects(member.ListElementType).Cast<object>().Where(o => !List.Contains(o)).ToList();
			var box = new CheckedListBox { Dock = DockStyle.Fill, Name = "Objects", CheckOnClick = true };
			box.Items.AddRange(candidates.Select(DevExpress.ExpressApp.View.GetDisplayText).ToArray());
			var form = new Form { Text = "Link " + member.DisplayName, Width = 320, Height = 300, StartPosition = FormStartPosition.CenterParent };
			var ok = new Button { Text = "OK", Name = "OK", Dock = DockStyle.Bottom };
			ok.Click += (s, e) => { foreach(int index in box.CheckedIndices) List.Add(candidates[index]); Fill(); form.Close(); };
			form.Controls.Add(box);
			form.Controls.Add(ok);
			form.Show(FindForm());
			return form;
		}
	}
}
