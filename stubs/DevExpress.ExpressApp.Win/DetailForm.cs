// Stand-in for the framework's detail window: one plain editor per visible property, the view's actions, Save / Save and Close / Close; a ribbon in ribbon style.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.ExpressApp.Win {
	public class DetailForm : RibbonForm, IViewHolder {
		readonly WinApplication application;
		readonly Window window;
		readonly DetailView view;
		readonly Dictionary<PropertyEditor, Control> editors = new Dictionary<PropertyEditor, Control>();
		readonly HashSet<PropertyEditor> dirty = new HashSet<PropertyEditor>();
		readonly ActionsPanel actionsPanel = new ActionsPanel();
		bool reading, closed;
		sealed class LookupItem {
			public LookupItem(object value) { Value = value; }
			public object Value { get; private set; }
			public override string ToString() { return Value == null ? "(none)" : DevExpress.ExpressApp.View.GetDisplayText(Value); }
		}
		public DetailForm(WinApplication application, Window window) {
			this.application = application;
			this.window = window;
			view = (DetailView)window.View;
			Text = view.Caption;
			Width = 520; Height = 480;
			StartPosition = FormStartPosition.CenterParent;
			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			int row = 0;
			foreach(PropertyEditor editor in view.Items) {
				Control control = editor.Model != null ? OwnControl(editor) : CreateEditor(editor);
				control.Name = editor.PropertyName;
				control.Dock = DockStyle.Fill;
				editor.Control = control;
				editors.Add(editor, control);
				layout.Controls.Add(new Label { Text = editor.Caption + ":", AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
				layout.Controls.Add(control, 1, row);
				layout.RowStyles.Add(editor.Model != null ? new RowStyle(SizeType.Absolute, 280) : new RowStyle(SizeType.AutoSize));
				row++;
			}
			row = NestedListControl.AddLists(application, view, layout, row);
			if(row > view.Items.Count) Height = 720;
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			layout.Controls.Add(new Label { AutoSize = true }, 0, row);
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var closeButton = new Button { Text = "Close", Name = "Close", AutoSize = true };
			var saveCloseButton = new Button { Text = "Save and Close", Name = "SaveAndClose", AutoSize = true };
			var saveButton = new Button { Text = "Save", Name = "Save", AutoSize = true };
			closeButton.Click += (s, e) => Close();
			saveCloseButton.Click += (s, e) => SaveAndClose();
			saveButton.Click += (s, e) => Save();
			buttons.Controls.AddRange(new Control[] { closeButton, saveCloseButton, saveButton });
			Controls.Add(layout);
			Controls.Add(actionsPanel);
			Controls.Add(buttons);
			ReadValues();
			view.CurrentObjectChanged += (s, e) => ReadValues();
			view.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
			if(application.RibbonStyle) Controls.Add(Ribbon = new RibbonControl());
			window.Template = this;
			view.SetControl(this);
			view.CreateControls();
			actionsPanel.Build(window);
			// An action (a dialog's OK, for instance) sees the values typed so far.
			foreach(ActionBase action in window.Actions) action.Executing += (s, e) => WritePending();
			FormClosing += DetailForm_FormClosing;
			// A dialog's OK or Cancel closes the window (the frame); the form goes with it.
			window.Disposed += (s, e) => { if(!closed && !IsDisposed) Close(); };
			FormClosed += (s, e) => { closed = true; view.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged; window.Dispose(); };
		}
		public DetailView View { get { return view; } }
		View IViewHolder.View { get { return view; } }
		public Window Window { get { return window; } }
		public ActionsPanel ActionsPanel { get { return actionsPanel; } }
		public string LastError { get; private set; }
		public event EventHandler Saved;
		public Control GetEditorControl(string propertyName) {
			return editors.Where(p => p.Key.PropertyName == propertyName).Select(p => p.Value).FirstOrDefault();
		}

		static bool IsNumeric(Type type) {
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(double) || t == typeof(float) || t == typeof(decimal);
		}
		static bool IsInteger(Type type) {
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte);
		}
		// An editor registered for the member (an [EditorAlias] editor) makes its own control.
		static Control OwnControl(PropertyEditor editor) {
			editor.CreateControl();
			return (Control)editor.Control;
		}
		Control CreateEditor(PropertyEditor editor) {
			Type type = Nullable.GetUnderlyingType(editor.PropertyType) ?? editor.PropertyType;
			bool readOnly = editor.IsReadOnly;
			Control control;
			if(type == typeof(bool)) {
				var box = new CheckBox();
				box.CheckedChanged += (s, e) => Changed(editor);
				control = box;
			}
			else if(type == typeof(DateTime)) {
				// Dates always use the current culture's short date and long time patterns, and
				// the model's DisplayFormat and EditMask are not read, whereas the framework's
				// date property editor formats by those model settings.
				var picker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern };
				picker.ValueChanged += (s, e) => Changed(editor);
				control = picker;
			}
			else if(IsNumeric(type)) {
				// Non-integer numbers always show two decimal places, and the model's
				// DisplayFormat and EditMask are not consulted, whereas the framework's numeric
				// property editors format by those model settings.
				var number = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = IsInteger(type) ? 0 : 2, ThousandsSeparator = false, ReadOnly = readOnly };
				number.ValueChanged += (s, e) => Changed(editor);
				control = number;
			}
			else if(type.IsEnum || type == typeof(Type)) {
				var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
				foreach(object value in type.IsEnum ? Enum.GetValues(type) : (IList)application.BusinessClasses) combo.Items.Add(value);
				combo.SelectedIndexChanged += (s, e) => Changed(editor);
				control = combo;
			}
			else if(editor.IsReference) {
				var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
				combo.SelectedIndexChanged += (s, e) => Changed(editor);
				control = combo;
			}
			else {
				FieldSizeAttribute size = editor.MemberInfo.FindAttribute<FieldSizeAttribute>();
				bool multiline = size != null && size.Size == FieldSizeAttribute.Unlimited;
				ModelDefaultAttribute password = editor.MemberInfo.FindAttribute<ModelDefaultAttribute>();
				// The password mask comes only from a ModelDefault("IsPassword", "True") attribute
				// on the member, whereas the framework reads the model's IsPassword setting, which
				// can also be set in the model itself.
				var box = new TextBox { ReadOnly = readOnly, Multiline = multiline, ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None, Height = multiline ? 200 : 20,
					UseSystemPasswordChar = password != null && password.PropertyName == "IsPassword" && password.PropertyValue == "True" };
				box.TextChanged += (s, e) => Changed(editor);
				control = box;
			}
			if(readOnly && !(control is TextBox) && !(control is NumericUpDown)) control.Enabled = false;
			return control;
		}
		void FillLookup(PropertyEditor editor, ComboBox combo) {
			combo.Items.Clear();
			combo.Items.Add(new LookupItem(null));
			foreach(object obj in editor.GetLookupObjects()) combo.Items.Add(new LookupItem(obj));
			object current = editor.PropertyValue;
			if(current != null && !combo.Items.Cast<LookupItem>().Any(i => Equals(i.Value, current))) combo.Items.Add(new LookupItem(current));
			combo.SelectedItem = combo.Items.Cast<LookupItem>().First(i => Equals(i.Value, current));
		}
		// Shows the current values of every property in the editors.
		public void ReadValues() { ReadValues(false); }
		// keepTyped: values typed and not yet written stay in their editors.
		void ReadValues(bool keepTyped) {
			reading = true;
			try {
				foreach(KeyValuePair<PropertyEditor, Control> pair in editors) {
					PropertyEditor editor = pair.Key;
					if(keepTyped && dirty.Contains(editor)) continue;
					editor.CurrentObject = view.CurrentObject;
					if(editor.Model != null) { editor.ReadValue(); continue; }
					object value;
					try { value = editor.PropertyValue; } catch(Exception e) { value = e.Message; }
					Control control = pair.Value;
					if(editor.IsProtected) { control.Text = application.Model.ProtectedContentText; control.Enabled = false; }
					else if(control is CheckBox) ((CheckBox)control).Checked = value is bool && (bool)value;
					else if(control is DateTimePicker) {
						var picker = (DateTimePicker)control;
						DateTime date = value is DateTime ? (DateTime)value : DateTime.MinValue;
						picker.Value = date < picker.MinDate ? picker.MinDate : date > picker.MaxDate ? picker.MaxDate : date;
					}
					else if(control is NumericUpDown) ((NumericUpDown)control).Value = value == null ? 0 : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
					else if(control is ComboBox && editor.IsReference) FillLookup(editor, (ComboBox)control);
					else if(control is ComboBox) ((ComboBox)control).SelectedItem = value;
					else control.Text = DevExpress.ExpressApp.View.GetDisplayText(value);
				}
				if(!keepTyped) dirty.Clear();
			}
			finally { reading = false; }
		}
		object ControlValue(PropertyEditor editor, Control control) {
			if(control is CheckBox) return ((CheckBox)control).Checked;
			if(control is DateTimePicker) return ((DateTimePicker)control).Value;
			if(control is NumericUpDown) return ((NumericUpDown)control).Value;
			if(control is ComboBox && editor.IsReference) { var item = ((ComboBox)control).SelectedItem as LookupItem; return item != null ? item.Value : null; }
			if(control is ComboBox) return ((ComboBox)control).SelectedItem;
			return control.Text;
		}
		// An [ImmediatePostData] property is written at once and the other editors show the values it caused; others wait for Save.
		void Changed(PropertyEditor editor) {
			if(reading || editor.IsReadOnly) return;
			dirty.Add(editor);
			if(!editor.ImmediatePostData) return;
			try { WritePending(); }
			catch(Exception e) { LastError = e.Message; WinApplication.ShowErrorMessage(e.Message); }
			ReadValues();
		}
		void WritePending() { foreach(PropertyEditor editor in dirty.ToList()) WriteValue(editor); }
		void WriteValue(PropertyEditor editor) {
			editor.PropertyValue = ControlValue(editor, editors[editor]);
			dirty.Remove(editor);
		}
		// Sets a property through its editor as a user would: the control gets the value, then the change is handled.
		public void SetEditorValue(string propertyName, object value) {
			PropertyEditor editor = editors.Keys.First(e => e.PropertyName == propertyName);
			Control control = editors[editor];
			if(control is CheckBox) ((CheckBox)control).Checked = (bool)value;
			else if(control is DateTimePicker) ((DateTimePicker)control).Value = (DateTime)value;
			else if(control is NumericUpDown) ((NumericUpDown)control).Value = Convert.ToDecimal(value, CultureInfo.CurrentCulture);
			else if(control is ComboBox && editor.IsReference) {
				var combo = (ComboBox)control;
				LookupItem item = combo.Items.Cast<LookupItem>().FirstOrDefault(i => Equals(i.Value, value) || (value is string && i.ToString() == (string)value));
				if(item == null) throw new ArgumentException("No such choice for " + propertyName + ": " + value);
				combo.SelectedItem = item;
			}
			else if(control is ComboBox) ((ComboBox)control).SelectedItem = value;
			else control.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
		}
		void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e) {
			if(!reading && e.Object != view.CurrentObject && IsHandleCreated) BeginInvoke(new Action(() => ReadValues(true)));
		}
		// Writes pending editor values and commits; an error is shown and the save is abandoned.
		public bool Save() {
			LastError = null;
			try {
				ValidateChildren();
				WritePending();
				view.ObjectSpace.CommitChanges();
			}
			catch(Exception e) {
				LastError = e.Message;
				WinApplication.ShowErrorMessage(e.Message);
				return false;
			}
			ReadValues();
			if(Saved != null) Saved(this, EventArgs.Empty);
			return true;
		}
		public bool SaveAndClose() {
			if(!Save()) return false;
			discardConfirmed = true;
			Close();
			return true;
		}
		bool discardConfirmed;
		public void CloseWithoutSaving() {
			discardConfirmed = true;
			Close();
		}
		void DetailForm_FormClosing(object sender, FormClosingEventArgs e) {
			if(discardConfirmed || view.IsDisposed) return;
			if((dirty.Count > 0 || view.ObjectSpace.IsModified) && !WinApplication.Confirm("Discard the changes?")) e.Cancel = true;
		}
	}
}
