// Stand-in for the rich-text control: a RichTextBox doing RTF and plain text; HTML and OpenXML (DOCX via DocumentFormat.OpenXml) as plain paragraphs; mail merge of {MERGEFIELD}/{INCLUDEPICTURE}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Office;
using DevExpress.Office.Services;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.Export;
using DevExpress.XtraRichEdit.Export.Html;
using DevExpress.XtraRichEdit.Menu;
using DevExpress.XtraRichEdit.Native;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraRichEdit.UI;
using W = global::DocumentFormat.OpenXml.Wordprocessing;
using global::DocumentFormat.OpenXml.Packaging;

namespace DevExpress.Office {
	// The file dialogs of the office controls; a test may replace them (null: the user cancelled).
	public static class OfficeFileDialogs {
		public static Func<string, string> ChooseFileToOpen = filter => {
			using(var dialog = new OpenFileDialog { Filter = filter }) return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
		};
		public static Func<string, string> ChooseFileToSave = filter => {
			using(var dialog = new SaveFileDialog { Filter = filter }) return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
		};
	}
}

namespace DevExpress.XtraRichEdit {
	/// <summary>
	/// This stub has only five formats, while the library's DocumentFormat enum also has others,
	/// such as Doc and Mht.
	/// </summary>
	public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml }
	public enum RichEditViewType { Simple, Draft, PrintLayout }
	[Flags]
	public enum RichEditToolbarType { None = 0, File = 1, Home = 2, Insert = 4, PageLayout = 8, References = 16, Mailings = 32, Review = 64, View = 128, HeaderFooter = 256, Table = 512, FloatingObject = 1024, MailMerge = 2048, All = 4095 }
	public interface IRichEditControl { }

	public class RichEditAnnotationOptions { public string Author { get; set; } }
	public class RichEditHtmlExportOptions {
		public bool EmbedImages { get; set; }
		public CssPropertiesExportType CssPropertiesExportType { get; set; }
	}
	public class RichEditExportOptions {
		public RichEditExportOptions() { Html = new RichEditHtmlExportOptions(); }
		public RichEditHtmlExportOptions Html { get; private set; }
	}
	// The records the fields of a mail merge are filled from; ActiveRecord is the record being merged.
	public class RichEditMailMergeOptions {
		public object DataSource { get; set; }
		public int ActiveRecord { get; set; }
	}
	public class RichEditControlOptions {
		public RichEditControlOptions() { Annotations = new RichEditAnnotationOptions(); Export = new RichEditExportOptions(); MailMerge = new RichEditMailMergeOptions(); }
		public RichEditAnnotationOptions Annotations { get; private set; }
		public RichEditExportOptions Export { get; private set; }
		public RichEditMailMergeOptions MailMerge { get; private set; }
	}
	public class BeforeExportEventArgs : EventArgs {
		public BeforeExportEventArgs(DocumentFormat format, DocumentExporterOptions options) { Format = format; Options = options; }
		public DocumentFormat Format { get; private set; }
		public DocumentExporterOptions Options { get; private set; }
	}
	public delegate void BeforeExportEventHandler(object sender, BeforeExportEventArgs e);
	public class PopupMenuShowingEventArgs : EventArgs {
		public PopupMenuShowingEventArgs(RichEditPopupMenu menu) { Menu = menu; }
		public RichEditPopupMenu Menu { get; private set; }
	}
	public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

	public class RichEditControl : RichTextBox, IRichEditControl, IBarControllerOwner, IInnerRichEditControl {
		const string FileFilter = "Word documents (*.docx)|*.docx|Rich text (*.rtf)|*.rtf|HTML (*.htm;*.html)|*.htm;*.html|Text (*.txt)|*.txt|All files (*.*)|*.*";
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		RichEditBarController barController;
		bool modified;
		int loading;
		int verticalScrollValue;
		public RichEditControl() {
			Options = new RichEditControlOptions();
			HideSelection = false;
			services[typeof(IRichEditCommandFactoryService)] = new RichEditCommandFactoryService(this);
			services[typeof(IUriStreamService)] = new UriStreamService();
		}
		public RichEditControlOptions Options { get; private set; }
		public RichEditViewType ActiveViewType { get; set; }
		public IDXMenuManager MenuManager { get; set; }
		// The file the document was last loaded from or saved to.
		public string DocumentFileName { get; private set; }
		public IInnerRichEditControl InnerControl { get { return this; } }
		public new bool Modified {
			get { return modified; }
			set { if(modified == value) return; modified = value; OnModifiedChanged(EventArgs.Empty); }
		}
		public int VerticalScrollValue {
			get { return verticalScrollValue; }
			set { verticalScrollValue = value; if(value == 0 && IsHandleCreated) { SelectionStart = 0; ScrollToCaret(); } }
		}
		// Mono writes a \par after the last line too, which reads back as one more paragraph: that one is left out.
		public string RtfText {
			get { return Regex.Replace(Rtf, @"\\par\s*\}\s*$", "}"); }
			set { Load(() => { if(value != null && value.StartsWith(@"{\rtf", StringComparison.Ordinal)) Rtf = value; else Text = value ?? string.Empty; }); }
		}
		/// <summary>
		/// In this stub, HTML keeps only the text. Reading it writes each paragraph as a p element
		/// styled with the control's font alone. Setting it strips the tags, turning br and closing
		/// block tags into line breaks. The library's control imports and exports character and
		/// paragraph formatting in HTML.
		/// </summary>
		public string HtmlText {
			get { return ExportHtml(); }
			set { Load(() => Text = ParseHtml(value)); }
		}
		/// <summary>
		/// This stub writes each paragraph as a single run of unformatted text, with a page break
		/// for "\f". Reading keeps only each paragraph's inner text, so formatting, tables and
		/// images are lost. The library's control keeps the document's formatting in OpenXML.
		/// </summary>
		public byte[] OpenXmlBytes {
			get { return WriteDocx(Paragraphs); }
			set { Load(() => Text = value == null || value.Length == 0 ? string.Empty : string.Join("\n", ReadDocx(value))); }
		}
		IEnumerable<string> Paragraphs { get { return Text.Replace("\r\n", "\n").Split('\n'); } }
		// Content set from code is a loaded document: not modified, no change events.
		void Load(Action load) {
			loading++;
			try { load(); }
			finally { loading--; }
			Modified = false;
			if(OpenXmlBytesChanged != null) OpenXmlBytesChanged(this, EventArgs.Empty);
		}
		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			if(loading > 0) return;
			Modified = true;
			if(OpenXmlBytesChanged != null) OpenXmlBytesChanged(this, EventArgs.Empty);
			RaiseUpdateUI();
		}
		// Mono's RichTextBox drops the character formatting of its text when it makes its handle: the document is put back as it was, as loaded content.
		protected override void CreateHandle() {
			string document = RtfText;
			base.CreateHandle();
			loading++;
			try { Rtf = document; }
			finally { loading--; }
		}
		// Mono's Ctrl+A selects nothing when the caret is on an empty last line, as after RTF that ends with \par.
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			if(keyData != (Keys.Control | Keys.A)) return base.ProcessCmdKey(ref msg, keyData);
			Select(0, TextLength);
			return true;
		}
		protected override void OnSelectionChanged(EventArgs e) { base.OnSelectionChanged(e); RaiseUpdateUI(); }
		// Mono raises Enter before the window's active control is this one; it is raised once the focus has settled, as on .NET.
		protected override void OnEnter(EventArgs e) { BeginInvoke(new Action(() => { base.OnEnter(e); RaiseUpdateUI(); })); }
		void RaiseUpdateUI() { if(UpdateUI != null) UpdateUI(this, EventArgs.Empty); }
		public event EventHandler OpenXmlBytesChanged;
		public event EventHandler UpdateUI;
		public event BeforeExportEventHandler BeforeExport;
		public event PopupMenuShowingEventHandler PopupMenuShowing;

		public T GetService<T>() { object service; return services.TryGetValue(typeof(T), out service) ? (T)service : default(T); }
		public void ReplaceService<T>(T service) { services[typeof(T)] = service; }
		// The command of this id from the registered command factory (a replaced factory decides).
		public RichEditCommand CreateCommand(RichEditCommandId id) { return GetService<IRichEditCommandFactoryService>().CreateCommand(id); }
		RichEditBarController IBarControllerOwner.BarController {
			get { if(barController == null) barController = new RichEditBarController { Control = this }; return barController; }
		}
		public RibbonControl CreateRibbon(RichEditToolbarType toolbarType) { return RichEditUIBuilder.CreateRibbon(((IBarControllerOwner)this).BarController, toolbarType); }
		public BarManager CreateBars(RichEditToolbarType toolbarType) { return RichEditUIBuilder.CreateBars(((IBarControllerOwner)this).BarController, toolbarType); }

		// The context menu: cut, copy, paste, then what PopupMenuShowing handlers add; shown when the control is on screen.
		public RichEditPopupMenu ShowPopupMenu(Point location) {
			var menu = new RichEditPopupMenu();
			foreach(RichEditCommandId id in new[] { RichEditCommandId.CutSelection, RichEditCommandId.CopySelection, RichEditCommandId.PasteSelection }) {
				RichEditCommandId commandId = id;
				menu.Items.Add(new DXMenuItem(DevExpress.ExpressApp.Utils.CaptionHelper.ConvertCompoundName(id.ToString().Replace("Selection", "")), (s, e) => CreateCommand(commandId).Execute()) { Enabled = CreateCommand(id).CanExecute() });
			}
			if(PopupMenuShowing != null) PopupMenuShowing(this, new PopupMenuShowingEventArgs(menu));
			if(IsHandleCreated && Visible) menu.CreateContextMenu().Show(this, location);
			return menu;
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if(e.Button == MouseButtons.Right) ShowPopupMenu(e.Location);
		}

		public void LoadDocument() { ((IInnerRichEditControl)this).LoadDocument(); }
		bool IInnerRichEditControl.LoadDocument() {
			string fileName = OfficeFileDialogs.ChooseFileToOpen(FileFilter);
			if(fileName == null) return false;
			LoadDocument(fileName);
			return true;
		}
		public void LoadDocument(string fileName) { LoadDocument(fileName, FormatOf(fileName)); }
		public void LoadDocument(string fileName, DocumentFormat format) {
			byte[] bytes = File.ReadAllBytes(fileName);
			if(format == DocumentFormat.Undefined) format = bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K' ? DocumentFormat.OpenXml : Encoding.UTF8.GetString(bytes).StartsWith(@"{\rtf") ? DocumentFormat.Rtf : DocumentFormat.PlainText;
			if(format == DocumentFormat.OpenXml) OpenXmlBytes = bytes;
			else {
				string text = File.ReadAllText(fileName);
				if(format == DocumentFormat.Rtf) RtfText = text;
				else if(format == DocumentFormat.Html) HtmlText = text;
				else Load(() => Text = text);
			}
			DocumentFileName = fileName;
		}
		public void SaveDocumentAs() {
			string fileName = OfficeFileDialogs.ChooseFileToSave(FileFilter);
			if(fileName != null) SaveDocument(fileName, FormatOf(fileName));
		}
		public void SaveDocument(string fileName) { SaveDocument(fileName, FormatOf(fileName)); }
		public void SaveDocument(string fileName, DocumentFormat format) {
			if(format == DocumentFormat.OpenXml) File.WriteAllBytes(fileName, OpenXmlBytes);
			else File.WriteAllText(fileName, format == DocumentFormat.Rtf ? RtfText : format == DocumentFormat.Html ? HtmlText : Text);
			DocumentFileName = fileName;
		}
		static DocumentFormat FormatOf(string fileName) {
			switch(Path.GetExtension(fileName).ToLowerInvariant()) {
				case ".docx": return DocumentFormat.OpenXml;
				case ".rtf": return DocumentFormat.Rtf;
				case ".htm": case ".html": return DocumentFormat.Html;
				case ".txt": return DocumentFormat.PlainText;
				default: return DocumentFormat.Undefined;
			}
		}

		// Inserts a field at the selection, as its code in braces.
		public void InsertField(string fieldCode) { SelectedText = "{" + fieldCode + "}"; }
		static readonly Regex fieldPattern = new Regex(@"\{\s*(MERGEFIELD|INCLUDEPICTURE)\s+""?([^}""\s]+)""?\s*\}", RegexOptions.IgnoreCase);
		// One copy of the document per record of Options.MailMerge.DataSource, fields filled, a page break between copies.
		public void MailMerge(Stream stream, DocumentFormat format) {
			IList records = Options.MailMerge.DataSource as IList ?? new ArrayList();
			var paragraphs = new List<string>();
			for(int i = 0; i < records.Count; i++) {
				Options.MailMerge.ActiveRecord = i;
				if(i > 0) paragraphs.Add("\f");
				object record = records[i];
				paragraphs.AddRange(Paragraphs.Select(p => fieldPattern.Replace(p, m => FieldResult(record, m.Groups[1].Value.ToUpperInvariant(), m.Groups[2].Value))));
			}
			Options.MailMerge.ActiveRecord = 0;
			byte[] bytes = format == DocumentFormat.OpenXml ? WriteDocx(paragraphs) : Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, paragraphs));
			stream.Write(bytes, 0, bytes.Length);
		}
		string FieldResult(object record, string kind, string argument) {
			if(kind == "MERGEFIELD") {
				IMemberInfo member = XafTypesInfo.Instance.FindTypeInfo(record.GetType()).FindMember(argument);
				return member != null ? DevExpress.ExpressApp.View.GetDisplayText(member.GetValue(record)) : "<<" + argument + ">>";
			}
			// This stub writes a picture as a text placeholder giving its byte count, while the
			// library's mail merge inserts the image itself. For example, a stream of 2048 bytes
			// gives "[picture: 2048 bytes]".
			Stream picture = GetService<IUriStreamService>().GetStream(argument);
			return picture != null ? "[picture: " + picture.Length + " bytes]" : string.Empty;
		}

		string ExportHtml() {
			var options = new HtmlDocumentExporterOptions();
			if(BeforeExport != null) BeforeExport(this, new BeforeExportEventArgs(DocumentFormat.Html, options));
			string style = "font-family:" + Font.Name + ";font-size:" + Font.SizeInPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt";
			bool inline = options.CssPropertiesExportType == CssPropertiesExportType.Inline;
			var html = new StringBuilder("<html><head>");
			if(!inline) html.Append("<style>p{").Append(style).Append("}</style>");
			html.Append("</head><body>");
			foreach(string paragraph in Paragraphs) html.Append(inline ? "<p style=\"" + style + "\">" : "<p>").Append(WebUtility.HtmlEncode(paragraph)).Append("</p>");
			return html.Append("</body></html>").ToString();
		}
		static string ParseHtml(string html) {
			if(string.IsNullOrEmpty(html)) return string.Empty;
			string text = Regex.Replace(html, @"<(head|style|script)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"\s*\n\s*", " ");
			text = Regex.Replace(text, @"<br\s*/?>|</(p|div|h[1-6]|li|tr)>", "\n", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
			return text.TrimEnd('\n');
		}
		internal static byte[] WriteDocx(IEnumerable<string> paragraphs) {
			using(var stream = new MemoryStream()) {
				using(var document = WordprocessingDocument.Create(stream, global::DocumentFormat.OpenXml.WordprocessingDocumentType.Document)) {
					var body = new W.Body();
					foreach(string paragraph in paragraphs)
						body.Append(paragraph == "\f" ? new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page }))
							: new W.Paragraph(new W.Run(new W.Text(paragraph) { Space = global::DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
					document.AddMainDocumentPart().Document = new W.Document(body);
				}
				return stream.ToArray();
			}
		}
		internal static List<string> ReadDocx(byte[] bytes) {
			using(var document = WordprocessingDocument.Open(new MemoryStream(bytes), false))
				return document.MainDocumentPart.Document.Body.Elements<W.Paragraph>()
					.Select(p => p.InnerText.Length == 0 && p.Descendants<W.Break>().Any(b => b.Type != null && b.Type.Value == W.BreakValues.Page) ? "\f" : p.InnerText).ToList();
		}
	}
}
