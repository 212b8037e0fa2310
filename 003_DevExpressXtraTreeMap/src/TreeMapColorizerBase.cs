/*
 * Defines the abstract base for tree map colorizers, which hands every color decision and change
 * notification to a ColorizerBehavior object. That behavior is built once in the constructor
 * through the overridable CreateColorizerBehavior. GetItemColor, ValueProvider,
 * TypeNameSerializable, CanColorizeItems and UpdateDefaults all read from it or forward to it.
 * Clones are built through the abstract CreateColorizer.
 */
using System.Drawing;
using System.ComponentModel;
using DevExpress.TreeMap;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;
using System.Drawing.Design;

namespace DevExpress.XtraTreeMap {
	public abstract class TreeMapColorizerBase : TreeMapElement, ITreeMapColorizer, ISupportPropertyChanged {
		ColorizerBehavior behavior;

		/// <summary>
		/// Handlers are attached to the behavior object rather than to the colorizer itself, so
		/// they follow whatever behavior CreateColorizerBehavior returned.
		/// </summary>
		public event ColorizerChangedEventHandler ColorizerChanged {
			add { Behavior.ColorizerChanged += value; }
			remove { Behavior.ColorizerChanged -= value; }
		}
		protected ColorizerBehavior Behavior { get { return behavior; } }
		[Category("Behavior"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(null)]
		public IColorizerValueProvider ValueProvider {
			get { return behavior.ValueProvider; }
			set { behavior.ValueProvider = value; }
		}
		[
		Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		NonTestableProperty,
		XtraSerializableProperty
		]
		public string TypeNameSerializable {
			get { return Behavior.TypeNameSerializable; }
		}
		public TreeMapColorizerBase() : base() {
			// This is a virtual call made from the base constructor. A derived override runs
			// before the derived constructor body, so it must not rely on anything that body sets.
			this.behavior = CreateColorizerBehavior();
		}
		#region ISupportPropertyChanged implementation
		void ISupportPropertyChanged.PropertyChanged(UpdateType updateType) {
			ApplyPropertyChanged();
		}
		void ISupportPropertyChanged.PropertyChanging() {
			ApplyPropertyChanging();
		}
		#endregion
		#region ITreeMapColorizer implementation
		Color ITreeMapColorizer.GetItemColor(DevExpress.TreeMap.ITreeMapItem item, TreeMapItemGroupInfo group) {
			return GetItemColor(item, group);
		}
		#endregion
		/// <summary>
		/// Returning false keeps the designer from writing ValueProvider out, even though the
		/// property is marked Visible.
		/// </summary>
		bool ShouldSerializeValueProvider() {
			return false;
		}
		protected virtual ColorizerBehavior CreateColorizerBehavior() {
			return DefaultColorizerBehavior.Instance;
		}
		protected virtual Color GetItemColor(DevExpress.TreeMap.ITreeMapItem item, TreeMapItemGroupInfo group) {
			return behavior.GetItemColor(item, group);
		}
		/// <summary>
		/// Cloning starts from a new instance of the concrete colorizer supplied by
		/// CreateColorizer.
		/// </summary>
		protected override TreeMapElement CreateObjectForClone() {
			return CreateColorizer();
		}
		protected abstract TreeMapElement CreateColorizer();
		protected internal bool CanColorizeItems { get { return Behavior.CanColorizeItems; } }
		protected internal void UpdateDefaults() {
			Behavior.UpdateDefaults();
		}
	}
}
