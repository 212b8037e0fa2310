// Stand-in for the framework's action bar: the frame's active actions as plain buttons, inputs and drop-downs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;

namespace DevExpress.ExpressApp.Win {
	public class ActionsPanel : FlowLayoutPanel {
		readonly List<EventHandler> detach = new List<EventHandler>();
		List<ActionBase> shown = new List<ActionBase>();
		Frame frame;
		// A panel button does not take the focus, so an action that follows the focused editor stays on while it is clicked.
		sealed class ActionButton : Button {
			public ActionButton() { SetStyle(ControlStyles.Selectable, false); }
		}
		public ActionsPanel() {
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Dock = DockStyle.Top;
			WrapContents = true;
		}
		// A simple action is a button; a parametrized action an input (a date picker for DateTime values) with its short-caption button;
		// a single-choice action a drop-down that executes the chosen item. The panel follows the actions' changes.
		public void Build(Frame frame) {
			foreach(EventHandler handler in detach) handler(this, EventArgs.Empty);
			detach.Clear();
			foreach(Control control in Controls.Cast<Control>().ToList()) control.Dispose();
			Controls.Clear();
			this.frame = frame;
			shown.Clear();
			if(frame == null) return;
			foreach(ActionBase action in frame.Actions) {
				EventHandler changed = (s, e) => ActionChanged();
				action.Changed += changed;
				detach.Add((s, e) => action.Changed -= changed);
			}
			shown = Shown();
			foreach(ActionBase action in shown) {
				if(action is ParametrizedAction) AddParametrized((ParametrizedAction)action);
				else if(action is SingleChoiceAction) AddSingleChoice((SingleChoiceAction)action);
				else if(action is SimpleAction) AddSimple((SimpleAction)action);
			}
			UpdateEnabled();
		}
		List<ActionBase> Shown() {
			return frame.Actions.Where(a => a.IsActive && a.Active.ResultValue && !(a is SingleChoiceAction && ((SingleChoiceAction)a).Items.Count == 0)).ToList();
		}
		// An action turned on or off rebuilds the panel; otherwise only the enabled states are brought up to date.
		void ActionChanged() {
			if(IsDisposed || frame == null || frame.IsDisposed) return;
			if(Shown().SequenceEqual(shown)) UpdateEnabled();
			else Build(frame);
		}
		protected override void Dispose(bool disposing) {
			if(disposing) { foreach(EventHandler handler in detach) handler(this, EventArgs.Empty); detach.Clear(); }
			base.Dispose(disposing);
		}
		static void Run(Action execute) {
			try { execute(); }
			catch(Exception e) { WinApplication.ShowErrorMessage(e.Message); }
		}
		void AddSimple(SimpleAction action) {
			var button = new ActionButton { Text = action.Caption, Name = action.Id, AutoSize = true, Tag = action };
			if(!string.IsNullOrEmpty(action.ToolTip)) new ToolTip().SetToolTip(button, action.ToolTip);
			button.Click += (s, e) => Run(action.DoExecute);
			Controls.Add(button);
		}
		void AddParametrized(ParametrizedAction action) {
			Controls.Add(new Label { Text = action.Caption + ":", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(6, 8, 0, 0) });
			Control input;
			Func<object> read;
			Action write;
			if(action.ValueType == typeof(DateTime) || action.ValueType == typeof(DateTime?)) {
				var picker = new DateTimePicker { Name = action.Id, Tag = action, Format = DateTimePickerFormat.Short, Width = 110 };
				write = () => { if(action.Value is DateTime) picker.Value = (DateTime)action.Value; };
				read = () => picker.Value.Date;
				input = picker;
			}
			else {
				var box = new TextBox { Name = action.Id, Width = 120, Tag = action };
				write = () => box.Text = Convert.ToString(action.Value, CultureInfo.CurrentCulture);
				read = () => box.Text;
				box.KeyDown += (s, e) => { if(e.KeyCode == Keys.Enter) Run(() => action.DoExecute(read())); };
				input = box;
			}
			if(!string.IsNullOrEmpty(action.ToolTip)) new ToolTip().SetToolTip(input, action.ToolTip);
			write();
			EventHandler valueChanged = (s, e) => write();
			action.ValueChanged += valueChanged;
			detach.Add((s, e) => action.ValueChanged -= valueChanged);
			var button = new ActionButton { Text = string.IsNullOrEmpty(action.ShortCaption) ? "Go" : action.ShortCaption, Name = action.Id + "_Go", AutoSize = true, Tag = action };
			button.Click += (s, e) => Run(() => action.DoExecute(read()));
			Controls.Add(input);
			Controls.Add(button);
		}
		void AddSingleChoice(SingleChoiceAction action) {
			Controls.Add(new Label { Text = action.Caption + ":", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(6, 8, 0, 0) });
			var combo = new ComboBox { Name = action.Id, DropDownStyle = ComboBoxStyle.DropDownList, Width = 150, Tag = action };
			foreach(ChoiceActionItem item in action.Items) combo.Items.Add(item);
			if(action.SelectedItem != null) combo.SelectedItem = action.SelectedItem;
			combo.SelectionChangeCommitted += (s, e) => {
				var item = combo.SelectedItem as ChoiceActionItem;
				if(item != null) Run(() => action.DoExecute(item));
			};
			Controls.Add(combo);
		}
		public void UpdateEnabled() {
			foreach(Control control in Controls) {
				var action = control.Tag as ActionBase;
				if(action != null) control.Enabled = action.IsEnabled;
			}
		}
	}
}
