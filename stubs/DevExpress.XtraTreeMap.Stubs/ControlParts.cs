// Stand-in for the chart control's settings, hit info, selection and attribute types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using DevExpress.TreeMap;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraTreeMap.Native;

namespace DevExpress.XtraTreeMap {
	// The treemap control itself is not part of this build; its type carries the licence check.
	[LicenseProvider(typeof(DXWinLicenseProvider))]
	public class TreeMapControl { }

	public static class ToolboxIcons {
		public class ToolboxIconsRoot { }
	}
	public static class CategoryName {
		public const string Appearance = "Appearance";
		public const string Behavior = "Behavior";
		public const string Data = "Data";
	}
	/// <summary>
	/// In this stub the attribute derives from Attribute and only stores the key. The library's
	/// version is a DescriptionAttribute that looks up localized description text by that key, so
	/// here property grids and designers get no description from it.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class DevExpressXtraTreeMapLocalizedDescriptionAttribute : Attribute {
		public DevExpressXtraTreeMapLocalizedDescriptionAttribute(string key) {
			Key = key;
		}
		public string Key { get; }
	}

	public enum ElementSelectionMode { None, Single, Multiple }
	public enum SunburstHighlightMode { None, PathFromRoot }
	public enum SunburstSweepDirection { Clockwise, Counterclockwise }

	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
	public class SelectionChangedEventArgs : EventArgs {
		public SelectionChangedEventArgs(IList selectedItems) {
			SelectedItems = selectedItems;
		}
		public IList SelectedItems { get; }
	}
	public class GroupInfo {
		public GroupInfo(IHierarchicalItem item, int level) {
			Item = item;
			Level = level;
		}
		public IHierarchicalItem Item { get; }
		public int Level { get; }
		public object Label { get { return Item.Label; } }
	}
	public class SelectedGroupCollection : ReadOnlyCollection<GroupInfo> {
		public SelectedGroupCollection(IList<GroupInfo> groups) : base(groups) { }
	}
	public class SunburstHitInfo {
		public SunburstHitInfo(Point hitPoint, ISunburstItem item, bool inCenterLabel) {
			HitPoint = hitPoint;
			SunburstItem = item;
			InCenterLabel = inCenterLabel;
		}
		public Point HitPoint { get; }
		public ISunburstItem SunburstItem { get; }
		public bool InSunburstItem { get { return SunburstItem != null; } }
		public bool InCenterLabel { get; }
	}

	public class InsideRectangularBorder : HierarchicalElement {
		bool visible = true;
		Color color = Color.DarkGray;
		int thickness = 1;
		internal InsideRectangularBorder(HierarchicalElement owner) : base(owner) { }
		[XtraSerializableProperty, DefaultValue(true)]
		public bool Visible {
			get { return visible; }
			set { SetValue(ref visible, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(typeof(Color), "DarkGray")]
		public Color Color {
			get { return color; }
			set { SetValue(ref color, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(1)]
		public int Thickness {
			get { return thickness; }
			set { SetValue(ref thickness, value, UpdateType.Layout); }
		}
	}
	// Sector labels: the text pattern ({L} label, {V} value, {TV} total) and the text color.
	public class SunburstLabel : SunburstElement {
		string textPattern = "{L}";
		Color textColor = Color.Black;
		internal SunburstLabel(HierarchicalElement owner) : base(owner) { }
		[XtraSerializableProperty, DefaultValue("{L}")]
		public string TextPattern {
			get { return textPattern; }
			set { SetValue(ref textPattern, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(typeof(Color), "Black")]
		public Color TextColor {
			get { return textColor; }
			set { SetValue(ref textColor, value, UpdateType.Appearance); }
		}
		protected override SunburstElement CreateObjectForClone() {
			return new SunburstLabel(null);
		}
		public override void Assign(SunburstElement obj) {
			SunburstLabel label = obj as SunburstLabel;
			if(label != null) {
				textPattern = label.textPattern;
				textColor = label.textColor;
			}
		}
	}
	public class SunburstItemStyle : SunburstElement {
		Color borderColor = Color.White;
		int borderThickness = 1;
		internal SunburstItemStyle(HierarchicalElement owner) : base(owner) { }
		[XtraSerializableProperty, DefaultValue(typeof(Color), "White")]
		public Color BorderColor {
			get { return borderColor; }
			set { SetValue(ref borderColor, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(1)]
		public int BorderThickness {
			get { return borderThickness; }
			set { SetValue(ref borderThickness, value, UpdateType.Appearance); }
		}
		protected internal override bool ShouldSerialize() {
			return borderColor != Color.White || borderThickness != 1;
		}
		protected override SunburstElement CreateObjectForClone() {
			return new SunburstItemStyle(null);
		}
		public override void Assign(SunburstElement obj) {
			SunburstItemStyle style = obj as SunburstItemStyle;
			if(style != null) {
				borderColor = style.borderColor;
				borderThickness = style.borderThickness;
			}
		}
	}
}
