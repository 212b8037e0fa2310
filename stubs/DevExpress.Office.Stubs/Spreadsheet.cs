// Stand-in for the spreadsheet control: a DataGridView over a workbook of cell values (formulas kept as text, not calculated), XLSX via DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Office;
using DevExpress.Spreadsheet;
using DevExpress.Utils.Commands;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Commands.Ribbon;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Menu;
using DevExpress.XtraSpreadsheet.Services;
using DevExpress.XtraSpreadsheet.UI;
using global::DocumentFormat.OpenXml.Packaging;
using S = global::DocumentFormat.OpenXml.Spreadsheet;

namespace DevExpress.Spreadsheet {
	/// <summary>
	/// Imitates the spreadsheet control with a DataGridView that shows the first worksheet of an
	/// in-memory Workbook. Each Worksheet keeps its cell values in a dictionary keyed by A1
	/// reference, and the Workbook reads and writes XLSX through the Open XML SDK. Edits from the
	/// grid or the formula bar go into the worksheet, whose Changed event refills the grid unless
	/// the control's filling flag shows that the control itself is writing.
	/// SpreadsheetCommandFactoryService supplies the commands, and items built by
	/// SpreadsheetUIBuilder run them on the control held by the shared SpreadsheetBarController.
	/// Unlike the library, formulas are never calculated, only the first sheet is shown and no cell
	/// formatting is kept.
	/// </summary>
	public enum DocumentFormat { Undefined, Xlsx }
	public class Cell {
		readonly Worksheet sheet;
		internal Cell(Worksheet sheet, string reference) { this.sheet = sheet; Reference = reference; }
		public string Reference { get; private set; }
		/// <summary>
		/// An empty cell reads as null here, and any object can be stored, whereas the library's
		/// Cell.Value is a CellValue that is empty rather than null.
		/// </summary>
		public object Value { get { return sheet.GetValue(Reference); } set { sheet.SetValue(Reference, value); } }
	}
	public class CellCollection {
		readonly Worksheet sheet;
		internal CellCollection(Worksheet sheet) { this.sheet = sheet; }
		public Cell this[string reference] { get { return new Cell(sheet, reference.ToUpperInvariant()); } }
	}
	// The values of one sheet by cell reference (A1); an empty value removes the cell.
	public class Worksheet {
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public Worksheet(string name) { Name = name; Cells = new CellCollection(this); }
		public string Name { get; set; }
		public CellCollection Cells { get; private set; }
		internal Workbook Workbook { get; set; }
		public IEnumerable<string> UsedReferences { get { return values.Keys.OrderBy(r => Position(r).Item1).ThenBy(r => Position(r).Item2).ToList(); } }
		internal object GetValue(string reference) { object value; return values.TryGetValue(reference, out value) ? value : null; }
		internal void SetValue(string reference, object value) {
			if(value == null || value as string == string.Empty) values.Remove(reference); else values[reference] = value;
			if(Workbook != null) Workbook.OnChanged();
		}
		// (row, column), both from 1.
		public static Tuple<int, int> Position(string reference) {
			Match match = Regex.Match(reference, "^([A-Z]+)([0-9]+)$");
			if(!match.Success) throw new ArgumentException("Not a cell reference: " + reference);
			int column = match.Groups[1].Value.Aggregate(0, (n, c) => n * 26 + (c - 'A' + 1));
			return Tuple.Create(int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture), column);
		}
		public static string ColumnName(int column) {
			string name = string.Empty;
			for(; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
			return name;
		}
	}
	public class Workbook {
		public Workbook() { Worksheets = new List<Worksheet>(); }
		public List<Worksheet> Worksheets { get; private set; }
		public Worksheet AddWorksheet(string name) { var sheet = new Worksheet(name) { Workbook = this }; Worksheets.Add(sheet); return sheet; }
		public event EventHandler Changed;
		internal void OnChanged() { if(Changed != null) Changed(this, EventArgs.Empty); }

		public void Save(Stream stream) {
			using(var document = SpreadsheetDocument.Create(stream, global::DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook)) {
				WorkbookPart workbookPart = document.AddWorkbookPart();
				workbookPart.Workbook = new S.Workbook();
				S.Sheets sheets = workbookPart.Workbook.AppendChild(new S.Sheets());
				uint sheetId = 1;
				foreach(Worksheet sheet in Worksheets) {
					var part = workbookPart.AddNewPart<WorksheetPart>();
					var data = new S.SheetData();
					foreach(var row in sheet.UsedReferences.GroupBy(r => Worksheet.Position(r).Item1))
						data.Append(new S.Row(row.Select(r => NewCell(r, sheet.GetValue(r)))) { RowIndex = (uint)row.Key });
					part.Worksheet = new S.Worksheet(data);
					sheets.Append(new S.Sheet { Id = workbookPart.GetIdOfPart(part), SheetId = sheetId++, Name = sheet.Name });
				}
			}
		}
		/// <summary>
		/// A formula is written without a cached result, and no styles part is written at all,
		/// whereas the library stores calculated values and cell formatting.
		/// </summary>
		static S.Cell NewCell(string reference, object value) {
			var cell = new S.Cell { CellReference = reference };
			string text = value as string;
			if(text != null && text.StartsWith("=")) cell.CellFormula = new S.CellFormula(text.Substring(1));
			else if(value is bool) { cell.DataType = S.CellValues.Boolean; cell.CellValue = new S.CellValue((bool)value ? "1" : "0"); }
			else if(text == null) cell.CellValue = new S.CellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			else { cell.DataType = S.CellValues.InlineString; cell.InlineString = new S.InlineString(new S.Text(text)); }
			return cell;
		}
		public static Workbook Load(Stream stream) {
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;
			var workbook = new Workbook();
			using(var document = SpreadsheetDocument.Open(copy, false)) {
				WorkbookPart workbookPart = document.WorkbookPart;
				List<string> shared = workbookPart.SharedStringTablePart != null
					? workbookPart.SharedStringTablePart.SharedStringTable.Elements<S.SharedStringItem>().Select(i => i.InnerText).ToList() : new List<string>();
				foreach(S.Sheet entry in workbookPart.Workbook.Sheets.Elements<S.Sheet>()) {
					Worksheet sheet = workbook.AddWorksheet(entry.Name);
					var part = (WorksheetPart)workbookPart.GetPartById(entry.Id);
					foreach(S.Cell cell in part.Worksheet.Descendants<S.Cell>()) sheet.SetValue(cell.CellReference.Value, ValueOf(cell, shared));
				}
			}
			return workbook;
		}
		/// <summary>
		/// Numbers come back as doubles whatever their number format, so a date cell reads as its
		/// serial number here, unlike the library, which gives a date-time value.
		/// </summary>
		static object ValueOf(S.Cell cell, List<string> shared) {
			if(cell.CellFormula != null) return "=" + cell.CellFormula.Text;
			string text = cell.CellValue != null ? cell.CellValue.Text : null;
			if(cell.DataType == null) return text == null ? null : (object)double.Parse(text, CultureInfo.InvariantCulture);
			if(cell.DataType.Value == S.CellValues.SharedString) return shared[int.Parse(text, CultureInfo.InvariantCulture)];
			if(cell.DataType.Value == S.CellValues.InlineString) return cell.InlineString != null ? cell.InlineString.InnerText : null;
			if(cell.DataType.Value == S.CellValues.Boolean) return text == "1";
			if(cell.DataType.Value == S.CellValues.Number) return double.Parse(text, CultureInfo.InvariantCulture);
			return text;
		}
	}
}

namespace DevExpress.XtraSpreadsheet {
	public enum CellEditorEnterValueMode { Default, ActiveCell }
	[Flags]
	public enum SpreadsheetToolbarType { None = 0, File = 1, Home = 2, Insert = 4, PageLayout = 8, Formulas = 16, Data = 32, Review = 64, View = 128, ChartTools = 256, TableTools = 512, DrawingTools = 1024, PictureTools = 2048, PivotTableTools = 4096, All = 8191 }
	public interface ISpreadsheetControl { }
	public class PopupMenuShowingEventArgs : EventArgs {
		public PopupMenuShowingEventArgs(SpreadsheetPopupMenu menu) { Menu = menu; }
		public SpreadsheetPopupMenu Menu { get; private set; }
	}
	public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

	// Shows the first sheet of its workbook; a cell edited by the user changes the workbook and marks it modified.
	public class SpreadsheetControl : DataGridView, ISpreadsheetControl, IInnerSpreadsheetControl {
		const string FileFilter = "Excel workbooks (*.xlsx)|*.xlsx|All files (*.*)|*.*";
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		Workbook document;
		SpreadsheetBarController barController;
		bool modified, filling, showFormulas;
		float zoomFactor = 1;
		public SpreadsheetControl() {
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			RowHeadersWidth = 50;
			services[typeof(ISpreadsheetCommandFactoryService)] = new SpreadsheetCommandFactoryService(this);
			CreateNewDocument();
		}
		public Workbook Document {
			get { return document; }
			private set {
				if(document != null) document.Changed -= Document_Changed;
				document = value;
				document.Changed += Document_Changed;
				FillGrid();
			}
		}
		/// <summary>
		/// This is fixed to the first worksheet here, while the library lets code and the user
		/// switch the active sheet.
		/// </summary>
		Worksheet ActiveWorksheet { get { return document.Worksheets[0]; } }
		public string DocumentFileName { get; private set; }
		public IDXMenuManager MenuManager { get; set; }
		public bool Modified {
			get { return modified; }
			set { if(modified == value) return; modified = value; if(ModifiedChanged != null) ModifiedChanged(this, EventArgs.Empty); }
		}
		public bool ShowFormulas { get { return showFormulas; } set { showFormulas = value; FillGrid(); } }
		public bool ShowGridlines { get { return CellBorderStyle != DataGridViewCellBorderStyle.None; } set { CellBorderStyle = value ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.None; } }
		public bool ShowHeadings { get { return ColumnHeadersVisible; } set { ColumnHeadersVisible = value; RowHeadersVisible = value; } }
		public bool PrintGridlines { get; set; }
		public bool PrintHeadings { get; set; }
		public float ZoomFactor {
			get { return zoomFactor; }
			// Zoom only rescales the default cell font here, with a floor of 0.1 and no upper
			// limit, whereas the library zooms the whole view.
			set { zoomFactor = Math.Max(0.1f, value); DefaultCellStyle.Font = new Font(Font.FontFamily, Font.Size * zoomFactor); }
		}
		public IInnerSpreadsheetControl InnerControl { get { return this; } }
		public SpreadsheetBarController BarController {
			get { if(barController == null) barController = new SpreadsheetBarController { Control = this }; return barController; }
		}
		public event EventHandler ModifiedChanged;
		public event EventHandler UpdateUI;
		public event PopupMenuShowingEventHandler PopupMenuShowing;

		void Document_Changed(object sender, EventArgs e) { if(!filling) FillGrid(); }
		// Columns and rows a little beyond the used cells; a formula shows as its text.
		void FillGrid() {
			filling = true;
			try {
				List<Tuple<int, int>> used = ActiveWorksheet.UsedReferences.Select(Worksheet.Position).ToList();
				int columns = Math.Max(8, used.Select(p => p.Item2).DefaultIfEmpty(0).Max() + 3), rows = Math.Max(30, used.Select(p => p.Item1).DefaultIfEmpty(0).Max() + 10);
				Rows.Clear();
				Columns.Clear();
				for(int c = 1; c <= columns; c++) Columns.Add(Worksheet.ColumnName(c), Worksheet.ColumnName(c));
				Rows.Add(rows);
				for(int r = 0; r < rows; r++) Rows[r].HeaderCell.Value = (r + 1).ToString(CultureInfo.InvariantCulture);
				foreach(string reference in ActiveWorksheet.UsedReferences) {
					Tuple<int, int> position = Worksheet.Position(reference);
					object value = ActiveWorksheet.GetValue(reference);
					string text = value as string;
					// Since nothing is calculated here, a formula is shown as its text after a #
					// mark when formulas are hidden, where the library would show the computed
					// result.
					Rows[position.Item1 - 1].Cells[position.Item2 - 1].Value = text != null && text.StartsWith("=") && !showFormulas ? "#" + text : Convert.ToString(value, CultureInfo.CurrentCulture);
				}
			}
			finally { filling = false; }
		}
		// A typed number is kept as a number, any other text as text.
		protected override void OnCellValueChanged(DataGridViewCellEventArgs e) {
			base.OnCellValueChanged(e);
			if(filling || e.RowIndex < 0 || e.ColumnIndex < 0) return;
			string text = Convert.ToString(this[e.ColumnIndex, e.RowIndex].Value, CultureInfo.CurrentCulture);
			double number;
			filling = true;
			// Only numbers in the current culture are recognized, so TRUE or a date stays text
			// here, unlike the library, which also parses booleans and dates; text starting with =
			// is kept as an uncalculated formula.
			try { ActiveWorksheet.SetValue(Worksheet.ColumnName(e.ColumnIndex + 1) + (e.RowIndex + 1), double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) ? (object)number : text); }
			finally { filling = false; }
			Modified = true;
		}
		protected override void OnCurrentCellChanged(EventArgs e) { base.OnCurrentCellChanged(e); if(UpdateUI != null) UpdateUI(this, EventArgs.Empty); }
		// Mono raises Enter before the window's active control is this one; it is raised once the focus has settled, as on .NET.
		protected override void OnEnter(EventArgs e) { BeginInvoke(new Action(() => { base.OnEnter(e); if(UpdateUI != null) UpdateUI(this, EventArgs.Empty); })); }
		protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if(e.Button == MouseButtons.Right) ShowPopupMenu(e.Location); }
		public SpreadsheetPopupMenu ShowPopupMenu(Point location) {
			var menu = new SpreadsheetPopupMenu();
			if(PopupMenuShowing != null) PopupMenuShowing(this, new PopupMenuShowingEventArgs(menu));
			if(IsHandleCreated && Visible && menu.Items.Count > 0) menu.CreateContextMenu().Show(this, location);
			return menu;
		}
		public string CurrentCellReference { get { return CurrentCell != null ? Worksheet.ColumnName(CurrentCell.ColumnIndex + 1) + (CurrentCell.RowIndex + 1) : null; } }

		public T GetService<T>() { object service; return services.TryGetValue(typeof(T), out service) ? (T)service : default(T); }
		public void ReplaceService<T>(T service) { services[typeof(T)] = service; }
		public SpreadsheetCommand CreateCommand(SpreadsheetCommandId id) { return GetService<ISpreadsheetCommandFactoryService>().CreateCommand(id); }
		public RibbonControl CreateRibbon(SpreadsheetToolbarType toolbarType) { return SpreadsheetUIBuilder.CreateRibbon(BarController, toolbarType); }
		public BarManager CreateBars(SpreadsheetToolbarType toolbarType) { return SpreadsheetUIBuilder.CreateBars(BarController, toolbarType); }

		// A cell being edited takes its value now.
		public void CloseCellEditor(CellEditorEnterValueMode mode) { if(IsCurrentCellInEditMode) EndEdit(); }
		public void CreateNewDocument() {
			var workbook = new Workbook();
			workbook.AddWorksheet("Sheet1");
			Document = workbook;
			DocumentFileName = null;
			Modified = false;
		}
		public byte[] SaveDocument(Spreadsheet.DocumentFormat format) {
			using(var stream = new MemoryStream()) { SaveDocument(stream, format); return stream.ToArray(); }
		}
		public void SaveDocument(Stream stream, Spreadsheet.DocumentFormat format) {
			CheckFormat(format);
			document.Save(stream);
		}
		public void LoadDocument(byte[] content, Spreadsheet.DocumentFormat format) { LoadDocument(new MemoryStream(content), format); }
		public void LoadDocument(Stream stream, Spreadsheet.DocumentFormat format) {
			CheckFormat(format);
			Workbook workbook = Workbook.Load(stream);
			if(workbook.Worksheets.Count == 0) workbook.AddWorksheet("Sheet1");
			Document = workbook;
			Modified = false;
		}
		static void CheckFormat(Spreadsheet.DocumentFormat format) {
			// Any format other than XLSX or Undefined throws here, and Undefined is treated as
			// XLSX, while the library also reads and writes other formats such as XLS and CSV.
			if(format != Spreadsheet.DocumentFormat.Xlsx && format != Spreadsheet.DocumentFormat.Undefined) throw new NotSupportedException("Only XLSX workbooks are supported.");
		}
		public void LoadDocument() { LoadDocumentFromFile(); }
		void IInnerSpreadsheetControl.LoadDocument() { LoadDocumentFromFile(); }
		bool LoadDocumentFromFile() {
			string fileName = OfficeFileDialogs.ChooseFileToOpen(FileFilter);
			if(fileName == null) return false;
			LoadDocument(fileName);
			return true;
		}
		public void LoadDocument(string fileName) {
			using(Stream stream = File.OpenRead(fileName)) LoadDocument(stream, Spreadsheet.DocumentFormat.Xlsx);
			DocumentFileName = fileName;
		}
		public void SaveDocument(string fileName) {
			using(Stream stream = File.Create(fileName)) SaveDocument(stream, Spreadsheet.DocumentFormat.Xlsx);
			DocumentFileName = fileName;
		}
		public void SaveDocumentAs() {
			string fileName = OfficeFileDialogs.ChooseFileToSave(FileFilter);
			if(fileName != null) SaveDocument(fileName);
		}
	}

	// The current cell's reference and content (a formula as its text); Enter writes the content to the cell.
	public class SpreadsheetFormulaBar : Control {
		readonly Label reference = new Label { Dock = DockStyle.Left, Width = 50, TextAlign = ContentAlignment.MiddleLeft };
		readonly TextBox content = new TextBox { Dock = DockStyle.Fill };
		SpreadsheetControl spreadsheetControl;
		public SpreadsheetFormulaBar() {
			Height = content.PreferredHeight;
			Controls.Add(content);
			Controls.Add(reference);
			content.KeyDown += (s, e) => {
				if(e.KeyCode != Keys.Enter || spreadsheetControl == null || spreadsheetControl.CurrentCellReference == null || spreadsheetControl.ReadOnly) return;
				// The typed text is stored as a string even when it is a number, unlike an edit
				// made in the grid, which OnCellValueChanged parses into a double.
				spreadsheetControl.Document.Worksheets[0].Cells[spreadsheetControl.CurrentCellReference].Value = content.Text;
				spreadsheetControl.Modified = true;
			};
		}
		public SpreadsheetControl SpreadsheetControl {
			get { return spreadsheetControl; }
			set {
				if(spreadsheetControl != null) spreadsheetControl.CurrentCellChanged -= Control_CurrentCellChanged;
				spreadsheetControl = value;
				if(spreadsheetControl != null) spreadsheetControl.CurrentCellChanged += Control_CurrentCellChanged;
			}
		}
		void Control_CurrentCellChanged(object sender, EventArgs e) {
			string cell = spreadsheetControl.CurrentCellReference;
			reference.Text = cell;
			content.Text = cell != null ? Convert.ToString(spreadsheetControl.Document.Worksheets[0].Cells[cell].Value, CultureInfo.CurrentCulture) : string.Empty;
		}
	}
}

namespace DevExpress.XtraSpreadsheet.Menu {
	public class SpreadsheetPopupMenu : DXPopupMenu { }
}

namespace DevExpress.XtraSpreadsheet.Localization {
	public enum XtraSpreadsheetStringId { ContextTabNameSpreadsheetDefault, PageGroupNameEditing }
	public static class XtraSpreadsheetLocalizer {
		public static string GetString(XtraSpreadsheetStringId id) {
			return DevExpress.ExpressApp.Utils.CaptionHelper.ConvertCompoundName(id.ToString().Replace("ContextTabName", "").Replace("PageGroupName", "").Replace("Default", ""));
		}
	}
}

namespace DevExpress.XtraSpreadsheet.Commands {
	public enum SpreadsheetCommandId {
		None, FileNew, FileOpen, FileSave, FileSaveAs, FileEncrypt, FileUndo, FileRedo, FileShowDocumentProperties, PasteSelection, CutSelection, CopySelection,
		FormatFontName, FormatFontSize, FormatFontBold, FormatFontItalic, FormatFontUnderline, FormatBordersCommandGroup, FormatFillColor, FormatFontColor,
		FormatAlignmentLeft, FormatAlignmentCenter, FormatAlignmentRight, FormatDecreaseIndent, FormatIncreaseIndent, FormatWrapText, EditingMergeCellsCommandGroup,
		FormatNumber, FormatNumberPercent, FormatNumberAccounting, FormatNumberIncreaseDecimal, FormatNumberDecreaseDecimal, FormatCommandGroup,
		InsertPicture, InsertHyperlink, InsertSymbol, DataSortAscending, DataSortDescending, PageSetupPrintGridlines, PageSetupPrintHeadings,
		ViewShowGridlines, ViewShowHeadings, ViewShowFormulas, ViewZoom, ViewZoomIn, ViewZoomOut, ViewZoom100Percent
	}
	public interface IInnerSpreadsheetControl { void LoadDocument(); }
	public class SpreadsheetCommand : Command {
		public SpreadsheetCommand(ISpreadsheetControl control) { Control = control; }
		public ISpreadsheetControl Control { get; private set; }
		public IInnerSpreadsheetControl InnerControl { get { return ((SpreadsheetControl)Control).InnerControl; } }
		protected SpreadsheetControl SpreadsheetControl { get { return (SpreadsheetControl)Control; } }
		protected override object CommandControl { get { return Control; } }
	}
	class SpreadsheetControlCommand : SpreadsheetCommand {
		readonly Action<SpreadsheetControl> execute;
		readonly bool changesDocument;
		public SpreadsheetControlCommand(SpreadsheetControl control, bool changesDocument, Action<SpreadsheetControl> execute) : base(control) {
			this.execute = execute;
			this.changesDocument = changesDocument;
		}
		public override void UpdateUIState(ICommandUIState state) { state.Enabled = !changesDocument || !SpreadsheetControl.ReadOnly; }
		protected override void ExecuteCore() { execute(SpreadsheetControl); }
	}
	public class OpenDocumentCommand : SpreadsheetCommand {
		public OpenDocumentCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore(ICommandUIState state) {
			CheckExecutedAtUIThread();
			InnerControl.LoadDocument();
		}
	}
	public class SaveDocumentCommand : SpreadsheetCommand {
		public SaveDocumentCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() {
			if(SpreadsheetControl.DocumentFileName != null) SpreadsheetControl.SaveDocument(SpreadsheetControl.DocumentFileName);
			else SpreadsheetControl.SaveDocumentAs();
			SpreadsheetControl.Modified = false;
		}
	}
	// Workbook encryption is not part of this build.
	public class EncryptDocumentCommand : SpreadsheetCommand { public EncryptDocumentCommand(ISpreadsheetControl control) : base(control) { } }
	public class CreateEmptyDocumentCommand : SpreadsheetCommand {
		public CreateEmptyDocumentCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.CreateNewDocument(); }
	}
	public class PageSetupPrintGridlinesCommand : SpreadsheetCommand {
		public PageSetupPrintGridlinesCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.PrintGridlines = !SpreadsheetControl.PrintGridlines; }
	}
	public class PageSetupPrintHeadingsCommand : SpreadsheetCommand {
		public PageSetupPrintHeadingsCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.PrintHeadings = !SpreadsheetControl.PrintHeadings; }
	}
	public class ViewShowGridlinesCommand : SpreadsheetCommand {
		public ViewShowGridlinesCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.ShowGridlines = !SpreadsheetControl.ShowGridlines; }
	}
	public class ViewShowHeadingsCommand : SpreadsheetCommand {
		public ViewShowHeadingsCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.ShowHeadings = !SpreadsheetControl.ShowHeadings; }
	}
	public class ViewShowFormulasCommand : SpreadsheetCommand {
		public ViewShowFormulasCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.ShowFormulas = !SpreadsheetControl.ShowFormulas; }
	}
	// The zoom dialog is not part of this build.
	public class ViewZoomCommand : SpreadsheetCommand { public ViewZoomCommand(ISpreadsheetControl control) : base(control) { } }
	public class ViewZoomInCommand : SpreadsheetCommand {
		public ViewZoomInCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.ZoomFactor += 0.1f; }
	}
	public class ViewZoomOutCommand : SpreadsheetCommand {
		public ViewZoomOutCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.ZoomFactor -= 0.1f; }
	}
	public class ViewZoom100PercentCommand : SpreadsheetCommand {
		public ViewZoom100PercentCommand(ISpreadsheetControl control) : base(control) { }
		protected override void ExecuteCore() { SpreadsheetControl.ZoomFactor = 1; }
	}
}

namespace DevExpress.XtraSpreadsheet.Services {
	public interface ISpreadsheetCommandFactoryService {
		SpreadsheetCommand CreateCommand(SpreadsheetCommandId id);
	}
	// The control's own commands; formatting, clipboard, history and sorting are plain commands that do nothing.
	public class SpreadsheetCommandFactoryService : ISpreadsheetCommandFactoryService {
		readonly SpreadsheetControl control;
		public SpreadsheetCommandFactoryService(SpreadsheetControl control) { this.control = control; }
		public SpreadsheetCommand CreateCommand(SpreadsheetCommandId id) {
			switch(id) {
				case SpreadsheetCommandId.FileNew: return new CreateEmptyDocumentCommand(control);
				case SpreadsheetCommandId.FileOpen: return new OpenDocumentCommand(control);
				case SpreadsheetCommandId.FileSave: return new SaveDocumentCommand(control);
				case SpreadsheetCommandId.FileSaveAs: return new SpreadsheetControlCommand(control, false, c => c.SaveDocumentAs());
				case SpreadsheetCommandId.FileEncrypt: return new EncryptDocumentCommand(control);
				case SpreadsheetCommandId.PageSetupPrintGridlines: return new PageSetupPrintGridlinesCommand(control);
				case SpreadsheetCommandId.PageSetupPrintHeadings: return new PageSetupPrintHeadingsCommand(control);
				case SpreadsheetCommandId.ViewShowGridlines: return new ViewShowGridlinesCommand(control);
				case SpreadsheetCommandId.ViewShowHeadings: return new ViewShowHeadingsCommand(control);
				case SpreadsheetCommandId.ViewShowFormulas: return new ViewShowFormulasCommand(control);
				case SpreadsheetCommandId.ViewZoom: return new ViewZoomCommand(control);
				case SpreadsheetCommandId.ViewZoomIn: return new ViewZoomInCommand(control);
				case SpreadsheetCommandId.ViewZoomOut: return new ViewZoomOutCommand(control);
				case SpreadsheetCommandId.ViewZoom100Percent: return new ViewZoom100PercentCommand(control);
				case SpreadsheetCommandId.CopySelection: case SpreadsheetCommandId.FileShowDocumentProperties: return new SpreadsheetControlCommand(control, false, c => { });
				default: return new SpreadsheetControlCommand(control, true, c => { });
			}
		}
	}
}

namespace DevExpress.XtraSpreadsheet.UI {
	public class SpreadsheetBarController {
		public object Control { get; set; }
		public SpreadsheetControl SpreadsheetControl { get { return Control as SpreadsheetControl; } set { Control = value; } }
	}
	public interface ISpreadsheetCommandBarItem { SpreadsheetCommandId CommandId { get; } }
	// An item that runs one command on the controller's control, through the control's command factory.
	public class SpreadsheetCommandBarButtonItem : BarItem, ISpreadsheetCommandBarItem {
		public SpreadsheetCommandBarButtonItem(SpreadsheetCommandId commandId) { CommandId = commandId; Caption = DevExpress.ExpressApp.Utils.CaptionHelper.ConvertCompoundName(commandId.ToString()); }
		public SpreadsheetCommandId CommandId { get; private set; }
		public string CommandName { get { return CommandId.ToString(); } }
		public SpreadsheetBarController Controller { get; set; }
		public override void UpdateState() {
			SpreadsheetControl control = Controller != null ? Controller.SpreadsheetControl : null;
			Enabled = control != null && control.CreateCommand(CommandId).CanExecute();
		}
		public override void PerformClick() {
			SpreadsheetControl control = Controller != null ? Controller.SpreadsheetControl : null;
			if(control != null) control.CreateCommand(CommandId).Execute();
			base.PerformClick();
		}
	}
	public class CommonBar : Bar { }
	public class ClipboardBar : Bar { }
	public class FontBar : Bar { }
	public class AlignmentBar : Bar { }
	public class NumberBar : Bar { }
	public class StylesBar : Bar { }
	public class CellsBar : Bar { }
	public class EditingBar : Bar { }
	public class TablesBar : Bar { }
	public class IllustrationsBar : Bar { }
	public class ChartsBar : Bar { }
	public class LinksBar : Bar { }
	public class SymbolsBar : Bar { }
	public class FunctionLibraryBar : Bar { }
	public class FormulaDefinedNamesBar : Bar { }
	public class FormulaAuditingBar : Bar { }
	public class FormulaCalculationBar : Bar { }
	public class SortAndFilterBar : Bar { }
	public class DataToolsBar : Bar { }
	public class OutlineBar : Bar { }
	public class ChartsDesignTypeBar : Bar { }
	public class ChartsDesignDataBar : Bar { }
	public class ChartsDesignLocationBar : Bar { }
	public class ChartsLayoutAxesBar : Bar { }
	public class ChartsLayoutLabelsBar : Bar { }
	public class ChartsLayoutAnalysisBar : Bar { }
	public class ChartsFormatArrangeBar : Bar { }
	public class TablePropertiesBar : Bar { }
	public class TableToolsBar : Bar { }
	public class TableStyleOptionsBar : Bar { }
	public class PictureFormatArrangeBar : Bar { }
	public class DrawingFormatArrangeBar : Bar { }
	public class PivotTableAnalyzePivotTableBar : Bar { }
	public class PivotTableAnalyzeActiveFieldBar : Bar { }
	public class PivotTableAnalyzeGroupBar : Bar { }
	public class PivotTableAnalyzeDataBar : Bar { }
	public class PivotTableAnalyzeActionsBar : Bar { }
	public class PivotTableAnalyzeCalculationsBar : Bar { }
	public class PivotTableAnalyzeShowBar : Bar { }
	public class PivotTableDesignLayoutBar : Bar { }
	public class PivotTableDesignPivotTableStyleOptionsBar : Bar { }
	public class FileRibbonPage : RibbonPage { public FileRibbonPage() : base("File") { } }
	public class HomeRibbonPage : RibbonPage { public HomeRibbonPage() : base("Home") { } }
	public class CommonRibbonPageGroup : RibbonPageGroup { public CommonRibbonPageGroup() : base("Common") { } }

	static class SpreadsheetUIBuilder {
		static readonly SpreadsheetToolbarType File = SpreadsheetToolbarType.File, Home = SpreadsheetToolbarType.Home, Insert = SpreadsheetToolbarType.Insert;
		static readonly Tuple<SpreadsheetToolbarType, Type, SpreadsheetCommandId[]>[] bars = {
			Define(File, typeof(CommonBar), SpreadsheetCommandId.FileNew, SpreadsheetCommandId.FileOpen, SpreadsheetCommandId.FileSave, SpreadsheetCommandId.FileUndo, SpreadsheetCommandId.FileRedo),
			Define(Home, typeof(ClipboardBar), SpreadsheetCommandId.PasteSelection, SpreadsheetCommandId.CutSelection, SpreadsheetCommandId.CopySelection),
			Define(Home, typeof(FontBar), SpreadsheetCommandId.FormatFontName, SpreadsheetCommandId.FormatFontSize, SpreadsheetCommandId.FormatFontBold, SpreadsheetCommandId.FormatFontItalic,
				SpreadsheetCommandId.FormatFontUnderline, SpreadsheetCommandId.FormatBordersCommandGroup, SpreadsheetCommandId.FormatFillColor, SpreadsheetCommandId.FormatFontColor),
			Define(Home, typeof(AlignmentBar), SpreadsheetCommandId.FormatAlignmentLeft, SpreadsheetCommandId.FormatAlignmentCenter, SpreadsheetCommandId.FormatAlignmentRight,
				SpreadsheetCommandId.FormatDecreaseIndent, SpreadsheetCommandId.FormatIncreaseIndent, SpreadsheetCommandId.FormatWrapText, SpreadsheetCommandId.EditingMergeCellsCommandGroup),
			Define(Home, typeof(NumberBar), SpreadsheetCommandId.FormatNumber, SpreadsheetCommandId.FormatNumberPercent, SpreadsheetCommandId.FormatNumberAccounting,
				SpreadsheetCommandId.FormatNumberIncreaseDecimal, SpreadsheetCommandId.FormatNumberDecreaseDecimal),
			Define(Home, typeof(StylesBar)), Define(Home, typeof(CellsBar), SpreadsheetCommandId.FormatCommandGroup), Define(Home, typeof(EditingBar)),
			Define(Insert, typeof(TablesBar)), Define(Insert, typeof(IllustrationsBar), SpreadsheetCommandId.InsertPicture), Define(Insert, typeof(ChartsBar)),
			Define(Insert, typeof(LinksBar), SpreadsheetCommandId.InsertHyperlink), Define(Insert, typeof(SymbolsBar), SpreadsheetCommandId.InsertSymbol),
			Define(SpreadsheetToolbarType.PageLayout, typeof(PageSetupBar), SpreadsheetCommandId.PageSetupPrintGridlines, SpreadsheetCommandId.PageSetupPrintHeadings),
			Define(SpreadsheetToolbarType.Formulas, typeof(FunctionLibraryBar)), Define(SpreadsheetToolbarType.Formulas, typeof(FormulaDefinedNamesBar)),
			Define(SpreadsheetToolbarType.Formulas, typeof(FormulaAuditingBar)), Define(SpreadsheetToolbarType.Formulas, typeof(FormulaCalculationBar)),
			Define(SpreadsheetToolbarType.Data, typeof(SortAndFilterBar), SpreadsheetCommandId.DataSortAscending, SpreadsheetCommandId.DataSortDescending),
			Define(SpreadsheetToolbarType.Data, typeof(DataToolsBar)), Define(SpreadsheetToolbarType.Data, typeof(OutlineBar)),
			Define(SpreadsheetToolbarType.View, typeof(ViewBar), SpreadsheetCommandId.ViewShowGridlines, SpreadsheetCommandId.ViewShowHeadings, SpreadsheetCommandId.ViewShowFormulas,
				SpreadsheetCommandId.ViewZoom, SpreadsheetCommandId.ViewZoomIn, SpreadsheetCommandId.ViewZoomOut, SpreadsheetCommandId.ViewZoom100Percent),
			Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsDesignTypeBar)), Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsDesignDataBar)),
			Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsDesignLocationBar)), Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsLayoutAxesBar)),
			Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsLayoutLabelsBar)), Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsLayoutAnalysisBar)),
			Define(SpreadsheetToolbarType.ChartTools, typeof(ChartsFormatArrangeBar)),
			Define(SpreadsheetToolbarType.TableTools, typeof(TablePropertiesBar)), Define(SpreadsheetToolbarType.TableTools, typeof(TableToolsBar)),
			Define(SpreadsheetToolbarType.TableTools, typeof(TableStyleOptionsBar)),
			Define(SpreadsheetToolbarType.DrawingTools, typeof(DrawingFormatArrangeBar)), Define(SpreadsheetToolbarType.PictureTools, typeof(PictureFormatArrangeBar)),
			Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzePivotTableBar)), Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzeActiveFieldBar)),
			Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzeGroupBar)), Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzeDataBar)),
			Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzeActionsBar)), Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzeCalculationsBar)),
			Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableAnalyzeShowBar)), Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableDesignLayoutBar)),
			Define(SpreadsheetToolbarType.PivotTableTools, typeof(PivotTableDesignPivotTableStyleOptionsBar)),
		};
		class PageSetupBar : Bar { }
		class ViewBar : Bar { }
		static Tuple<SpreadsheetToolbarType, Type, SpreadsheetCommandId[]> Define(SpreadsheetToolbarType kind, Type bar, params SpreadsheetCommandId[] items) { return Tuple.Create(kind, bar, items); }
		static BarItem Item(SpreadsheetCommandId id, SpreadsheetBarController controller) { return new SpreadsheetCommandBarButtonItem(id) { Controller = controller }; }
		public static BarManager CreateBars(SpreadsheetBarController controller, SpreadsheetToolbarType toolbarType) {
			var manager = new BarManager();
			foreach(var definition in bars.Where(d => (d.Item1 & toolbarType) != 0)) {
				var bar = (Bar)Activator.CreateInstance(definition.Item2, true);
				foreach(SpreadsheetCommandId id in definition.Item3) bar.ItemLinks.Add(Item(id, controller));
				manager.Bars.Add(bar);
			}
			return manager;
		}
		// Pages for the kinds with bars (the File page's common group also has the document properties item); contextual categories for the tools.
		public static RibbonControl CreateRibbon(SpreadsheetBarController controller, SpreadsheetToolbarType toolbarType) {
			var ribbon = new RibbonControl();
			foreach(var kind in bars.Select(d => d.Item1).Distinct().Where(k => (k & toolbarType) != 0)) {
				if(kind >= SpreadsheetToolbarType.ChartTools) {
					var category = new ControlCommandBasedRibbonPageCategory<SpreadsheetControl, SpreadsheetCommandId> { Text = DevExpress.ExpressApp.Utils.CaptionHelper.ConvertCompoundName(kind.ToString()) };
					category.Pages.Add(Page(new RibbonPage("Design"), kind, controller));
					ribbon.PageCategories.Add(category);
					continue;
				}
				RibbonPage page = kind == File ? new FileRibbonPage() : kind == Home ? new HomeRibbonPage() : new RibbonPage(DevExpress.ExpressApp.Utils.CaptionHelper.ConvertCompoundName(kind.ToString()));
				ribbon.Pages.Add(Page(page, kind, controller));
			}
			RibbonPage filePage = ribbon.Pages.OfType<FileRibbonPage>().FirstOrDefault();
			if(filePage != null) filePage.Groups[0].ItemLinks.Add(new SpreadsheetCommandBarButtonItem(SpreadsheetCommandId.FileShowDocumentProperties) { Controller = controller, Name = "rbbtnFileDocumentProperties" });
			ribbon.SelectedPage = ribbon.Pages.FirstOrDefault();
			return ribbon;
		}
		static RibbonPage Page(RibbonPage page, SpreadsheetToolbarType kind, SpreadsheetBarController controller) {
			foreach(var definition in bars.Where(d => d.Item1 == kind)) {
				RibbonPageGroup group = definition.Item2 == typeof(CommonBar) ? new CommonRibbonPageGroup() : new RibbonPageGroup(DevExpress.ExpressApp.Utils.CaptionHelper.ConvertCompoundName(definition.Item2.Name.Replace("Bar", "")));
				foreach(SpreadsheetCommandId id in definition.Item3) group.ItemLinks.Add(Item(id, controller));
				page.Groups.Add(group);
			}
			return page;
		}
	}
}
