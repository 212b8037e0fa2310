/*
 * Sunburst variant of the hierarchical chart control: it supplies an InnerSunburst as the inner
 * object and exposes sunburst settings to the designer as properties that read and write straight
 * through to it. These settings include highlight mode, hole radius, start angle, sweep direction,
 * text patterns, item style, labels, data adapter and colorizer. Two older properties stay for
 * existing code but are hidden from the designer and map onto the inner object's center label flag
 * and leaf text pattern. The constructor gives the inner object a padding of 2 on each side, and
 * hit testing and item path lookups are forwarded as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.About;
using DevExpress.XtraPrinting;
using DevExpress.XtraTreeMap.Native;
using DevExpress.XtraTreeMap.Printing;
namespace DevExpress.XtraTreeMap {
	[System.Runtime.InteropServices.ComVisible(true)]
	[DXToolboxItem(true)]
	[ToolboxTabName("DX.19.2: Data & Analytics")]
#pragma warning disable 618
	[ToolboxBitmap(typeof(ToolboxIcons.ToolboxIconsRoot), "SunburstControl")]
	[Designer("DevExpress.XtraTreeMap.Design.SunburstControlDesigner,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a")]
	[Docking(DockingBehavior.Ask)]
#pragma warning restore 618
	[Description("A control that visualizes data as Sunburst.")]
	[LicenseProvider(typeof(DXWinLicenseProvider))]
	public class SunburstControl : HierarchicalChartControlBase {
		/// <summary>
		/// Repeats the base class license check for this type; the check runs once, the first time
		/// this type is used.
		/// </summary>
		static SunburstControl() {
			DXLicense license = LicenseManager.Validate(typeof(TreeMapControl), 0) as DXLicense;
			if (license == null || license.LicType == DXLicenseType.Trial)
				AboutHelper.ShowStatic(new ProductInfo(ProductKind.DXperienceWin, new ProductStringInfoWin("The XtraTreeMap Suite")));
		}
		/// <summary>
		/// As a field initializer this is assigned before the base constructor runs, and the
		/// constructor below uses it.
		/// </summary>
		readonly Padding defaultPadding = new Padding(2);
		/// <summary>
		/// The cast always succeeds because CreateInnerHierarchicalControl in this class returns an
		/// InnerSunburst.
		/// </summary>
		InnerSunburst Sunburst { get { return (InnerSunburst)InnerHierarchicalControl; } }
		/// <summary>
		/// Hidden and obsolete; it reads and writes the inner object's ShowCenterLabel flag
		/// directly.
		/// </summary>
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlShowCenterLabel"),
 Category(CategoryName.Appearance),
 DefaultValue(true),
 Obsolete("This property is obsolete now. Use SunburstCenterLabel.Visible instead."),
 Browsable(false),
 EditorBrowsable(EditorBrowsableState.Never)
		]
		public bool ShowCenterLabel {
			get { return Sunburst.ShowCenterLabel; }
			set { Sunburst.ShowCenterLabel = value; }
		}
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlHighlightMode"),
 Category(CategoryName.Behavior),
 DefaultValue(SunburstHighlightMode.PathFromRoot)
		]
		public SunburstHighlightMode HighlightMode {
			get { return Sunburst.HighlightMode; }
			set { Sunburst.HighlightMode = value; }
		}
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlHoleRadiusPercent"),
 Category(CategoryName.Appearance),
 DefaultValue(20)
		]
		public int HoleRadiusPercent {
			get { return Sunburst.HoleRadiusPercent; }
			set { Sunburst.HoleRadiusPercent = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstControlStartAngle"),
		Category(CategoryName.Appearance),
		DefaultValue(0.0d)
		]
		public double StartAngle {
			get { return Sunburst.StartAngle; }
			set { Sunburst.StartAngle = value; }
		}
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlSweepDirection"),
 Category(CategoryName.Appearance),
 DefaultValue(SunburstSweepDirection.Clockwise)
		]
		public SunburstSweepDirection SweepDirection {
			get { return Sunburst.SweepDirection; }
			set { Sunburst.SweepDirection = value; }
		}
		/// <summary>
		/// Hidden and obsolete; it maps onto the inner object's leaf text pattern.
		/// </summary>
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlLabelTextPattern"),
 Category(CategoryName.Appearance),
 DefaultValue("{L}"),
 Obsolete("This property is obsolete now. Use SunburstLabel.TextPattern instead."),
 Browsable(false),
 EditorBrowsable(EditorBrowsableState.Never)
		]
		public string LabelTextPattern {
			get { return Sunburst.LeafTextPattern; }
			set { Sunburst.LeafTextPattern = value; }
		}
		/// <summary>
		/// Maps onto the inner object's leaf tooltip pattern.
		/// </summary>
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlToolTipTextPattern"),
 Category(CategoryName.Appearance),
 DefaultValue("{L}: {V}")
		]
		public string ToolTipTextPattern {
			get { return Sunburst.ToolTipLeafPattern; }
			set { Sunburst.ToolTipLeafPattern = value; }
		}
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlItemStyle"),
 Category(CategoryName.Appearance),
 DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
 TypeConverter(typeof(ExpandableObjectConverter))
		]
		public SunburstItemStyle ItemStyle { get { return Sunburst.ItemStyle; } }
		[
 DevExpressXtraTreeMapLocalizedDescription("SunburstControlCenterLabel"),
 Category(CategoryName.Appearance),
 DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
 TypeConverter(typeof(ExpandableObjectConverter))
		]
		public SunburstCenterLabel CenterLabel { get { return Sunburst.CenterLabel; } }
		/// <summary>
		/// Accepts null, which ResetDataAdapter also assigns; RefreshProperties.All makes the
		/// property grid reload every property after a change.
		/// </summary>
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstControlDataAdapter"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		Editor("DevExpress.XtraTreeMap.Design.SunburstDataAdapterPickerEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		Category(CategoryName.Data),
		TypeConverter(typeof(ExpandableObjectConverter)),
		RefreshProperties(RefreshProperties.All)
		]
		public ISunburstDataAdapter DataAdapter {
			get { return Sunburst.DataAdapter; }
			set { Sunburst.DataAdapter = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstControlColorizer"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		Editor("DevExpress.XtraTreeMap.Design.SunburstColorizerPickerEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		Category(CategoryName.Appearance),
		TypeConverter(typeof(ExpandableObjectConverter)),
		RefreshProperties(RefreshProperties.All)
		]
		public ISunburstColorizer Colorizer {
			get { return Sunburst.Colorizer; }
			set { Sunburst.Colorizer = value; }
		}
		[
		Category(CategoryName.Appearance),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		TypeConverter(typeof(ExpandableObjectConverter)),
		DevExpressXtraTreeMapLocalizedDescription("SunburstControlLabel")
		]
		public SunburstLabel Label { get { return Sunburst.Label; } }
		/// <summary>
		/// The base constructor has already created the inner object, so Sunburst is valid here.
		/// Padding is applied with false, whereas OnPaddingChanged in the base class passes true.
		/// The control's own Padding property is left unchanged.
		/// </summary>
		public SunburstControl() {
			Sunburst.SetPadding(defaultPadding, false);
		}
		/// <summary>
		/// The designer finds these ShouldSerialize and Reset methods by their names. The item
		/// style decides for itself whether it holds values worth saving.
		/// </summary>
		bool ShouldSerializeItemStyle() {
			return ItemStyle.ShouldSerialize();
		}
		bool ShouldSerializeDataAdapter() {
			// A data adapter is written to designer code only when one is assigned.
			return DataAdapter != null;
		}
		void ResetDataAdapter() {
			DataAdapter = null;
		}
		bool ShouldSerializeColorizer() {
			// Whether the colorizer is saved, and what resetting does to it, are both left to the
			// inner control.
			return InnerHierarchicalControl.ShouldSerializeColorizer();
		}
		void ResetColorizer() {
			InnerHierarchicalControl.ResetColorizer();
		}
		/// <summary>
		/// Called from the base constructor; it passes this control to the inner object as its
		/// container.
		/// </summary>
		protected override InnerHierarchicalControlBase CreateInnerHierarchicalControl() {
			return new InnerSunburst(this);
		}
		public SunburstHitInfo CalcHitInfo(Point point) {
			return Sunburst.CalcHitInfo(point);
		}
		/// <summary>
		/// Forwards to the inner object, which builds the list for the given item.
		/// </summary>
		public List<DevExpress.TreeMap.ISunburstItem> GetItemPath(DevExpress.TreeMap.ISunburstItem item) {
			return Sunburst.GetItemPath(item);
		}
	}
}
