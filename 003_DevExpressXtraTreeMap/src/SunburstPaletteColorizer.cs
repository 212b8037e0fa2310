/*
 * A palette-based sunburst colorizer that adds a VaryColorInGroup switch to the palette settings
 * of its base. It creates a SunburstPaletteColorizerBehavior. The switch, its serialization checks
 * and Assign are forwarded to that behavior, and the overall ShouldSerialize check uses the
 * behavior's own rule.
 */
namespace DevExpress.XtraTreeMap {
	using DevExpress.Utils.Serializing;
	using DevExpress.XtraTreeMap.Native;
	public class SunburstPaletteColorizer : SunburstPaletteColorizerBase {
		PaletteColorizerBehavior PaletteColorizerBehavior {
			// The cast succeeds because CreateColorizerBehavior below returns
			// SunburstPaletteColorizerBehavior, which derives from PaletteColorizerBehavior.
			get { return (PaletteColorizerBehavior)Behavior; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstPaletteColorizerVaryColorInGroup"),
		XtraSerializableProperty]
		public bool VaryColorInGroup {
			get { return PaletteColorizerBehavior.VaryColorInGroup; }
			set { PaletteColorizerBehavior.VaryColorInGroup = value; }
		}
		bool ShouldSerializeVaryColorInGroup() {
			return PaletteColorizerBehavior.ShouldSerializeVaryColorInGroup();
		}
		void ResetVaryColorInGroup() {
			PaletteColorizerBehavior.ResetVaryColorInGroup();
		}
		public SunburstPaletteColorizer() { }
		protected override ColorizerBehavior CreateColorizerBehavior() {
			return new SunburstPaletteColorizerBehavior(this);
		}
		protected internal override bool ShouldSerialize() {
			// This resolves to SunburstPaletteColorizerBehavior.ShouldSerialize, which is true
			// when VaryColorInGroup is on or the palette needs saving.
			return PaletteColorizerBehavior.ShouldSerialize();
		}
		protected override SunburstElement CreateObjectForClone() {
			return new SunburstPaletteColorizer();
		}
		public override void Assign(SunburstElement obj) {
			base.Assign(obj);
			SunburstPaletteColorizer paletteColorizer = obj as SunburstPaletteColorizer;
			if(paletteColorizer != null)
				PaletteColorizerBehavior.Assign(paletteColorizer.PaletteColorizerBehavior);
		}
	}
}
