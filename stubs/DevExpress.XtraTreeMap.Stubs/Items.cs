// Stand-in for the treemap library's item interfaces, group info and default item styles.
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.TreeMap {
	public interface IHierarchicalItem {
		double Value { get; }
		object Label { get; }
		IList<IHierarchicalItem> Children { get; }
	}
	public interface ISunburstItem : IHierarchicalItem { }
	public interface ITreeMapItem : IHierarchicalItem { }

	// Where an item sits, as a colorizer needs it: its level, its index among its siblings, the index of its top-level ancestor,
	// the number of its siblings, the number of levels, and the range of values it is colored within.
	public interface IItemGroupInfo {
		int GroupLevel { get; }
		int ItemIndex { get; }
		int GroupIndex { get; }
		int ItemCount { get; }
		int LevelCount { get; }
		double MinValue { get; }
		double MaxValue { get; }
	}
	public class HierarchicalItemGroupInfo : IItemGroupInfo {
		public int GroupLevel { get; set; }
		public int ItemIndex { get; set; }
		public int GroupIndex { get; set; }
		public int ItemCount { get; set; }
		public int LevelCount { get; set; }
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
	}
}

namespace DevExpress.TreeMap.Native {
	public interface ICenterLabelAppearanceProvider { }

	public static class TreeMapItemStyleProvider {
		public static readonly Color DefaultRootGroupFill = Color.WhiteSmoke;
		public static readonly Color DefaultRootGroupTextColor = Color.DimGray;
		public static readonly Font DefaultSunburstCenterLabelFont = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
	}
}
