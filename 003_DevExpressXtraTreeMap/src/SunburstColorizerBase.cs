/*
 * Base for sunburst colorizers that hands all color work to a ColorizerBehavior, which the
 * subclass creates during construction. The ColorizerChanged event, item color lookup, default
 * updates and the serialized type name are passed through to that behavior. Property-change
 * callbacks arriving through ISupportPropertyChanged are forwarded to the element's
 * ApplyPropertyChanging and ApplyPropertyChanged.
 */
namespace DevExpress.XtraTreeMap {
	using System.ComponentModel;
	using System.Drawing.Design;
	using DevExpress.Utils.Serializing;
	using DevExpress.Utils.Serializing.Helpers;
	using DevExpress.TreeMap;
	using DevExpress.TreeMap.Native;
	using DevExpress.XtraTreeMap.Native;
	using System.Drawing;
	public abstract class SunburstColorizerBase : SunburstElement, ISunburstColorizer, ISupportPropertyChanged {
		ColorizerBehavior behavior;
		/// <summary>
		/// Handlers are stored on the behavior object, not on this element.
		/// </summary>
		public event ColorizerChangedEventHandler ColorizerChanged { add => Behavior.ColorizerChanged += value; remove => Behavior.ColorizerChanged -= value; }
		protected abstract ColorizerBehavior CreateColorizerBehavior();
		protected ColorizerBehavior Behavior {
			get { return behavior; }
		}
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), NonTestableProperty, XtraSerializableProperty]
		public string TypeNameSerializable {
			get { return Behavior.TypeNameSerializable; }
		}
		public SunburstColorizerBase() {
			// The abstract factory is called from the base constructor, so an override runs before
			// the body of its own class's constructor.
			behavior = CreateColorizerBehavior();
		}
		void ISupportPropertyChanged.PropertyChanged(UpdateType updateType) {
			// The update type is dropped; every change is reported the same way.
			ApplyPropertyChanged();
		}
		void ISupportPropertyChanged.PropertyChanging() {
			ApplyPropertyChanging();
		}
		Color ISunburstColorizer.GetItemColor(ISunburstItem item, SunburstItemGroupInfo group) {
			return GetItemColor(item, group);
		}
		/// <summary>
		/// The explicit interface method routes through here, so a subclass override changes the
		/// colors the sunburst receives.
		/// </summary>
		protected virtual Color GetItemColor(ISunburstItem item, SunburstItemGroupInfo group) {
			return behavior.GetItemColor(item, group);
		}
		protected internal bool CanColorizeItems {
			get { return Behavior.CanColorizeItems; }
		}
		protected internal void UpdateDefaults() {
			Behavior.UpdateDefaults();
		}
	}
}
