/*
 * Picks sunburst item colors from the palette by group index, carrying a color over between calls.
 */
namespace DevExpress.XtraTreeMap {
	using DevExpress.TreeMap;
	using DevExpress.XtraTreeMap.Native;
	using System.Drawing;
	public class SunburstPaletteColorizerBehavior : PaletteColorizerBehavior {
		Color currentColor;
		public SunburstPaletteColorizerBehavior(ISupportPropertyChanged colorizer) : base(colorizer, false) { }
		protected override Color GetItemColorCore(IHierarchicalItem item, IItemGroupInfo group) {
			// With VaryColorInGroup off, currentColor is refreshed only at group level 0 and is
			// reused afterwards, so the result depends on call order. Level-0 calls with ItemIndex
			// 0 and then 1 take palette colors 0 and 1; a level-1 call that follows reuses color
			// 1. Before any level-0 call, currentColor is default(Color).
			if(VaryColorInGroup || group.GroupLevel == 0)
				currentColor = ActualPalette.GetColor(group.ItemIndex);
			return currentColor;
		}
		public override bool ShouldSerialize() {
			return VaryColorInGroup || ShouldSerializePalette();
		}
	}
}
