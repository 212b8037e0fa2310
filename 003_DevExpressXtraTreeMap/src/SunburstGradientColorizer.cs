/*
 * Exposes gradient coloring settings for a sunburst by forwarding every property to a
 * RootGroupGradientColorizerBehavior, which is created with a maximum of 1. Min, Max, Mode and
 * GradientColor are stored in the behavior, and so are the GradientColor serialization checks. The
 * colorizer always reports itself as needing serialization. Assign copies the gradient state after
 * the base classes have copied theirs.
 */
namespace DevExpress.XtraTreeMap {
	using System.ComponentModel;
	using DevExpress.Utils.Serializing;
	using DevExpress.XtraTreeMap.Native;
	using System.Drawing;
	public class SunburstGradientColorizer : SunburstPaletteColorizerBase {
		/// <summary>
		/// The same constant feeds both the DefaultValue attribute on Max and the behavior
		/// constructor, so the designer default and the starting value agree.
		/// </summary>
		const double defaultMax = 1;
		RootGroupGradientColorizerBehavior GradientColorizerBehavior {
			// If a subclass overrode CreateColorizerBehavior with another behavior type, this cast
			// would throw InvalidCastException.
			get { return (RootGroupGradientColorizerBehavior)Behavior; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstGradientColorizerMin"),
		DefaultValue(0.5),
		XtraSerializableProperty]
		public double Min {
			get { return GradientColorizerBehavior.Min; }
			set { GradientColorizerBehavior.Min = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstGradientColorizerMode"),
		DefaultValue(GradientColorizerMode.ByGroupLevel),
		XtraSerializableProperty]
		public GradientColorizerMode Mode {
			get { return GradientColorizerBehavior.Mode; }
			set { GradientColorizerBehavior.Mode = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstGradientColorizerMax"),
		DefaultValue(defaultMax),
		XtraSerializableProperty]
		public double Max {
			get { return GradientColorizerBehavior.Max; }
			set { GradientColorizerBehavior.Max = value; }
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstGradientColorizerGradientColor"),
		XtraSerializableProperty]
		public Color GradientColor {
			get { return GradientColorizerBehavior.GradientColor; }
			set { GradientColorizerBehavior.GradientColor = value; }
		}
		bool ShouldSerializeGradientColor() {
			return GradientColorizerBehavior.ShouldSerializeGradientColor();
		}
		void ResetGradientColor() {
			GradientColorizerBehavior.ResetGradientColor();
		}
		public SunburstGradientColorizer() {
		}
		protected override ColorizerBehavior CreateColorizerBehavior() {
			return new RootGroupGradientColorizerBehavior(this, defaultMax);
		}
		protected override SunburstElement CreateObjectForClone() {
			return new SunburstGradientColorizer();
		}
		protected internal override bool ShouldSerialize() {
			// This replaces the palette-based check, so the gradient colorizer is written out even
			// when every setting is at its default.
			return true; 
		}
		public override void Assign(SunburstElement obj) {
			base.Assign(obj);
			SunburstGradientColorizer gradientColorizer = obj as SunburstGradientColorizer;
			// base.Assign has already copied the palette state into the same behavior object; this
			// adds the gradient-specific part.
			if(gradientColorizer != null) 
				GradientColorizerBehavior.Assign(gradientColorizer.GradientColorizerBehavior);
		}
	}
}
