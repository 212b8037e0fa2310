/*
 * Defines the concrete tree map colorizers. Each subclass overrides CreateColorizerBehavior to
 * build its own behavior type. It then exposes that behavior's settings as public properties,
 * whose getters, setters, ShouldSerialize and Reset methods forward through a cast accessor.
 * Palette-based colorizers share TreeMapPaletteColorizerBase, which adds Palette and refreshes
 * defaults when the owner changes. Assign copies settings by passing the source's behavior to this
 * behavior's Assign, and only when the source is of the same class. DoubleCollection parses a
 * separated string of numbers into range stops.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using DevExpress.TreeMap;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;
using System.ComponentModel;

namespace DevExpress.XtraTreeMap {
	public abstract class TreeMapPaletteColorizerBase : TreeMapColorizerBase {
		/// <summary>
		/// The cast succeeds only when the subclass's CreateColorizerBehavior returns a
		/// PaletteColorizerBehaviorBase; otherwise reading this property throws
		/// InvalidCastException.
		/// </summary>
		protected PaletteColorizerBehaviorBase PaletteColorizerBehaviorBase { get { return (PaletteColorizerBehaviorBase)Behavior; } }
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapPaletteColorizerBasePalette"),
		Editor("DevExpress.XtraTreeMap.Design.ColorizerPaletteTypeEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), XtraSerializableProperty]
		public Palette Palette {
			get { return PaletteColorizerBehaviorBase.Palette; }
			set { PaletteColorizerBehaviorBase.Palette = value; }
		}
		protected TreeMapPaletteColorizerBase() {
		}
		void ResetPalette() {
			PaletteColorizerBehaviorBase.ResetPalette();
		}
		bool ShouldSerializePalette() {
			return PaletteColorizerBehaviorBase.ShouldSerializePalette();
		}
		/// <summary>
		/// The Xtra serializer asks about each property by name. Only "Palette" is decided by the
		/// behavior; every other name falls through to the base rule.
		/// </summary>
		protected override bool XtraShouldSerialize(string propertyName) {
			if(propertyName == "Palette") {
				return PaletteColorizerBehaviorBase.XtraShouldSerialize(propertyName);
			}
			return base.XtraShouldSerialize(propertyName);
		}
		protected internal override bool ShouldSerialize() {
			return PaletteColorizerBehaviorBase.ShouldSerialize();
		}
		/// <summary>
		/// UpdateDefaults runs after the base has processed the new owner, not before.
		/// </summary>
		protected override void OnOwnerChanged(HierarchicalElement oldOwner, HierarchicalElement newOwner) {
			base.OnOwnerChanged(oldOwner, newOwner);
			Behavior.UpdateDefaults();
		}
		/// <summary>
		/// When the source is a different class, only the base copy happens. For example, assigning
		/// a TreeMapGradientColorizer here copies no palette.
		/// </summary>
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapPaletteColorizerBase colorizer = obj as TreeMapPaletteColorizerBase;
			if(colorizer != null) {
				PaletteColorizerBehaviorBase.Assign(colorizer.PaletteColorizerBehaviorBase);
			}
		}
	}
	/// <summary>
	/// Derives directly from TreeMapColorizerBase, so unlike the other colorizers in this file it
	/// has no Palette.
	/// </summary>
	public class TreeMapGradientColorizer : TreeMapColorizerBase {
		GradientColorizerBehavior GradientColorizerBehavior { get { return (GradientColorizerBehavior)Behavior; } }
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapGradientColorizerStartColor"), XtraSerializableProperty]
		public Color StartColor {
			get { return GradientColorizerBehavior.StartColor; }
			set { GradientColorizerBehavior.StartColor = value; }
		}
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapGradientColorizerEndColor"), XtraSerializableProperty]
		public Color EndColor {
			get { return GradientColorizerBehavior.EndColor; }
			set { GradientColorizerBehavior.EndColor = value; }
		}
		public TreeMapGradientColorizer() {
		}
		protected override ColorizerBehavior CreateColorizerBehavior() {
			return new GradientColorizerBehavior(this);
		}
		protected override TreeMapElement CreateColorizer() {
			return new TreeMapGradientColorizer();
		}
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapGradientColorizer colorizer = obj as TreeMapGradientColorizer;
			if(colorizer != null) {
				GradientColorizerBehavior.Assign(colorizer.GradientColorizerBehavior);
			}
		}
		bool ShouldSerializeStartColor() {
			return GradientColorizerBehavior.ShouldSerializeStartColor();
		}
		bool ShouldSerializeEndColor() {
			return GradientColorizerBehavior.ShouldSerializeEndColor();
		}
		void ResetStartColor() {
			GradientColorizerBehavior.ResetStartColor();
		}
		void ResetEndColor() {
			GradientColorizerBehavior.ResetEndColor();
		}
	}
	public class TreeMapGroupGradientColorizer : TreeMapPaletteColorizerBase {
		/// <summary>
		/// The same constant feeds both the Max DefaultValue attribute and the behavior's
		/// constructor, so changing it affects both.
		/// </summary>
		const double defaultMax = 0.9;
		GroupGradientColorizerBehavior GroupGradientColorizerBehavior { get { return (GroupGradientColorizerBehavior)Behavior; } }
		/// <summary>
		/// Unlike Max, Min's default is written as a literal and is not passed to the behavior's
		/// constructor.
		/// </summary>
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapGroupGradientColorizerMin"), XtraSerializableProperty, DefaultValue(0.5d)]
		public double Min {
			get { return GroupGradientColorizerBehavior.Min; }
			set { GroupGradientColorizerBehavior.Min = value; }
		}
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapGroupGradientColorizerMax"), XtraSerializableProperty, DefaultValue(defaultMax)]
		public double Max {
			get { return GroupGradientColorizerBehavior.Max; }
			set { GroupGradientColorizerBehavior.Max = value; }
		}
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapGroupGradientColorizerGradientColor"), XtraSerializableProperty]
		public Color GradientColor {
			get { return GroupGradientColorizerBehavior.GradientColor; }
			set { GroupGradientColorizerBehavior.GradientColor = value; }
		}
		public TreeMapGroupGradientColorizer() {
		}
		bool ShouldSerializeGradientColor() {
			return GroupGradientColorizerBehavior.ShouldSerializeGradientColor();
		}
		void ResetGradientColor() {
			GroupGradientColorizerBehavior.ResetGradientColor();
		}
		protected override ColorizerBehavior CreateColorizerBehavior() {
			return new GroupGradientColorizerBehavior(this, defaultMax);
		}
		protected override TreeMapElement CreateColorizer() {
			return new TreeMapGroupGradientColorizer();
		}
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapGroupGradientColorizer colorizer = obj as TreeMapGroupGradientColorizer;
			if(colorizer != null) {
				GroupGradientColorizerBehavior.Assign(colorizer.GroupGradientColorizerBehavior);
			}
		}
	}
	public class TreeMapPaletteColorizer : TreeMapPaletteColorizerBase {
		PaletteColorizerBehavior PaletteColorizerBehavior { get { return (PaletteColorizerBehavior)Behavior; } }
		/// <summary>
		/// The public name ColorizeGroups maps to the behavior's VaryColorInGroup, and its
		/// serialization and reset go through the VaryColorInGroup methods.
		/// </summary>
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapPaletteColorizerColorizeGroups"), XtraSerializableProperty]
		public bool ColorizeGroups {
			get { return PaletteColorizerBehavior.VaryColorInGroup; }
			set { PaletteColorizerBehavior.VaryColorInGroup = value; }
		}
		bool ShouldSerializeColorizeGroups() {
			return PaletteColorizerBehavior.ShouldSerializeVaryColorInGroup();
		}
		void ResetColorizeGroups() {
			PaletteColorizerBehavior.ResetVaryColorInGroup();
		}
		public TreeMapPaletteColorizer() {
		}
		/// <summary>
		/// Asks ShouldSerialize through the PaletteColorizerBehavior type instead of through the
		/// palette base accessor used by the parent class.
		/// </summary>
		protected internal override bool ShouldSerialize() {
			return PaletteColorizerBehavior.ShouldSerialize();
		}
		protected override ColorizerBehavior CreateColorizerBehavior() {
			return new PaletteColorizerBehavior(this, false);
		}
		protected override TreeMapElement CreateColorizer() {
			return new TreeMapPaletteColorizer();
		}
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapPaletteColorizer colorizer = obj as TreeMapPaletteColorizer;
			if(colorizer != null) {
				PaletteColorizerBehavior.Assign(colorizer.PaletteColorizerBehavior);
			}
		}
	}
	public class TreeMapRangeColorizer : TreeMapPaletteColorizerBase {
		RangeColorizerBehavior RangeColorizerBehavior { get { return (RangeColorizerBehavior)Behavior; } }
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapRangeColorizerGroupColor"), XtraSerializableProperty]
		public Color GroupColor {
			get { return RangeColorizerBehavior.GroupColor; }
			set { RangeColorizerBehavior.GroupColor = value; }
		}
		[DevExpressXtraTreeMapLocalizedDescription("TreeMapRangeColorizerRangeStops"), Editor(typeof(DevExpress.Utils.Design.DXCollectionEditorBase), typeof(UITypeEditor)), XtraSerializableProperty(XtraSerializationVisibility.Hidden), RefreshProperties(RefreshProperties.All), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DoubleCollection RangeStops {
			get { return RangeColorizerBehavior.RangeStops; }
		}
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never),
		NonTestableProperty,
		XtraSerializableProperty,
		DefaultValue("")
		]
		public string RangeStopsSerializable {
			// Round-trips the stops through a single string. Reading formats the live collection
			// with ToString, and writing hands the text to the behavior.
			get { return RangeStops.ToString(); }
			set { RangeColorizerBehavior.RangeStopsSerializable = value; }
		}
		bool ShouldSerializeGroupColor() {
			return RangeColorizerBehavior.ShouldSerializeGroupColor();
		}
		bool ShouldSerializeRangeStops() {
			return RangeColorizerBehavior.ShouldSerializeRangeStops();
		}
		void ResetGroupColor() {
			RangeColorizerBehavior.ResetGroupColor();
		}
		void ResetRangeStops() {
			RangeColorizerBehavior.ResetRangeStops();
		}
		public TreeMapRangeColorizer() {
		}
		protected override ColorizerBehavior CreateColorizerBehavior() {
			return new RangeColorizerBehavior(this);
		}
		protected override TreeMapElement CreateColorizer() {
			return new TreeMapRangeColorizer();
		}
		public override void Assign(TreeMapElement obj) {
			base.Assign(obj);
			TreeMapRangeColorizer colorizer = obj as TreeMapRangeColorizer;
			if(colorizer != null) {
				RangeColorizerBehavior.Assign(colorizer.RangeColorizerBehavior);
			}
		}
	}
	/// <summary>
	/// A notification collection of doubles that can also be built from one separated string.
	/// </summary>
	public class DoubleCollection : TreeMapNotificationCollection<double> {
		internal DoubleCollection(string str) : base(str) { }
		public DoubleCollection()
			: base() {
		}
		/// <summary>
		/// Splits on the given separator and keeps only the pieces that double.TryParse accepts
		/// under the current culture. Empty or non-numeric pieces are dropped. For example, "1; x
		/// ;2.5" split on ';' in a culture using '.' as the decimal mark yields [1, 2.5].
		/// </summary>
		protected override void CreateCollection(string str, char separator) {
			string[] strArray = str.Split(separator);
			double value = 0;
			for(int i = 0; i < strArray.Length; i++) {
				if(double.TryParse(strArray[i].Trim(), out value)) {
					InnerList.Add(value);
				}
			}
		}
	}
}
