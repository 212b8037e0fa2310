// Stand-in for the chart control's inner engine, common part: state, change plumbing, selection, tooltips, painting frame, layout XML, export.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.TreeMap;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraTreeMap.Printing;

namespace DevExpress.XtraTreeMap.Native {
	public abstract class InnerHierarchicalControlBase : HierarchicalElement, IDisposable {
		public static readonly Color DefaultBackColor = Color.White;
		readonly ITreeMapContainer container;
		readonly TreeMapPrinter printer;
		readonly PrintOptions printOptions = new PrintOptions();
		readonly InsideRectangularBorder borderOptions;
		readonly List<IHierarchicalItem> selectedItems = new List<IHierarchicalItem>();
		readonly GdiPlusRenderer renderer = new GdiPlusRenderer();
		readonly TextMeasurer textMeasurer = new TextMeasurer();
		Color backColor = DefaultBackColor;
		ElementSelectionMode selectionMode = ElementSelectionMode.None;
		bool showToolTips = true;
		int maxVisibleLevel;
		Rectangle clientRectangle;
		Padding padding;
		int lockCount;
		IHierarchicalItem hotItem;
		protected InnerHierarchicalControlBase(ITreeMapContainer container) {
			this.container = container;
			printer = new TreeMapPrinter(CreateImage);
			borderOptions = new InsideRectangularBorder(this);
			clientRectangle = container.ClientRectangle;
		}
		protected ITreeMapContainer Container { get { return container; } }
		protected TextMeasurer TextMeasurer { get { return textMeasurer; } }
		protected IHierarchicalItem HotItem { get { return hotItem; } }
		protected IList<IHierarchicalItem> SelectedItemList { get { return selectedItems; } }
		protected Rectangle ClientRectangle { get { return clientRectangle; } }
		protected string SkinName { get; private set; }
		protected abstract IEnumerable<IHierarchicalItem> Items { get; }
		protected abstract string ToolTipPattern { get; }
		protected double TotalValue { get { return Items.Sum(item => Math.Max(0, item.Value)); } }
		public TreeMapPrinter Printer { get { return printer; } }
		public PrintOptions PrintOptions { get { return printOptions; } }
		[XtraSerializableProperty]
		public Color BackColor {
			get { return backColor; }
			set { SetValue(ref backColor, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty(XtraSerializationVisibility.Content)]
		public InsideRectangularBorder BorderOptions { get { return borderOptions; } }
		[XtraSerializableProperty, DefaultValue(ElementSelectionMode.None)]
		public ElementSelectionMode SelectionMode {
			get { return selectionMode; }
			set { SetValue(ref selectionMode, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(true)]
		public bool ShowToolTips {
			get { return showToolTips; }
			set { SetValue(ref showToolTips, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(0)]
		public int MaxVisibleLevel {
			get { return maxVisibleLevel; }
			set { SetValue(ref maxVisibleLevel, Math.Max(0, value), UpdateType.Layout); }
		}
		public IList SelectedItems { get { return selectedItems.ToArray(); } }
		public SelectedGroupCollection SelectedGroups { get { return new SelectedGroupCollection(Groups.Where(g => selectedItems.Contains(g.Item)).ToList()); } }
		public IEnumerable<GroupInfo> Groups { get { return CollectGroups(Items, 0); } }
		static IEnumerable<GroupInfo> CollectGroups(IEnumerable<IHierarchicalItem> items, int level) {
			foreach(IHierarchicalItem item in items)
				if(item.Children.Count > 0) {
					yield return new GroupInfo(item, level);
					foreach(GroupInfo group in CollectGroups(item.Children, level + 1))
						yield return group;
				}
		}
		public void BeginInit() {
			lockCount++;
		}
		public void EndInit() {
			if(lockCount > 0 && --lockCount == 0)
				ProcessChanged(UpdateType.Data);
		}
		protected internal override void ApplyPropertyChanging() {
			if(lockCount == 0)
				container.Changing();
		}
		protected internal override void ProcessChanged(UpdateType updateType) {
			OnChanged(updateType);
			if(lockCount == 0)
				container.Changed();
		}
		protected virtual void OnChanged(UpdateType updateType) {
			if(updateType == UpdateType.Data)
				hotItem = null;
		}
		public ToolTipControlInfo GetToolTipControlInfo(Point point) {
			IHierarchicalItem item = showToolTips ? CalcHitItem(point) : null;
			return item == null ? null : new ToolTipControlInfo(item, FormatPattern(ToolTipPattern, item.Label, item.Value));
		}
		protected abstract IHierarchicalItem CalcHitItem(Point point);
		// {L} label, {V} value, {TV} total value; a format may follow a colon, as in {V:F1}.
		protected string FormatPattern(string pattern, object label, double value) {
			return Regex.Replace(pattern ?? string.Empty, @"\{(L|V|TV)(:[^}]*)?\}", m => string.Format(CultureInfo.CurrentCulture, "{0" + m.Groups[2].Value + "}",
				m.Groups[1].Value == "L" ? label : m.Groups[1].Value == "V" ? value : (object)TotalValue));
		}
		public void HandleLookAndFeelChanged(string skinName) {
			SkinName = skinName;
			UpdateColorizerDefaults();
			ProcessChanged(UpdateType.Appearance);
		}
		protected virtual void UpdateColorizerDefaults() { }
		public void SetClientRectangle(Rectangle clientRectangle) {
			this.clientRectangle = clientRectangle;
			OnChanged(UpdateType.Layout);
		}
		public void SetPadding(Padding padding, bool raiseChanged) {
			this.padding = padding;
			if(raiseChanged)
				ProcessChanged(UpdateType.Layout);
			else
				OnChanged(UpdateType.Layout);
		}
		protected Rectangle ContentBounds(Rectangle bounds) {
			return new Rectangle(bounds.X + padding.Left, bounds.Y + padding.Top, Math.Max(0, bounds.Width - padding.Horizontal), Math.Max(0, bounds.Height - padding.Vertical));
		}
		public void DrawContent(Graphics graphics, Rectangle bounds, bool export) {
			renderer.UpdateContext(graphics, true);
			renderer.Clear(backColor);
			DrawItems(renderer, ContentBounds(bounds), export);
			int thickness = borderOptions.Thickness;
			if(borderOptions.Visible && thickness > 0) {
				float inset = (thickness - 1) / 2f;
				renderer.DrawRectangle(new RectangleF(bounds.X + inset, bounds.Y + inset, bounds.Width - 1 - 2 * inset, bounds.Height - 1 - 2 * inset), borderOptions.Color, thickness);
			}
		}
		protected abstract void DrawItems(GdiPlusRenderer renderer, Rectangle bounds, bool export);
		public void OnMouseMove(MouseEventArgs e) {
			IHierarchicalItem item = CalcHitItem(e.Location);
			if(item != hotItem) {
				hotItem = item;
				container.Invalidate();
			}
		}
		public void OnMouseLeave(EventArgs e) {
			if(hotItem != null) {
				hotItem = null;
				container.Invalidate();
			}
		}
		// Single: the clicked item becomes the selection (a click outside clears it). Multiple: the clicked item is added or removed.
		public void OnMouseClick(MouseEventArgs e) {
			if(selectionMode == ElementSelectionMode.None || e.Button != MouseButtons.Left)
				return;
			IHierarchicalItem item = CalcHitItem(e.Location);
			if(selectionMode == ElementSelectionMode.Single) {
				if(item == null ? selectedItems.Count == 0 : selectedItems.Count == 1 && selectedItems[0] == item)
					return;
				selectedItems.Clear();
				if(item != null)
					selectedItems.Add(item);
			} else if(item == null)
				return;
			else if(!selectedItems.Remove(item))
				selectedItems.Add(item);
			container.EventsListener.OnSelectionChanged(new SelectionChangedEventArgs(SelectedItems));
			container.Invalidate();
		}
		public void SaveLayout(Stream stream) {
			XmlLayoutSerializer.Save(this, stream);
		}
		public void LoadLayout(Stream stream) {
			BeginInit();
			try {
				XmlLayoutSerializer.Load(this, stream);
			} finally {
				EndInit();
			}
		}
		public abstract bool ShouldSerializeColorizer();
		public abstract void ResetColorizer();
		public void Print() {
			using(ComponentExporter exporter = container.CreateComponentExporter())
				exporter.Print();
		}
		public void ShowPrintPreview() {
			using(ComponentExporter exporter = container.CreateComponentExporter())
				exporter.ShowPreview();
		}
		/// <summary>
		/// In this stub this opens the same preview as ShowPrintPreview, unlike DevExpress, where
		/// this method shows the print preview in a ribbon-style window.
		/// </summary>
		public void ShowRibbonPrintPreview() {
			ShowPrintPreview();
		}
		public void ShowPrintDialog() {
			using(ComponentExporter exporter = container.CreateComponentExporter())
				exporter.PrintDialog();
		}
		void Export(string format, string filePath) {
			using(ComponentExporter exporter = container.CreateComponentExporter())
				exporter.Export(format, filePath);
		}
		void Export(string format, Stream stream) {
			using(ComponentExporter exporter = container.CreateComponentExporter())
				exporter.Export(format, stream);
		}
		public void ExportToPdf(string filePath) { Export("pdf", filePath); }
		/// <summary>
		/// The PdfExportOptions argument is ignored in this stub and the PDF is exported with
		/// default settings, unlike DevExpress, where the given options are applied to the exported
		/// document.
		/// </summary>
		public void ExportToPdf(string filePath, PdfExportOptions options) { Export("pdf", filePath); }
		public void ExportToPdf(Stream stream) { Export("pdf", stream); }
		/// <summary>
		/// As with the file-path overload, this stub ignores the PdfExportOptions argument, while
		/// the DevExpress method applies it to the PDF written to the stream.
		/// </summary>
		public void ExportToPdf(Stream stream, PdfExportOptions options) { Export("pdf", stream); }
		public void ExportToRtf(string filePath) { Export("rtf", filePath); }
		public void ExportToRtf(Stream stream) { Export("rtf", stream); }
		public void ExportToMht(string filePath) { Export("mht", filePath); }
		public void ExportToMht(Stream stream) { Export("mht", stream); }
		public void ExportToXls(string filePath) { Export("xls", filePath); }
		public void ExportToXls(Stream stream) { Export("xls", stream); }
		public void ExportToXlsx(string filePath) { Export("xlsx", filePath); }
		public void ExportToXlsx(Stream stream) { Export("xlsx", stream); }
		// The chart as the control shows it at its current size, without hover highlight.
		public void ExportToImage(string filePath, ImageFormat format) {
			using(FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				ExportToImage(stream, format);
		}
		public void ExportToImage(Stream stream, ImageFormat format) {
			using(Bitmap bitmap = CreateImage())
				bitmap.Save(stream, format);
		}
		Bitmap CreateImage() {
			Bitmap bitmap = new Bitmap(Math.Max(1, clientRectangle.Width), Math.Max(1, clientRectangle.Height));
			using(Graphics graphics = Graphics.FromImage(bitmap))
				DrawContent(graphics, new Rectangle(Point.Empty, bitmap.Size), true);
			return bitmap;
		}
		public virtual void Dispose() {
			textMeasurer.Dispose();
			GC.SuppressFinalize(textMeasurer);
		}
	}
}
