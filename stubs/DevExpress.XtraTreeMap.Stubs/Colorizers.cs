// Stand-in for the treemap library's colorizer behaviours and palettes: a color per item from its place in the hierarchy.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DevExpress.TreeMap;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;

namespace DevExpress.XtraTreeMap {
	public delegate void ColorizerChangedEventHandler(object sender, EventArgs e);
	public enum GradientColorizerMode { ByGroupLevel }
	public interface IColorizerValueProvider {
		double GetValue(IHierarchicalItem item);
	}
	public interface ISunburstColorizer {
		Color GetItemColor(ISunburstItem item, SunburstItemGroupInfo group);
	}
	public interface ITreeMapColorizer {
		Color GetItemColor(ITreeMapItem item, TreeMapItemGroupInfo group);
	}
	public class SunburstItemGroupInfo : HierarchicalItemGroupInfo { }
	public class TreeMapItemGroupInfo : HierarchicalItemGroupInfo { }

	public class Palette {
		readonly List<Color> colors;
		public static Palette Default {
			get {
				return new Palette("Default", Color.FromArgb(65, 131, 196), Color.FromArgb(237, 125, 49), Color.FromArgb(112, 173, 71), Color.FromArgb(255, 192, 0),
					Color.FromArgb(158, 72, 168), Color.FromArgb(38, 166, 154), Color.FromArgb(214, 69, 65), Color.FromArgb(120, 120, 120));
			}
		}
		public Palette() : this(string.Empty) { }
		public Palette(string name, params Color[] colors) {
			Name = name;
			this.colors = new List<Color>(colors);
		}
		[XtraSerializableProperty]
		public string Name { get; set; }
		public IList<Color> Colors { get { return colors; } }
		[XtraSerializableProperty]
		public string ColorsSerializable {
			get { return string.Join(";", colors.Select(c => c.ToArgb().ToString("X8"))); }
			set {
				colors.Clear();
				colors.AddRange(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Color.FromArgb(int.Parse(s, NumberStyles.HexNumber))));
			}
		}
		public Color GetColor(int index) {
			return colors.Count == 0 ? Color.Empty : colors[(index % colors.Count + colors.Count) % colors.Count];
		}
	}
}

namespace DevExpress.XtraTreeMap.Native {
	public abstract class ColorizerBehavior {
		readonly ISupportPropertyChanged colorizer;
		IColorizerValueProvider valueProvider;
		protected ColorizerBehavior(ISupportPropertyChanged colorizer) {
			this.colorizer = colorizer;
		}
		public event ColorizerChangedEventHandler ColorizerChanged;
		public string TypeNameSerializable { get { return colorizer == null ? string.Empty : colorizer.GetType().Name; } }
		public IColorizerValueProvider ValueProvider {
			get { return valueProvider; }
			set { SetProperty(ref valueProvider, value); }
		}
		public virtual bool CanColorizeItems { get { return true; } }
		public virtual void UpdateDefaults() { }
		public Color GetItemColor(IHierarchicalItem item, IItemGroupInfo group) {
			return GetItemColorCore(item, group);
		}
		protected abstract Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group);
		protected double GetValue(IHierarchicalItem item) {
			return valueProvider != null ? valueProvider.GetValue(item) : item.Value;
		}
		protected void SetProperty<T>(ref T field, T value) {
			if(EqualityComparer<T>.Default.Equals(field, value))
				return;
			if(colorizer != null)
				colorizer.PropertyChanging();
			field = value;
			RaiseChanged();
		}
		protected void RaiseChanged() {
			if(colorizer != null)
				colorizer.PropertyChanged(UpdateType.Appearance);
			if(ColorizerChanged != null)
				ColorizerChanged(colorizer, EventArgs.Empty);
		}
		// weight is the share of color; the rest is other.
		protected static Color Blend(Color color, Color other, double weight) {
			weight = Math.Max(0, Math.Min(1, weight));
			Func<int, int, int> mix = (a, b) => (int)Math.Round(a * weight + b * (1 - weight));
			return Color.FromArgb(mix(color.A, other.A), mix(color.R, other.R), mix(color.G, other.G), mix(color.B, other.B));
		}
	}
	public class DefaultColorizerBehavior : ColorizerBehavior {
		public static readonly DefaultColorizerBehavior Instance = new DefaultColorizerBehavior();
		DefaultColorizerBehavior() : base(null) { }
		public override bool CanColorizeItems { get { return false; } }
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			return Color.Empty;
		}
	}
	public abstract class PaletteColorizerBehaviorBase : ColorizerBehavior {
		Palette palette;
		Palette defaultPalette = Palette.Default;
		protected PaletteColorizerBehaviorBase(ISupportPropertyChanged colorizer) : base(colorizer) { }
		public Palette Palette {
			get { return ActualPalette; }
			set { SetProperty(ref palette, value); }
		}
		protected Palette ActualPalette { get { return palette ?? defaultPalette; } }
		public void ResetPalette() {
			Palette = null;
		}
		public bool ShouldSerializePalette() {
			return palette != null;
		}
		public bool XtraShouldSerialize(string propertyName) {
			return propertyName != "Palette" || ShouldSerializePalette();
		}
		public virtual bool ShouldSerialize() {
			return ShouldSerializePalette();
		}
		public override void UpdateDefaults() {
			defaultPalette = Palette.Default;
		}
		public virtual void Assign(PaletteColorizerBehaviorBase behavior) {
			palette = behavior.palette;
		}
	}
	// Palette color by the item's index among its siblings (VaryColorInGroup) or by the index of its top-level group.
	public class PaletteColorizerBehavior : PaletteColorizerBehaviorBase {
		readonly bool defaultVaryColorInGroup;
		bool varyColorInGroup;
		public PaletteColorizerBehavior(ISupportPropertyChanged colorizer, bool varyColorInGroup) : base(colorizer) {
			this.defaultVaryColorInGroup = this.varyColorInGroup = varyColorInGroup;
		}
		public bool VaryColorInGroup {
			get { return varyColorInGroup; }
			set { SetProperty(ref varyColorInGroup, value); }
		}
		public bool ShouldSerializeVaryColorInGroup() {
			return varyColorInGroup != defaultVaryColorInGroup;
		}
		public void ResetVaryColorInGroup() {
			VaryColorInGroup = defaultVaryColorInGroup;
		}
		public override bool ShouldSerialize() {
			return base.ShouldSerialize() || ShouldSerializeVaryColorInGroup();
		}
		public override void Assign(PaletteColorizerBehaviorBase behavior) {
			base.Assign(behavior);
			PaletteColorizerBehavior source = behavior as PaletteColorizerBehavior;
			if(source != null)
				varyColorInGroup = source.varyColorInGroup;
		}
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			return ActualPalette.GetColor(VaryColorInGroup ? group.ItemIndex : group.GroupIndex);
		}
	}
	// From StartColor to EndColor as the item's value goes from the group info's MinValue to MaxValue.
	public class GradientColorizerBehavior : ColorizerBehavior {
		static readonly Color DefaultStartColor = Color.White;
		static readonly Color DefaultEndColor = Color.SteelBlue;
		Color startColor = DefaultStartColor;
		Color endColor = DefaultEndColor;
		public GradientColorizerBehavior(ISupportPropertyChanged colorizer) : base(colorizer) { }
		public Color StartColor {
			get { return startColor; }
			set { SetProperty(ref startColor, value); }
		}
		public Color EndColor {
			get { return endColor; }
			set { SetProperty(ref endColor, value); }
		}
		public bool ShouldSerializeStartColor() {
			return startColor != DefaultStartColor;
		}
		public bool ShouldSerializeEndColor() {
			return endColor != DefaultEndColor;
		}
		public void ResetStartColor() {
			StartColor = DefaultStartColor;
		}
		public void ResetEndColor() {
			EndColor = DefaultEndColor;
		}
		public void Assign(GradientColorizerBehavior behavior) {
			startColor = behavior.startColor;
			endColor = behavior.endColor;
		}
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			double range = group.MaxValue - group.MinValue;
			return Blend(endColor, startColor, range > 0 ? (GetValue(item) - group.MinValue) / range : 0);
		}
	}
	// The palette color of the item's top-level group, faded toward GradientColor from Max (first item) to Min (last item of the group).
	public class GroupGradientColorizerBehavior : PaletteColorizerBehaviorBase {
		static readonly Color DefaultGradientColor = Color.White;
		double min = 0.5;
		double max;
		Color gradientColor = DefaultGradientColor;
		public GroupGradientColorizerBehavior(ISupportPropertyChanged colorizer, double defaultMax) : base(colorizer) {
			max = defaultMax;
		}
		public double Min {
			get { return min; }
			set { SetProperty(ref min, value); }
		}
		public double Max {
			get { return max; }
			set { SetProperty(ref max, value); }
		}
		public Color GradientColor {
			get { return gradientColor; }
			set { SetProperty(ref gradientColor, value); }
		}
		public bool ShouldSerializeGradientColor() {
			return gradientColor != DefaultGradientColor;
		}
		public void ResetGradientColor() {
			GradientColor = DefaultGradientColor;
		}
		public override void Assign(PaletteColorizerBehaviorBase behavior) {
			base.Assign(behavior);
			GroupGradientColorizerBehavior source = behavior as GroupGradientColorizerBehavior;
			if(source != null) {
				min = source.min;
				max = source.max;
				gradientColor = source.gradientColor;
			}
		}
		protected double GetWeight(int index, int count) {
			return count > 1 ? max - (max - min) * index / (count - 1) : max;
		}
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			return Blend(ActualPalette.GetColor(group.GroupIndex), gradientColor, GetWeight(group.ItemIndex, group.ItemCount));
		}
	}
	// The palette color of the item's top-level group, faded toward GradientColor from Max (first level) to Min (last level).
	public class RootGroupGradientColorizerBehavior : GroupGradientColorizerBehavior {
		GradientColorizerMode mode = GradientColorizerMode.ByGroupLevel;
		public RootGroupGradientColorizerBehavior(ISupportPropertyChanged colorizer, double defaultMax) : base(colorizer, defaultMax) { }
		public GradientColorizerMode Mode {
			get { return mode; }
			set { SetProperty(ref mode, value); }
		}
		public override void Assign(PaletteColorizerBehaviorBase behavior) {
			base.Assign(behavior);
			RootGroupGradientColorizerBehavior source = behavior as RootGroupGradientColorizerBehavior;
			if(source != null)
				mode = source.mode;
		}
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			return Blend(ActualPalette.GetColor(group.GroupIndex), GradientColor, GetWeight(group.GroupLevel, group.LevelCount));
		}
	}
}
