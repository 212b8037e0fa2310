// Stand-in for the controls' shared utilities (commands, popup menus, repository items, grid view, URI streams) and the framework's desktop pieces typed with them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraRichEdit;

namespace DevExpress.Utils {
	public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Utils.Commands {
	public enum CommandSourceType { Unknown, Menu, Keyboard, Mouse }
	public interface ICommandUIState {
		bool Enabled { get; set; }
		bool Visible { get; set; }
		bool Checked { get; set; }
	}
	public class DefaultCommandUIState : ICommandUIState {
		public DefaultCommandUIState() { Enabled = true; Visible = true; }
		public bool Enabled { get; set; }
		public bool Visible { get; set; }
		public bool Checked { get; set; }
	}
	// A command of a control: UpdateUIState tells whether it can run; Execute runs it when it can.
	public abstract class Command {
		public CommandSourceType CommandSourceType { get; set; }
		public virtual void UpdateUIState(ICommandUIState state) { }
		public bool CanExecute() { var state = new DefaultCommandUIState(); UpdateUIState(state); return state.Enabled && state.Visible; }
		public void Execute() {
			var state = new DefaultCommandUIState();
			UpdateUIState(state);
			if(state.Enabled && state.Visible) ExecuteCore(state);
		}
		protected virtual void ExecuteCore(ICommandUIState state) { ExecuteCore(); }
		protected virtual void ExecuteCore() { }
		protected abstract object CommandControl { get; }
		protected void CheckExecutedAtUIThread() {
			Control control = CommandControl as Control;
			if(control != null && control.IsHandleCreated && control.InvokeRequired) throw new InvalidOperationException("A command must run on the thread of its control.");
		}
	}
}

namespace DevExpress.Utils.Menu {
	public interface IDXMenuManager { }
	public class DXMenuItemImageOptions {
		public Image Image { get; set; }
		public DevExpress.Utils.Svg.SvgImage SvgImage { get; set; }
		public Size SvgImageSize { get; set; }
	}
	public class DXMenuItem {
		public DXMenuItem() { ImageOptions = new DXMenuItemImageOptions(); Enabled = true; }
		public DXMenuItem(string caption, EventHandler click) : this() { Caption = caption; if(click != null) Click += click; }
		public string Caption { get; set; }
		public bool Enabled { get; set; }
		public DXMenuItemImageOptions ImageOptions { get; private set; }
		public event EventHandler Click;
		public void PerformClick() { if(Click != null) Click(this, EventArgs.Empty); }
		public override string ToString() { return Caption; }
	}
	public class DXMenuItemCollection : List<DXMenuItem> { }
	public class DXPopupMenu : DXMenuItem {
		public DXPopupMenu() { Items = new DXMenuItemCollection(); }
		public DXMenuItemCollection Items { get; private set; }
		// Shows the items as a standard context menu.
		public ContextMenuStrip CreateContextMenu() {
			var menu = new ContextMenuStrip();
			foreach(DXMenuItem item in Items) {
				DXMenuItem target = item;
				var menuItem = new ToolStripMenuItem(item.Caption, item.ImageOptions.Image) { Enabled = item.Enabled };
				menuItem.Click += (s, e) => target.PerformClick();
				menu.Items.Add(menuItem);
			}
			return menu;
		}
	}
}

namespace DevExpress.Utils.Svg {
	public class SvgImage { }
}

namespace DevExpress.XtraEditors {
	using DocumentFormat = DevExpress.XtraRichEdit.DocumentFormat;
	public class XtraUserControl : UserControl { }
	public static class WindowsFormsSettings {
		public static DevExpress.Utils.DefaultBoolean AllowDefaultSvgImages { get; set; }
	}
	public class SplitterControl : Splitter { }
	public class BaseEdit : Control {
		public virtual object EditValue { get; set; }
	}
	// A grid cell's rich-text editor: a rich-text control inside.
	public class RichTextEdit : BaseEdit {
		readonly RepositoryItemRichTextEdit properties;
		public RichTextEdit(RepositoryItemRichTextEdit properties) {
			this.properties = properties;
			Height = properties.CustomHeight > 0 ? properties.CustomHeight : 40;
			Controls.Add(new RichEditControl { Dock = DockStyle.Fill, ReadOnly = properties.ReadOnly });
		}
		RichEditControl Editor { get { return (RichEditControl)Controls[0]; } }
		public override string Text { get { return Editor.Text.TrimEnd(); } set { base.Text = value; } }
		// A string value (or its bytes in the item's Encoding) is read in the item's format; OpenXml takes bytes.
		public override object EditValue {
			get {
				if(properties.DocumentFormat == DocumentFormat.OpenXml) return Editor.OpenXmlBytes;
				string text = properties.DocumentFormat == DocumentFormat.Html ? Editor.HtmlText : properties.DocumentFormat == DocumentFormat.PlainText ? Editor.Text : Editor.RtfText;
				return text;
			}
			set {
				if(properties.DocumentFormat == DocumentFormat.OpenXml) { Editor.OpenXmlBytes = value as byte[]; return; }
				string text = value is byte[] ? properties.Encoding.GetString((byte[])value) : value as string;
				if(properties.DocumentFormat == DocumentFormat.Html) Editor.HtmlText = text;
				else if(properties.DocumentFormat == DocumentFormat.PlainText) Editor.Text = text ?? string.Empty;
				else Editor.RtfText = text;
				Editor.Modified = false;
			}
		}
	}
}

namespace DevExpress.XtraEditors.Repository {
	// The settings of a kind of cell editor; it makes the editor.
	public abstract class RepositoryItem {
		public bool ReadOnly { get; set; }
		public abstract BaseEdit CreateEditor();
		// The text a cell shows for the value: the editor's text.
		public virtual string GetDisplayText(object value) {
			using(BaseEdit edit = CreateEditor()) { edit.EditValue = value; return edit.Text; }
		}
	}
	public class RepositoryItemRichTextEdit : RepositoryItem {
		public RepositoryItemRichTextEdit() { Encoding = Encoding.Default; DocumentFormat = DevExpress.XtraRichEdit.DocumentFormat.Rtf; }
		public Encoding Encoding { get; set; }
		public int CustomHeight { get; set; }
		public DevExpress.XtraRichEdit.DocumentFormat DocumentFormat { get; set; }
		public override BaseEdit CreateEditor() { return new RichTextEdit(this); }
	}
}

namespace DevExpress.XtraGrid.Columns {
	public class GridColumn {
		public string FieldName { get; set; }
		public string Caption { get; set; }
		public RepositoryItem ColumnEdit { get; set; }
	}
}

namespace DevExpress.XtraGrid.Views.Base {
	public class ColumnView {
		public BaseEdit ActiveEditor { get; protected set; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid {
	using DevExpress.XtraGrid.Columns;
	// Columns over a list of rows; a cell editor opens from the column's repository item.
	public class GridView : DevExpress.XtraGrid.Views.Base.ColumnView {
		public GridView() { Columns = new List<GridColumn>(); }
		public List<GridColumn> Columns { get; private set; }
		public System.Collections.IList DataSource { get; set; }
		// Opens the cell editor of the column for the row: made from the column's repository item, given the cell value, then ShownEditor.
		public BaseEdit ShowEditor(object row, string fieldName) {
			GridColumn column = Columns.First(c => c.FieldName == fieldName);
			if(column.ColumnEdit == null) return null;
			ActiveEditor = column.ColumnEdit.CreateEditor();
			ActiveEditor.EditValue = XafTypesInfo.Instance.FindTypeInfo(row.GetType()).FindMember(fieldName).GetValue(row);
			if(ShownEditor != null) ShownEditor(this, EventArgs.Empty);
			return ActiveEditor;
		}
		public void HideEditor() {
			if(ActiveEditor == null) return;
			ActiveEditor.Dispose();
			ActiveEditor = null;
		}
		public event EventHandler ShownEditor;
	}
}

namespace DevExpress.ExpressApp.Win.Editors {
	// A property editor that also gives a grid cell editor.
	public interface IInplaceEditSupport {
		RepositoryItem CreateRepositoryItem();
	}
	// The list editor with a grid view: one column per shown member; a member whose registered editor supports in-place editing
	// gets that editor's repository item.
	public class GridListEditor : ListEditor {
		public GridListEditor(ListView view) {
			GridView = new GridView { DataSource = view.CollectionSource.List };
			XafApplication application = view.Frame != null ? view.Frame.Application : null;
			foreach(IMemberInfo member in view.ObjectTypeInfo.Members.Where(m => m.IsVisible && !m.IsList)) {
				var column = new DevExpress.XtraGrid.Columns.GridColumn { FieldName = member.Name, Caption = member.DisplayName };
				EditorAliasAttribute alias = member.FindAttribute<EditorAliasAttribute>();
				Type editorType = application != null ? application.EditorDescriptors.FindPropertyEditorType(alias != null ? alias.Alias : null, member.MemberType) : null;
				if(editorType != null && typeof(IInplaceEditSupport).IsAssignableFrom(editorType)) {
					var model = ModelNode.GetPropertyEditorNode((ModelNode)application.Model, view.Id, member);
					column.ColumnEdit = ((IInplaceEditSupport)Activator.CreateInstance(editorType, view.ObjectTypeInfo.Type, model)).CreateRepositoryItem();
				}
				GridView.Columns.Add(column);
			}
		}
		public GridView GridView { get; private set; }
	}
}

namespace DevExpress.ExpressApp.Win.Utils {
	public static class ImageOptionsHelper {
		// The images are not part of this build: an empty image leaves the item without one.
		public static void AssignImage(this DXMenuItemImageOptions imageOptions, ImageInfo imageInfo, Size size, bool useSvg) {
			imageOptions.Image = imageInfo != null ? imageInfo.Image : null;
			imageOptions.SvgImageSize = size;
		}
		public static void SetFormIcon(Form form, string imageName, int width, int height, bool useSvg) {
			ImageInfo info = ImageLoader.Instance.GetImageInfo(imageName);
			if(info.Image != null) form.Icon = Icon.FromHandle(new Bitmap(info.Image, width, height).GetHicon());
		}
	}
}

namespace DevExpress.Office.Services {
	public interface IUriStreamProvider {
		Stream GetStream(string uri);
	}
	// Resolves URIs (of pictures in a document) through the registered providers, the last registered first.
	public interface IUriStreamService {
		void RegisterProvider(IUriStreamProvider provider);
		void UnregisterProvider(IUriStreamProvider provider);
		Stream GetStream(string uri);
	}
	public class UriStreamService : IUriStreamService {
		readonly List<IUriStreamProvider> providers = new List<IUriStreamProvider>();
		public void RegisterProvider(IUriStreamProvider provider) { providers.Insert(0, provider); }
		public void UnregisterProvider(IUriStreamProvider provider) { providers.Remove(provider); }
		public Stream GetStream(string uri) {
			foreach(IUriStreamProvider provider in providers) {
				Stream stream = provider.GetStream(uri);
				if(stream != null) return stream;
			}
			return null;
		}
	}
}
