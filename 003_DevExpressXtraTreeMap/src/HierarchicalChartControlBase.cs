/*
 * Defines an abstract WinForms control that keeps its chart state, drawing, selection, layout
 * persistence, printing and export in an inner object, which each subclass supplies through
 * CreateInnerHierarchicalControl. The outer control forwards size, padding, paint and mouse events
 * to that inner object. The inner object calls back through the ITreeMapContainer and
 * ITreeMapEventsListener members to send designer change notifications, request repaints and raise
 * SelectionChanged. This control owns the look-and-feel and tooltip controller state. It pushes
 * skin changes into the inner object and registers itself as a tooltip client of whichever
 * controller is currently active.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.LookAndFeel.Helpers;
using DevExpress.Utils;
using DevExpress.Utils.About;
using DevExpress.XtraPrinting;
using DevExpress.XtraTreeMap.Native;
using DevExpress.XtraTreeMap.Printing;
using System.Collections.Generic;
namespace DevExpress.XtraTreeMap {
	public abstract class HierarchicalChartControlBase : Control, ITreeMapContainer, ISupportInitialize, ITreeMapEventsListener, IToolTipControlClient, ISupportLookAndFeel, IPrintable {
		/// <summary>
		/// Runs once for this type. It validates the license against the TreeMapControl type and
		/// shows the about dialog when no license object comes back or the license is a trial.
		/// </summary>
		static HierarchicalChartControlBase() {
			DXLicense license = LicenseManager.Validate(typeof(TreeMapControl), 0) as DXLicense;
			if (license == null || license.LicType == DXLicenseType.Trial)
				AboutHelper.ShowStatic(new ProductInfo(ProductKind.DXperienceWin, new ProductStringInfoWin("The XtraTreeMap Suite")));
		}
		public static void About() {
			AboutHelper.Show(ProductKind.DXperienceWin, new ProductStringInfoWin("The XtraTreeMap Suite"));
		}
		/// <summary>
		/// Created in the constructor and disposed in Dispose; almost every public property and
		/// method reads or writes through this object.
		/// </summary>
		InnerHierarchicalControlBase innerHierarchicalControl;
		/// <summary>
		/// Set at the start of Dispose so a second Dispose call does nothing, and checked by
		/// OnSizeChanged and OnPaint so they stop touching the inner control once it has been
		/// disposed.
		/// </summary>
		bool isDisposed;
		UserLookAndFeel lookAndFeel;
		/// <summary>
		/// Null means the shared default controller is in use; ActualToolTipController resolves
		/// this to a real controller.
		/// </summary>
		ToolTipController toolTipController;
		TreeMapPrinter Printer { get { return innerHierarchicalControl.Printer; } }
		protected internal InnerHierarchicalControlBase InnerHierarchicalControl { get { return innerHierarchicalControl; } }
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseBackColor"),
		Category(CategoryName.Appearance)
		]
		public override Color BackColor {
			get { return innerHierarchicalControl.BackColor; }
			set { innerHierarchicalControl.BackColor = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseBorderOptions"),
		Category(CategoryName.Appearance),
		TypeConverter(typeof(ExpandableObjectConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public InsideRectangularBorder BorderOptions { get { return innerHierarchicalControl.BorderOptions; } }
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DefaultValue("")]
		public override string Text {
			get { return base.Text; }
			// Assignments are ignored, so Text keeps whatever value the base control holds.
			set { }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseLookAndFeel"),
		Category(CategoryName.Appearance),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public virtual UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseSelectionMode"),
		Category(CategoryName.Behavior),
		DefaultValue(ElementSelectionMode.None)
		]
		public ElementSelectionMode SelectionMode {
			get { return innerHierarchicalControl.SelectionMode; }
			set { innerHierarchicalControl.SelectionMode = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseShowToolTips"),
		Category(CategoryName.Behavior),
		DefaultValue(true)
		]
		public bool ShowToolTips {
			get { return innerHierarchicalControl.ShowToolTips; }
			set { innerHierarchicalControl.ShowToolTips = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseToolTipController"),
		Category(CategoryName.Appearance),
		DefaultValue(null)
		]
		public ToolTipController ToolTipController {
			get { return toolTipController; }
			set {
				// The shared default controller is never stored, so "default" is always
				// represented by null. Assigning the default while a custom controller is set
				// therefore leaves that custom controller in place.
				if (value == ToolTipController.DefaultController || toolTipController == value)
					return;
				// The old actual controller is detached before the field changes, and the new one
				// is attached after. For example, setting null while controller X is stored moves
				// both the client registration and the Disposed subscription from X to the default
				// controller.
				UnsubscribeToolTipControllerEvents(ActualToolTipController);
				UnregisterToolTipClientControl(ActualToolTipController);
				toolTipController = value;
				RegisterToolTipClientControl(ActualToolTipController);
				SubscribeToolTipControllerEvents(ActualToolTipController);
			}
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBasePrintOptions"),
		Category(CategoryName.Behavior),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public PrintOptions PrintOptions { get { return innerHierarchicalControl.PrintOptions; } }
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseSelectedItems"),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public IList SelectedItems { get { return innerHierarchicalControl.SelectedItems; } }
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseSelectedGroups"),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public SelectedGroupCollection SelectedGroups { get { return InnerHierarchicalControl.SelectedGroups; } }
		[
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseGroups"),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public IEnumerable<GroupInfo> Groups { get { return InnerHierarchicalControl.Groups; } }
		[
		Category(CategoryName.Appearance),
		DefaultValue(0),
		DevExpressXtraTreeMapLocalizedDescription("HierarchicalChartControlBaseMaxVisibleLevel")
		]
		public int MaxVisibleLevel {
			get { return InnerHierarchicalControl.MaxVisibleLevel; }
			set { InnerHierarchicalControl.MaxVisibleLevel = value; }
		}
		/// <summary>
		/// Falls back to the shared default controller when no custom controller has been assigned.
		/// </summary>
		internal ToolTipController ActualToolTipController { get { return toolTipController ?? ToolTipController.DefaultController; } }
		public event SelectionChangedEventHandler SelectionChanged;
		protected abstract InnerHierarchicalControlBase CreateInnerHierarchicalControl();
		public HierarchicalChartControlBase() {
			// The control paints everything itself, with double buffering and a full redraw on
			// resize.
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.UserMouse | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			// The inner control has to exist before the look-and-feel is created, because
			// UpdateLookAndFeel immediately passes the skin name to it. This virtual call runs
			// before the subclass constructor body.
			innerHierarchicalControl = CreateInnerHierarchicalControl();
			lookAndFeel = new ControlUserLookAndFeel(this);
			UpdateLookAndFeel();
			lookAndFeel.StyleChanged += OnLookAndFeelChanged;
			// The control starts as a client of the default controller only; Disposed is
			// subscribed only when a controller is assigned through the property.
			RegisterToolTipClientControl(ToolTipController.DefaultController);
			Width = 300;
			Height = 300;
		}
		void ITreeMapContainer.Changing() {
			// Outside a designer no change service is available, so the notification is skipped.
			IComponentChangeService service = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (service != null)
				service.OnComponentChanging(this, null);
		}
		void ITreeMapContainer.Changed() {
			IComponentChangeService service = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (service != null)
				service.OnComponentChanged(this, null, null, null);
			// Repaints even when there is no designer, so model changes made at run time still
			// show on screen.
			Invalidate();
		}
		void ITreeMapContainer.Invalidate() {
			Invalidate();
		}
		/// <summary>
		/// Reports false once Dispose has cleared the look-and-feel.
		/// </summary>
		bool ITreeMapContainer.IsSkinActive { get { return LookAndFeel == null ? false : LookAndFeel.Style == LookAndFeelStyle.Skin; } }
		ITreeMapEventsListener ITreeMapContainer.EventsListener { get { return this; } }
		bool ITreeMapContainer.DesignMode { get { return DesignMode; } }
		Rectangle ITreeMapContainer.ClientRectangle { get { return ClientRectangle; } }
		ComponentExporter ITreeMapContainer.CreateComponentExporter() {
			return new ComponentPrinter(Printer);
		}
		System.IServiceProvider ITreeMapContainer.ServiceProvider {
			// Null when the control is not sited.
			get { return Site; }
		}
		void ITreeMapEventsListener.OnSelectionChanged(SelectionChangedEventArgs e) {
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}
		public void BeginInit() {
			innerHierarchicalControl.BeginInit();
		}
		public void EndInit() {
			// The current skin is pushed before the inner control finishes initialization, so
			// EndInit runs with the right skin.
			UpdateLookAndFeel();
			innerHierarchicalControl.EndInit();
		}
		bool IToolTipControlClient.ShowToolTips {
			// Tooltips are suppressed in design mode, whatever the ShowToolTips setting is.
			get { return !DesignMode && innerHierarchicalControl.ShowToolTips; }
		}
		ToolTipControlInfo IToolTipControlClient.GetObjectInfo(Point point) {
			return innerHierarchicalControl.GetToolTipControlInfo(point);
		}
		bool ISupportLookAndFeel.IgnoreChildren { get { return false; } }
		UserLookAndFeel ISupportLookAndFeel.LookAndFeel { get { return lookAndFeel; } }
		/// <summary>
		/// Every printing interface member forwards to the printer owned by the inner control.
		/// </summary>
		UserControl IPrintable.PropertyEditorControl { get { return Printer.PropertyEditorControl; } }
		bool IPrintable.CreatesIntersectedBricks { get { return Printer.CreatesIntersectedBricks; } }
		bool IPrintable.HasPropertyEditor() {
			return Printer.HasPropertyEditor();
		}
		bool IPrintable.SupportsHelp() {
			return Printer.SupportsHelp();
		}
		void IPrintable.ShowHelp() {
			Printer.ShowHelp();
		}
		void IPrintable.AcceptChanges() {
			Printer.AcceptChanges();
		}
		void IPrintable.RejectChanges() {
			Printer.RejectChanges();
		}
		void IBasePrintable.Initialize(IPrintingSystem ps, ILink link) {
			Printer.Initialize(ps, link);
		}
		void IBasePrintable.Finalize(IPrintingSystem ps, ILink link) {
			Printer.Finalize(ps, link);
		}
		void IBasePrintable.CreateArea(string areaName, IBrickGraphics graph) {
			Printer.CreateArea(areaName, graph);
		}
		/// <summary>
		/// The designer finds this method and ResetBackColor by their names. The color is
		/// serialized only when it differs from the inner control's default.
		/// </summary>
		bool ShouldSerializeBackColor() {
			return BackColor != InnerHierarchicalControlBase.DefaultBackColor;
		}
		void ResetBackColor() {
			BackColor = InnerHierarchicalControlBase.DefaultBackColor;
		}
		void OnLookAndFeelChanged(object sender, EventArgs e) {
			UpdateLookAndFeel();
		}
		void UpdateLookAndFeel() {
			// Only the active skin name is passed on; the inner control derives its appearance
			// from that name.
			innerHierarchicalControl.HandleLookAndFeelChanged(LookAndFeel.ActiveSkinName);
		}
		void RegisterToolTipClientControl(ToolTipController controller) {
			controller.AddClientControl(this);
		}
		void UnregisterToolTipClientControl(ToolTipController controller) {
			controller.RemoveClientControl(this);
		}
		void SubscribeToolTipControllerEvents(ToolTipController controller) {
			controller.Disposed += OnToolTipControllerDisposed;
		}
		void UnsubscribeToolTipControllerEvents(ToolTipController controller) {
			controller.Disposed -= OnToolTipControllerDisposed;
		}
		/// <summary>
		/// Clearing ToolTipController moves the registration from any custom controller back to the
		/// default. The next two calls then detach from the default as well, so the control ends up
		/// registered with no controller. The look-and-feel is unhooked before it is disposed, so
		/// no style change can reach a half-disposed control.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && !isDisposed) {
				isDisposed = true;
				ToolTipController = null;
				UnsubscribeToolTipControllerEvents(ToolTipController.DefaultController);
				UnregisterToolTipClientControl(ToolTipController.DefaultController);
				if (lookAndFeel != null) {
					lookAndFeel.StyleChanged -= OnLookAndFeelChanged;
					lookAndFeel.Dispose();
					lookAndFeel = null;
				}
				innerHierarchicalControl.Dispose();
			}
			base.Dispose(disposing);
		}
		protected override void OnSizeChanged(EventArgs e) {
			// The inner layout is updated before the base class raises SizeChanged, so handlers
			// see the new client rectangle.
			InnerHierarchicalControl.SetClientRectangle(ClientRectangle);
			base.OnSizeChanged(e);
			if (!isDisposed) Invalidate();
		}
		protected override void OnPaddingChanged(EventArgs e) {
			base.OnPaddingChanged(e);
			// Base handling runs first, so Padding already holds the new value when it is copied
			// into the inner control.
			innerHierarchicalControl.SetPadding(Padding, true);
		}
		protected override void OnPaint(PaintEventArgs e) {
			if (!isDisposed)
				innerHierarchicalControl.DrawContent(e.Graphics, new Rectangle(0, 0, Bounds.Width, Bounds.Height), false);
			base.OnPaint(e);
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			innerHierarchicalControl.OnMouseMove(e);
			base.OnMouseMove(e);
		}
		protected override void OnMouseClick(MouseEventArgs e) {
			innerHierarchicalControl.OnMouseClick(e);
			base.OnMouseClick(e);
		}
		protected override void OnMouseLeave(EventArgs e) {
			innerHierarchicalControl.OnMouseLeave(e);
			base.OnMouseLeave(e);
		}
		/// <summary>
		/// When the assigned controller is disposed, the control falls back to the default
		/// controller through the property setter.
		/// </summary>
		protected internal virtual void OnToolTipControllerDisposed(object sender, EventArgs e) {
			ToolTipController = null;
		}
		public void SaveToStream(Stream stream) {
			innerHierarchicalControl.SaveLayout(stream);
		}
		public void SaveToFile(string path) {
			// FileMode.Create overwrites any existing file at that path.
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite)) {
				SaveToStream(stream);
			}
		}
		public void LoadFromStream(Stream stream) {
			// The stream must be seekable, and reading always starts from its beginning, whatever
			// the current position. A stream that fails the XML check raises a plain Exception.
			stream.Seek(0, SeekOrigin.Begin);
			if (!XtraSerializingHelper.IsValidXml(stream))
				throw new Exception();
			// Rewinds again because the XML check has consumed the stream.
			stream.Seek(0, SeekOrigin.Begin);
			innerHierarchicalControl.LoadLayout(stream);
		}
		public void LoadFromFile(string path) {
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				LoadFromStream(stream);
			}
		}
		/// <summary>
		/// Printing and every export overload below forward unchanged to the inner control.
		/// </summary>
		public void Print() {
			innerHierarchicalControl.Print();
		}
		public void ShowPrintPreview() {
			innerHierarchicalControl.ShowPrintPreview();
		}
		public void ShowRibbonPrintPreview() {
			innerHierarchicalControl.ShowRibbonPrintPreview();
		}
		public void ShowPrintDialog() {
			innerHierarchicalControl.ShowPrintDialog();
		}
		public void ExportToPdf(string filePath) {
			innerHierarchicalControl.ExportToPdf(filePath);
		}
		public void ExportToPdf(string filePath, PdfExportOptions options) {
			innerHierarchicalControl.ExportToPdf(filePath, options);
		}
		public void ExportToPdf(Stream stream) {
			innerHierarchicalControl.ExportToPdf(stream);
		}
		public void ExportToPdf(Stream stream, PdfExportOptions options) {
			innerHierarchicalControl.ExportToPdf(stream, options);
		}
		public void ExportToImage(string filePath, ImageFormat format) {
			innerHierarchicalControl.ExportToImage(filePath, format);
		}
		public void ExportToImage(Stream stream, ImageFormat format) {
			innerHierarchicalControl.ExportToImage(stream, format);
		}
		public void ExportToRtf(string filePath) {
			innerHierarchicalControl.ExportToRtf(filePath);
		}
		public void ExportToRtf(Stream stream) {
			innerHierarchicalControl.ExportToRtf(stream);
		}
		public void ExportToMht(string filePath) {
			innerHierarchicalControl.ExportToMht(filePath);
		}
		public void ExportToMht(Stream stream) {
			innerHierarchicalControl.ExportToMht(stream);
		}
		public void ExportToXls(string filePath) {
			innerHierarchicalControl.ExportToXls(filePath);
		}
		public void ExportToXls(Stream stream) {
			innerHierarchicalControl.ExportToXls(stream);
		}
		public void ExportToXlsx(string filePath) {
			innerHierarchicalControl.ExportToXlsx(filePath);
		}
		public void ExportToXlsx(Stream stream) {
			innerHierarchicalControl.ExportToXlsx(stream);
		}
	}
}
