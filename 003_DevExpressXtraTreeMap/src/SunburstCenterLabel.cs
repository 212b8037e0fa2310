/*
 * Stores the appearance settings of a sunburst's center label: text pattern, background and
 * foreground colors, font and visibility. A setter returns early when the new value equals the
 * current one. Otherwise it calls ApplyPropertyChanging, stores the value, then calls
 * ProcessChanged, so the owner is notified around every real change. The ShouldSerialize and Reset
 * pairs compare against the style provider defaults the fields start with. Assign and the Reset
 * methods write fields directly and raise no notifications.
 */
namespace DevExpress.XtraTreeMap {
	using System.Drawing;
	using System.ComponentModel;
	using DevExpress.TreeMap.Native;
	using DevExpress.XtraTreeMap.Native;
	using DevExpress.Utils.Serializing;
	public class SunburstCenterLabel : SunburstElement, ICenterLabelAppearanceProvider {
		string textPattern;
		/// <summary>
		/// These starting values are the same defaults the ShouldSerialize methods compare against,
		/// so a label nobody has touched serializes no colors or font.
		/// </summary>
		Color backgroundColor = TreeMapItemStyleProvider.DefaultRootGroupFill;
		Color foregroundColor = TreeMapItemStyleProvider.DefaultRootGroupTextColor;
		Font textFont = TreeMapItemStyleProvider.DefaultSunburstCenterLabelFont;
		bool visible = true;
		/// <summary>
		/// CreateObjectForClone passes null here, which produces a label with no owner.
		/// </summary>
		internal SunburstCenterLabel(HierarchicalElement owner) : base(owner) { }
		#region Properties
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstCenterLabelTextPattern"),
		Category("Appearance")
		]
		public string TextPattern {
			get { return textPattern; }
			set {
				if(textPattern == value)
					return;
				// Notification brackets the store: the changing call sees the old value and
				// ProcessChanged sees the new one. An equal value raises neither.
				ApplyPropertyChanging();
				textPattern = value;
				ProcessChanged(UpdateType.Appearance);
			}
		}
		/// <summary>
		/// Null and empty both count as default, so the initial null field and a Reset that sets
		/// string.Empty are both left out of serialization.
		/// </summary>
		bool ShouldSerializeTextPattern() {
			return !string.IsNullOrEmpty(textPattern);
		}
		/// <summary>
		/// The field is written directly, so resetting raises no change notification.
		/// </summary>
		void ResetTextPattern() {
			textPattern = string.Empty;
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstCenterLabelBackgroundColor"),
		Category("Appearance")
		]
		public System.Drawing.Color BackgroundColor {
			get { return backgroundColor; }
			set {
				if(backgroundColor == value)
					return;
				ApplyPropertyChanging();
				backgroundColor = value;
				ProcessChanged(UpdateType.Appearance);
			}
		}
		bool ShouldSerializeBackgroundColor() {
			return backgroundColor != TreeMapItemStyleProvider.DefaultRootGroupFill;
		}
		void ResetBackgroundColor() {
			backgroundColor = TreeMapItemStyleProvider.DefaultRootGroupFill;
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstCenterLabelForegroundColor"),
		Category("Appearance")
		]
		public System.Drawing.Color ForegroundColor {
			get { return foregroundColor; }
			set {
				if(foregroundColor == value)
					return;
				ApplyPropertyChanging();
				foregroundColor = value;
				ProcessChanged(UpdateType.Appearance);
			}
		}
		bool ShouldSerializeForegroundColor() {
			return foregroundColor != TreeMapItemStyleProvider.DefaultRootGroupTextColor;
		}
		void ResetForegroundColor() {
			foregroundColor = TreeMapItemStyleProvider.DefaultRootGroupTextColor;
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstCenterLabelTextFont"),
		Category("Appearance")
		]
		public System.Drawing.Font TextFont {
			get { return textFont; }
			set {
				// Fonts are compared by reference, so assigning a different Font object with
				// identical settings still counts as a change and notifies the owner.
				if(object.ReferenceEquals(textFont, value))
					return;
				ApplyPropertyChanging();
				textFont = value;
				ProcessChanged(UpdateType.Appearance);
			}
		}
		[
		DevExpressXtraTreeMapLocalizedDescription("SunburstCenterLabelVisible"),
		Category("Appearance"),
		DefaultValue(true)
		]
		public bool Visible {
			get { return visible; }
			set {
				if(visible == value)
					return;
				ApplyPropertyChanging();
				visible = value;
				// Visibility reports UpdateType.Layout, while every other setter here reports
				// Appearance.
				ProcessChanged(UpdateType.Layout);
			}
		}
		bool ShouldSerializeTextFont() {
			// Only the shared default Font instance is skipped; any other instance is serialized,
			// even one equal in settings.
			return !object.ReferenceEquals(textFont, TreeMapItemStyleProvider.DefaultSunburstCenterLabelFont);
		}
		void ResetTextFont() {
			textFont = TreeMapItemStyleProvider.DefaultSunburstCenterLabelFont;
		}
		#endregion
		protected override SunburstElement CreateObjectForClone() {
			return new SunburstCenterLabel(null);
		}
		public override void Assign(SunburstElement obj) {
			// Base state is copied first. If obj is not a SunburstCenterLabel, only that base part
			// is taken.
			base.Assign(obj);
			SunburstCenterLabel sunburstCenterLabel = obj as SunburstCenterLabel;
			if(sunburstCenterLabel == null)
				return;
			// Fields are set without the setters, so no notifications fire, and the Font object
			// ends up shared with the source.
			backgroundColor = sunburstCenterLabel.backgroundColor;
			foregroundColor = sunburstCenterLabel.foregroundColor;
			textFont = sunburstCenterLabel.textFont;
			textPattern = sunburstCenterLabel.textPattern;
			visible = sunburstCenterLabel.visible;
		}
	}
}
