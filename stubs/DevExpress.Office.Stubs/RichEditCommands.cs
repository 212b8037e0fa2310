// Stand-in for the rich-text control's commands, command factory, bar/ribbon items and texts (format, clipboard, history real; dialogs, tables, pictures, encryption plain).
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Utils;
using DevExpress.Utils.Commands;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Commands.Ribbon;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraRichEdit.UI;

namespace DevExpress.XtraRichEdit.Commands {
	/// <summary>
	/// Imitates the rich-text editor's command layer. RichEditCommandFactoryService maps each
	/// RichEditCommandId to a command, mostly a RichEditControlCommand that wraps a lambda acting
	/// on the control's selection properties such as SelectionFont and SelectionAlignment. Bar and
	/// ribbon items built by RichEditUIBuilder reach the control through the shared
	/// RichEditBarController, and on every state update and click they ask the factory for a fresh
	/// command. Ids with no case in the factory give an enabled command that does nothing. Among
	/// them are the font and paragraph dialogs, colors, numbered lists, tables, pictures and
	/// hyperlinks, all of which the library carries out.
	/// </summary>
	public enum RichEditCommandId {
		None, FileNew, FileOpen, FileSave, FileSaveAs, Undo, Redo, CutSelection, CopySelection, PasteSelection, ChangeFontName, ChangeFontSize,
		ToggleFontBold, ToggleFontItalic, ToggleFontUnderline, ChangeFontColor, ChangeFontBackColor, ClearFormatting, ShowFontForm,
		ToggleBulletedList, ToggleNumberingList, DecreaseIndent, IncreaseIndent, ToggleParagraphAlignmentLeft, ToggleParagraphAlignmentCenter,
		ToggleParagraphAlignmentRight, ToggleParagraphAlignmentJustify, ShowParagraphForm, InsertTable, InsertPicture, InsertFloatingPicture,
		InsertHyperlink, InsertMailMergeField, EncryptDocument
	}
	public interface IInnerRichEditControl {
		bool LoadDocument();
	}
	public class RichEditCommand : Command {
		public RichEditCommand(IRichEditControl control) { Control = control; }
		public IRichEditControl Control { get; private set; }
		public IInnerRichEditControl InnerControl { get { return ((RichEditControl)Control).InnerControl; } }
		protected RichEditControl RichEditControl { get { return (RichEditControl)Control; } }
		protected override object CommandControl { get { return Control; } }
	}
	// A command that changes the document: it cannot run on a read-only control.
	class RichEditControlCommand : RichEditCommand {
		readonly Action<RichEditControl> execute;
		readonly bool changesDocument;
		public RichEditControlCommand(RichEditControl control, bool changesDocument, Action<RichEditControl> execute) : base(control) {
			this.execute = execute;
			this.changesDocument = changesDocument;
		}
		public override void UpdateUIState(ICommandUIState state) { state.Enabled = !changesDocument || !RichEditControl.ReadOnly; }
		// A change of formatting alone raises no TextChanged, yet it changes the document.
		protected override void ExecuteCore() {
			string document = RichEditControl.Rtf;
			execute(RichEditControl);
			if(RichEditControl.Rtf != document) RichEditControl.Modified = true;
		}
	}
	public class LoadDocumentCommand : RichEditCommand {
		public LoadDocumentCommand(IRichEditControl control) : base(control) { }
		protected override void ExecuteCore() {
			CheckExecutedAtUIThread();
			InnerControl.LoadDocument();
		}
	}
	// Saves to the document's file, or asks for one.
	public class SaveDocumentCommand : RichEditCommand {
		public SaveDocumentCommand(IRichEditControl control) : base(control) { }
		protected override void ExecuteCore() {
			if(RichEditControl.DocumentFileName != null) RichEditControl.SaveDocument(RichEditControl.DocumentFileName);
			else RichEditControl.SaveDocumentAs();
			RichEditControl.Modified = false;
		}
	}
	// Document encryption is not part of this build.
	public class EncryptDocumentCommand : RichEditCommand {
		public EncryptDocumentCommand(IRichEditControl control) : base(control) { }
	}
	public class InsertFieldCommand : RichEditCommand {
		public InsertFieldCommand(IRichEditControl control) : base(control) { }
		public string FieldCode { get; set; }
		public override void UpdateUIState(ICommandUIState state) { state.Enabled = !RichEditControl.ReadOnly; }
		protected override void ExecuteCore() { RichEditControl.InsertField(FieldCode); }
	}
	// Inserts a merge field for the data member named by FieldArgument.
	public class InsertMergeFieldCommand : RichEditCommand {
		public InsertMergeFieldCommand(IRichEditControl control) : base(control) { }
		public string FieldArgument { get; set; }
		public override void UpdateUIState(ICommandUIState state) { state.Enabled = !RichEditControl.ReadOnly; }
		protected override void ExecuteCore() { if(!string.IsNullOrEmpty(FieldArgument)) RichEditControl.InsertField("MERGEFIELD " + FieldArgument); }
	}
}

namespace DevExpress.XtraRichEdit.Services {
	public interface IRichEditCommandFactoryService {
		RichEditCommand CreateCommand(RichEditCommandId id);
	}
	// The control's own commands.
	public class RichEditCommandFactoryService : IRichEditCommandFactoryService {
		readonly RichEditControl control;
		public RichEditCommandFactoryService(RichEditControl control) { this.control = control; }
		public RichEditCommand CreateCommand(RichEditCommandId id) {
			switch(id) {
				case RichEditCommandId.FileOpen: return new LoadDocumentCommand(control);
				case RichEditCommandId.FileSave: return new SaveDocumentCommand(control);
				case RichEditCommandId.EncryptDocument: return new EncryptDocumentCommand(control);
				case RichEditCommandId.InsertMailMergeField: return new InsertMergeFieldCommand(control);
				case RichEditCommandId.FileSaveAs: return Command(false, c => c.SaveDocumentAs());
				case RichEditCommandId.FileNew: return Command(true, c => c.Clear());
				case RichEditCommandId.Undo: return Command(true, c => c.Undo());
				case RichEditCommandId.Redo: return Command(true, c => c.Redo());
				case RichEditCommandId.CutSelection: return Command(true, c => c.Cut());
				case RichEditCommandId.CopySelection: return Command(false, c => c.Copy());
				case RichEditCommandId.PasteSelection: return Command(true, c => c.Paste());
				case RichEditCommandId.ToggleFontBold: return Command(true, c => ToggleStyle(c, FontStyle.Bold));
				case RichEditCommandId.ToggleFontItalic: return Command(true, c => ToggleStyle(c, FontStyle.Italic));
				case RichEditCommandId.ToggleFontUnderline: return Command(true, c => ToggleStyle(c, FontStyle.Underline));
				// Only the selection's font is reset to the control's font here, while the
				// library's command also clears other character formatting such as colors.
				case RichEditCommandId.ClearFormatting: return Command(true, c => c.SelectionFont = c.Font);
				case RichEditCommandId.ToggleBulletedList: return Command(true, c => c.SelectionBullet = !c.SelectionBullet);
				case RichEditCommandId.IncreaseIndent: return Command(true, c => c.SelectionIndent += 20);
				case RichEditCommandId.DecreaseIndent: return Command(true, c => c.SelectionIndent = Math.Max(0, c.SelectionIndent - 20));
				// Justify gives left alignment here, unlike the library, which justifies the
				// paragraph.
				case RichEditCommandId.ToggleParagraphAlignmentLeft: case RichEditCommandId.ToggleParagraphAlignmentJustify: return Command(true, c => c.SelectionAlignment = HorizontalAlignment.Left);
				case RichEditCommandId.ToggleParagraphAlignmentCenter: return Command(true, c => c.SelectionAlignment = HorizontalAlignment.Center);
				case RichEditCommandId.ToggleParagraphAlignmentRight: return Command(true, c => c.SelectionAlignment = HorizontalAlignment.Right);
				default: return Command(true, c => { });
			}
		}
		RichEditCommand Command(bool changesDocument, Action<RichEditControl> execute) { return new RichEditControlCommand(control, changesDocument, execute); }
		static void ToggleStyle(RichEditControl control, FontStyle style) {
			Font font = control.SelectionFont ?? control.Font;
			control.SelectionFont = new Font(font, font.Style ^ style);
		}
	}
}

namespace DevExpress.XtraRichEdit.Native {
	public interface IBarControllerOwner {
		RichEditBarController BarController { get; }
	}
}

namespace DevExpress.XtraRichEdit.Export {
	public class DocumentExporterOptions { }
}
namespace DevExpress.XtraRichEdit.Export.Html {
	public enum CssPropertiesExportType { Style, Link, Inline }
	public class HtmlDocumentExporterOptions : DocumentExporterOptions {
		public CssPropertiesExportType CssPropertiesExportType { get; set; }
		public bool EmbedImages { get; set; }
	}
}
namespace DevExpress.XtraRichEdit.Menu {
	public class RichEditPopupMenu : DXPopupMenu { }
}

namespace DevExpress.XtraRichEdit.Localization {
	public enum XtraRichEditStringId { Caption_FileOpen, Caption_FileSaveAs }
	public enum RichEditExtensionsStringId { DocumentEditing, HistoryGroup }
	public static class XtraRichEditLocalizer {
		/// <summary>
		/// Captions are built from the id's name here, not read from localized resources as in the
		/// library: Caption_FileSaveAs loses its prefix to become SaveAs, and
		/// CaptionHelper.ConvertCompoundName then makes that into the caption.
		/// </summary>
		public static string GetString(XtraRichEditStringId id) { return CaptionHelper.ConvertCompoundName(id.ToString().Replace("Caption_File", "")); }
	}
	public static class RichEditExtensionsLocalizer {
		public static string GetString(RichEditExtensionsStringId id) { return CaptionHelper.ConvertCompoundName(id.ToString().Replace("Group", "")); }
	}
}

namespace DevExpress.XtraRichEdit.UI {
	// The control that bar and ribbon items act on; the module points it at the focused editor.
	public class RichEditBarController {
		public object Control { get; set; }
		public RichEditControl RichEditControl { get { return Control as RichEditControl; } set { Control = value; } }
	}
	// An item that runs one command on the controller's control, through the control's command factory.
	public class RichEditCommandBarItem : BarItem {
		public RichEditCommandBarItem(RichEditCommandId commandId) { CommandId = commandId; }
		public RichEditCommandId CommandId { get; private set; }
		public RichEditBarController Controller { get; set; }
		public override void UpdateState() {
			RichEditControl control = Controller != null ? Controller.RichEditControl : null;
			Enabled = control != null && control.CreateCommand(CommandId).CanExecute();
		}
		public override void PerformClick() {
			RichEditControl control = Controller != null ? Controller.RichEditControl : null;
			if(control != null) control.CreateCommand(CommandId).Execute();
			base.PerformClick();
		}
	}
	public class FileNewItem : RichEditCommandBarItem { public FileNewItem() : base(RichEditCommandId.FileNew) { } }
	public class FileOpenItem : RichEditCommandBarItem { public FileOpenItem() : base(RichEditCommandId.FileOpen) { } }
	public class FileSaveItem : RichEditCommandBarItem { public FileSaveItem() : base(RichEditCommandId.FileSave) { } }
	public class UndoItem : RichEditCommandBarItem { public UndoItem() : base(RichEditCommandId.Undo) { } }
	public class RedoItem : RichEditCommandBarItem { public RedoItem() : base(RichEditCommandId.Redo) { } }
	public class PasteItem : RichEditCommandBarItem { public PasteItem() : base(RichEditCommandId.PasteSelection) { } }
	public class CutItem : RichEditCommandBarItem { public CutItem() : base(RichEditCommandId.CutSelection) { } }
	public class CopyItem : RichEditCommandBarItem { public CopyItem() : base(RichEditCommandId.CopySelection) { } }
	public class ChangeFontNameItem : RichEditCommandBarItem { public ChangeFontNameItem() : base(RichEditCommandId.ChangeFontName) { } }
	public class ChangeFontSizeItem : RichEditCommandBarItem { public ChangeFontSizeItem() : base(RichEditCommandId.ChangeFontSize) { } }
	public class ToggleFontBoldItem : RichEditCommandBarItem { public ToggleFontBoldItem() : base(RichEditCommandId.ToggleFontBold) { } }
	public class ToggleFontItalicItem : RichEditCommandBarItem { public ToggleFontItalicItem() : base(RichEditCommandId.ToggleFontItalic) { } }
	public class ToggleFontUnderlineItem : RichEditCommandBarItem { public ToggleFontUnderlineItem() : base(RichEditCommandId.ToggleFontUnderline) { } }
	public class ChangeFontColorItem : RichEditCommandBarItem { public ChangeFontColorItem() : base(RichEditCommandId.ChangeFontColor) { } }
	public class ChangeFontHighlightColorItem : RichEditCommandBarItem { public ChangeFontHighlightColorItem() : base(RichEditCommandId.ChangeFontBackColor) { } }
	public class ClearFormattingItem : RichEditCommandBarItem { public ClearFormattingItem() : base(RichEditCommandId.ClearFormatting) { } }
	public class ShowFontFormItem : RichEditCommandBarItem { public ShowFontFormItem() : base(RichEditCommandId.ShowFontForm) { } }
	public class ToggleBulletedListItem : RichEditCommandBarItem { public ToggleBulletedListItem() : base(RichEditCommandId.ToggleBulletedList) { } }
	public class ToggleNumberingListItem : RichEditCommandBarItem { public ToggleNumberingListItem() : base(RichEditCommandId.ToggleNumberingList) { } }
	public class DecreaseIndentItem : RichEditCommandBarItem { public DecreaseIndentItem() : base(RichEditCommandId.DecreaseIndent) { } }
	public class IncreaseIndentItem : RichEditCommandBarItem { public IncreaseIndentItem() : base(RichEditCommandId.IncreaseIndent) { } }
	public class ToggleParagraphAlignmentLeftItem : RichEditCommandBarItem { public ToggleParagraphAlignmentLeftItem() : base(RichEditCommandId.ToggleParagraphAlignmentLeft) { } }
	public class ToggleParagraphAlignmentCenterItem : RichEditCommandBarItem { public ToggleParagraphAlignmentCenterItem() : base(RichEditCommandId.ToggleParagraphAlignmentCenter) { } }
	public class ToggleParagraphAlignmentRightItem : RichEditCommandBarItem { public ToggleParagraphAlignmentRightItem() : base(RichEditCommandId.ToggleParagraphAlignmentRight) { } }
	public class ToggleParagraphAlignmentJustifyItem : RichEditCommandBarItem { public ToggleParagraphAlignmentJustifyItem() : base(RichEditCommandId.ToggleParagraphAlignmentJustify) { } }
	public class ShowParagraphFormItem : RichEditCommandBarItem { public ShowParagraphFormItem() : base(RichEditCommandId.ShowParagraphForm) { } }
	public class InsertTableItem : RichEditCommandBarItem { public InsertTableItem() : base(RichEditCommandId.InsertTable) { } }
	public class InsertPictureItem : RichEditCommandBarItem { public InsertPictureItem() : base(RichEditCommandId.InsertPicture) { } }
	public class InsertFloatingPictureItem : RichEditCommandBarItem { public InsertFloatingPictureItem() : base(RichEditCommandId.InsertFloatingPicture) { } }
	public class InsertHyperlinkItem : RichEditCommandBarItem { public InsertHyperlinkItem() : base(RichEditCommandId.InsertHyperlink) { } }
	// Offers the fields of the control's mail-merge data source (the members of its record type) in a menu; the one chosen is inserted.
	public class InsertMergeFieldItem : RichEditCommandBarItem {
		public InsertMergeFieldItem() : base(RichEditCommandId.InsertMailMergeField) { }
		public ContextMenuStrip FieldsMenu { get; private set; }
		public override void PerformClick() {
			RichEditControl control = Controller != null ? Controller.RichEditControl : null;
			if(control == null) return;
			Type type = control.Options.MailMerge.DataSource == null ? null : control.Options.MailMerge.DataSource.GetType().GetInterfaces()
				.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)).Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
			var menu = new DXPopupMenu();
			foreach(string field in type == null ? new string[0] : XafTypesInfo.Instance.FindTypeInfo(type).Members.Where(m => m.IsVisible && !m.IsList).Select(m => m.Name)) {
				menu.Items.Add(new DXMenuItem(field, (s, e) => {
					var command = (InsertMergeFieldCommand)control.CreateCommand(CommandId);
					command.FieldArgument = ((DXMenuItem)s).Caption;
					command.Execute();
				}));
			}
			FieldsMenu = menu.CreateContextMenu();
			FieldsMenu.Show(Cursor.Position);
		}
	}

	public class CommonBar : Bar { }
	public class FileInfoBar : Bar { }
	public class ClipboardBar : Bar { }
	public class FontBar : Bar { }
	public class ParagraphBar : Bar { }
	public class StylesBar : Bar { }
	public class EditingBar : Bar { }
	public class PagesBar : Bar { }
	public class TablesBar : Bar { }
	public class IllustrationsBar : Bar { }
	public class LinksBar : Bar { }
	public class HeaderFooterBar : Bar { }
	public class TextBar : Bar { }
	public class SymbolsBar : Bar { }
	public class TableStyleOptionsBar : Bar { }
	public class TableStylesBar : Bar { }
	public class TableDrawBordersBar : Bar { }
	public class TableTableBar : Bar { }
	public class TableRowsAndColumnsBar : Bar { }
	public class TableMergeBar : Bar { }
	public class TableCellSizeBar : Bar { }
	public class TableAlignmentBar : Bar { }
	public class FloatingPictureShapeStylesBar : Bar { }
	public class FloatingPictureArrangeBar : Bar { }
	public class MailMergeBar : Bar { }

	public class FileRibbonPage : RibbonPage { public FileRibbonPage() : base("File") { } }
	public class HomeRibbonPage : RibbonPage { public HomeRibbonPage() : base("Home") { } }
	public class MailingsRibbonPage : RibbonPage { public MailingsRibbonPage() : base("Mail Merge") { } }
	public class CommonRibbonPageGroup : RibbonPageGroup { public CommonRibbonPageGroup() : base("Common") { } }

	// The bars and ribbon pages of the toolbar kinds asked for; every item acts on the controller's control.
	static class RichEditUIBuilder {
		static readonly Tuple<RichEditToolbarType, Type, Type[]>[] bars = {
			Define(RichEditToolbarType.File, typeof(CommonBar), typeof(FileNewItem), typeof(FileOpenItem), typeof(FileSaveItem), typeof(UndoItem), typeof(RedoItem)),
			Define(RichEditToolbarType.File, typeof(FileInfoBar)),
			Define(RichEditToolbarType.Home, typeof(ClipboardBar), typeof(PasteItem), typeof(CutItem), typeof(CopyItem)),
			Define(RichEditToolbarType.Home, typeof(FontBar), typeof(ChangeFontNameItem), typeof(ChangeFontSizeItem), typeof(ToggleFontBoldItem), typeof(ToggleFontItalicItem),
				typeof(ToggleFontUnderlineItem), typeof(ChangeFontColorItem), typeof(ChangeFontHighlightColorItem), typeof(ClearFormattingItem), typeof(ShowFontFormItem)),
			Define(RichEditToolbarType.Home, typeof(ParagraphBar), typeof(ToggleBulletedListItem), typeof(ToggleNumberingListItem), typeof(DecreaseIndentItem), typeof(IncreaseIndentItem),
				typeof(ToggleParagraphAlignmentLeftItem), typeof(ToggleParagraphAlignmentCenterItem), typeof(ToggleParagraphAlignmentRightItem), typeof(ToggleParagraphAlignmentJustifyItem), typeof(ShowParagraphFormItem)),
			Define(RichEditToolbarType.Home, typeof(StylesBar)), Define(RichEditToolbarType.Home, typeof(EditingBar)),
			Define(RichEditToolbarType.Insert, typeof(PagesBar)), Define(RichEditToolbarType.Insert, typeof(TablesBar), typeof(InsertTableItem)),
			Define(RichEditToolbarType.Insert, typeof(IllustrationsBar), typeof(InsertPictureItem), typeof(InsertFloatingPictureItem)),
			Define(RichEditToolbarType.Insert, typeof(LinksBar), typeof(InsertHyperlinkItem)), Define(RichEditToolbarType.Insert, typeof(HeaderFooterBar)),
			Define(RichEditToolbarType.Insert, typeof(TextBar)), Define(RichEditToolbarType.Insert, typeof(SymbolsBar)),
			Define(RichEditToolbarType.Table, typeof(TableStyleOptionsBar)), Define(RichEditToolbarType.Table, typeof(TableStylesBar)), Define(RichEditToolbarType.Table, typeof(TableDrawBordersBar)),
			Define(RichEditToolbarType.Table, typeof(TableTableBar)), Define(RichEditToolbarType.Table, typeof(TableRowsAndColumnsBar)), Define(RichEditToolbarType.Table, typeof(TableMergeBar)),
			Define(RichEditToolbarType.Table, typeof(TableCellSizeBar)), Define(RichEditToolbarType.Table, typeof(TableAlignmentBar)),
			Define(RichEditToolbarType.FloatingObject, typeof(FloatingPictureShapeStylesBar)), Define(RichEditToolbarType.FloatingObject, typeof(FloatingPictureArrangeBar)),
			Define(RichEditToolbarType.Mailings | RichEditToolbarType.MailMerge, typeof(MailMergeBar), typeof(InsertMergeFieldItem)),
		};
		static Tuple<RichEditToolbarType, Type, Type[]> Define(RichEditToolbarType kind, Type bar, params Type[] items) { return Tuple.Create(kind, bar, items); }
		static BarItem Item(Type type, RichEditBarController controller) {
			var item = (RichEditCommandBarItem)Activator.CreateInstance(type);
			item.Controller = controller;
			return item;
		}
		public static BarManager CreateBars(RichEditBarController controller, RichEditToolbarType toolbarType) {
			var manager = new BarManager();
			foreach(var definition in bars.Where(d => (d.Item1 & toolbarType) != 0)) {
				var bar = (Bar)Activator.CreateInstance(definition.Item2);
				foreach(Type itemType in definition.Item3) bar.ItemLinks.Add(Item(itemType, controller));
				manager.Bars.Add(bar);
			}
			return manager;
		}
		// Default pages File, Home, Insert and Mail Merge; contextual categories for tables and pictures.
		public static RibbonControl CreateRibbon(RichEditBarController controller, RichEditToolbarType toolbarType) {
			var ribbon = new RibbonControl();
			if((toolbarType & RichEditToolbarType.File) != 0) ribbon.Pages.Add(Page(new FileRibbonPage(), controller, new CommonRibbonPageGroup(), typeof(CommonBar)));
			if((toolbarType & RichEditToolbarType.Home) != 0) ribbon.Pages.Add(Page(new HomeRibbonPage(), controller, null, typeof(ClipboardBar), typeof(FontBar), typeof(ParagraphBar)));
			if((toolbarType & RichEditToolbarType.Insert) != 0) ribbon.Pages.Add(Page(new RibbonPage("Insert"), controller, null, typeof(TablesBar), typeof(IllustrationsBar), typeof(LinksBar)));
			if((toolbarType & (RichEditToolbarType.Mailings | RichEditToolbarType.MailMerge)) != 0) ribbon.Pages.Add(Page(new MailingsRibbonPage(), controller, null, typeof(MailMergeBar)));
			if((toolbarType & RichEditToolbarType.Table) != 0) ribbon.PageCategories.Add(Category("Table Tools", "Design", "Layout"));
			if((toolbarType & RichEditToolbarType.FloatingObject) != 0) ribbon.PageCategories.Add(Category("Picture Tools", "Format"));
			ribbon.SelectedPage = ribbon.Pages.FirstOrDefault();
			return ribbon;
		}
		static RibbonPage Page(RibbonPage page, RichEditBarController controller, RibbonPageGroup firstGroup, params Type[] barTypes) {
			foreach(Type barType in barTypes) {
				RibbonPageGroup group = firstGroup ?? new RibbonPageGroup(CaptionHelper.ConvertCompoundName(barType.Name.Replace("Bar", "")));
				firstGroup = null;
				foreach(Type itemType in bars.First(d => d.Item2 == barType).Item3) group.ItemLinks.Add(Item(itemType, controller));
				page.Groups.Add(group);
			}
			return page;
		}
		static RibbonPageCategory Category(string text, params string[] pages) {
			var category = new ControlCommandBasedRibbonPageCategory<RichEditControl, RichEditCommandId> { Text = text };
			foreach(string page in pages) category.Pages.Add(new RibbonPage(page));
			return category;
		}
	}
}
