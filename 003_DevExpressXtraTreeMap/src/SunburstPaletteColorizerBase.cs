/*
 * Shared base for palette-driven sunburst colorizers, exposing a Palette that is stored in the
 * behavior a subclass creates. The palette, its reset, its serialization checks and Assign all go
 * through that behavior, viewed as PaletteColorizerBehaviorBase. Whenever the element's owner
 * changes, the behavior's defaults are refreshed.
 */
namespace DevExpress.XtraTreeMap {
	using System.ComponentModel;
	using System.Drawing.Design;
	using DevExpress.Utils.Serializing;
	using DevExpress.XtraTreeMap.Native;
	public abstract class SunburstPaletteColorizerBase : SunburstColorizerBase {
		protected PaletteColorizerBehaviorBase PaletteColorizerBehaviorBase {
			// Every behavior a subclass creates must derive from PaletteColorizerBehaviorBase, or
			// each member here throws InvalidCastException.
			get { return (PaletteColorizerBehaviorBase)Behavior; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstPaletteColorizerBasePalette"),
		Editor("DevExpress.XtraTreeMap.Design.ColorizerPaletteTypeEditor,DevExpress.XtraTreeMap.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		XtraSerializableProperty]
		public Palette Palette {
			get { return PaletteColorizerBehaviorBase.Palette; }
			set { PaletteColorizerBehaviorBase.Palette = value; }
		}
		void ResetPalette() {
			PaletteColorizerBehaviorBase.ResetPalette();
		}
		bool ShouldSerializePalette() {
			return PaletteColorizerBehaviorBase.ShouldSerializePalette();
		}
		protected override bool XtraShouldSerialize(string propertyName) {
			// Only "Palette" is decided by the behavior; every other property name falls back to
			// the base rule.
			if(propertyName == "Palette")
				return PaletteColorizerBehaviorBase.XtraShouldSerialize(propertyName);
			return base.XtraShouldSerialize(propertyName);
		}
		protected internal override bool ShouldSerialize() {
			return PaletteColorizerBehaviorBase.ShouldSerialize();
		}
		protected override void OnOwnerChanged(HierarchicalElement oldOwner, HierarchicalElement newOwner) {
			base.OnOwnerChanged(oldOwner, newOwner);
			// The base handling runs first, then the defaults are refreshed. This happens on every
			// owner change, including a change to or from null.
			Behavior.UpdateDefaults();
		}
		public override void Assign(SunburstElement obj) {
			base.Assign(obj);
			// A source that is not palette-based contributes only its base state.
			SunburstPaletteColorizerBase paletteColorizer = obj as SunburstPaletteColorizerBase;
			if(paletteColorizer != null)
				PaletteColorizerBehaviorBase.Assign(paletteColorizer.PaletteColorizerBehaviorBase);
		}
	}
}
