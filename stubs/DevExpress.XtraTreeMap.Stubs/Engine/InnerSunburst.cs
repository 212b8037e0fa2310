// Stand-in for the sunburst's inner engine: lays out rings and sectors, paints them through the folder's renderer, answers hit tests.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using DevExpress.TreeMap;
using DevExpress.Utils.Serializing;

namespace DevExpress.XtraTreeMap.Native {
	// Each level of the item tree is a ring between the hole (HoleRadiusPercent of the radius) and the outer edge; an item's sector
	// spans its parent's angle in proportion to its value within the parent's total, root items share the full circle. The first
	// sector starts at StartAngle degrees from 12 o'clock and sectors follow one another in SweepDirection.
	public class InnerSunburst : InnerHierarchicalControlBase {
		class Sector {
			public ISunburstItem Item;
			public int Level;
			public int GroupIndex;
			public float Start;
			public float Sweep;
			public Color Color;
			public GraphicsPath Path;
		}
		const float LabelPadding = 4f;
		readonly SunburstDataController dataController;
		readonly SunburstCenterLabel centerLabel;
		readonly SunburstLabel label;
		readonly SunburstItemStyle itemStyle;
		readonly NativeFont labelFont = new NativeFont(new Font(FontFamily.GenericSansSerif, 8.25f));
		ISunburstColorizer colorizer;
		SunburstHighlightMode highlightMode = SunburstHighlightMode.PathFromRoot;
		int holeRadiusPercent = 20;
		double startAngle;
		SunburstSweepDirection sweepDirection = SunburstSweepDirection.Clockwise;
		string toolTipLeafPattern = "{L}: {V}";
		List<Sector> sectors;
		Rectangle layoutBounds;
		PointF center;
		float holeRadius, ringWidth;
		int levelCount;
		public InnerSunburst(ITreeMapContainer container) : base(container) {
			dataController = new SunburstDataController(this);
			centerLabel = new SunburstCenterLabel(this);
			label = new SunburstLabel(this);
			itemStyle = new SunburstItemStyle(this);
			colorizer = new SunburstPaletteColorizer();
			((IOwnedElement)colorizer).Owner = this;
		}
		public bool ShowCenterLabel {
			get { return centerLabel.Visible; }
			set { centerLabel.Visible = value; }
		}
		[XtraSerializableProperty, DefaultValue(SunburstHighlightMode.PathFromRoot)]
		public SunburstHighlightMode HighlightMode {
			get { return highlightMode; }
			set { SetValue(ref highlightMode, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty, DefaultValue(20)]
		public int HoleRadiusPercent {
			get { return holeRadiusPercent; }
			set { SetValue(ref holeRadiusPercent, Math.Max(0, Math.Min(100, value)), UpdateType.Layout); }
		}
		[XtraSerializableProperty, DefaultValue(0.0)]
		public double StartAngle {
			get { return startAngle; }
			set { SetValue(ref startAngle, value, UpdateType.Layout); }
		}
		[XtraSerializableProperty, DefaultValue(SunburstSweepDirection.Clockwise)]
		public SunburstSweepDirection SweepDirection {
			get { return sweepDirection; }
			set { SetValue(ref sweepDirection, value, UpdateType.Layout); }
		}
		public string LeafTextPattern {
			get { return label.TextPattern; }
			set { label.TextPattern = value; }
		}
		[XtraSerializableProperty, DefaultValue("{L}: {V}")]
		public string ToolTipLeafPattern {
			get { return toolTipLeafPattern; }
			set { SetValue(ref toolTipLeafPattern, value, UpdateType.Appearance); }
		}
		[XtraSerializableProperty(XtraSerializationVisibility.Content)]
		public ISunburstDataAdapter DataAdapter {
			get { return dataController.DataAdapter; }
			set { dataController.DataAdapter = value; }
		}
		[XtraSerializableProperty(XtraSerializationVisibility.Content)]
		public ISunburstColorizer Colorizer {
			get { return colorizer; }
			set {
				if(colorizer == value)
					return;
				ApplyPropertyChanging();
				if(colorizer is IOwnedElement)
					((IOwnedElement)colorizer).Owner = null;
				colorizer = value;
				if(colorizer is IOwnedElement)
					((IOwnedElement)colorizer).Owner = this;
				ProcessChanged(UpdateType.Appearance);
			}
		}
		[XtraSerializableProperty(XtraSerializationVisibility.Content)]
		public SunburstItemStyle ItemStyle { get { return itemStyle; } }
		public SunburstCenterLabel CenterLabel { get { return centerLabel; } }
		[XtraSerializableProperty(XtraSerializationVisibility.Content)]
		public SunburstLabel Label { get { return label; } }
		protected override IEnumerable<IHierarchicalItem> Items { get { return Roots(); } }
		protected override string ToolTipPattern { get { return toolTipLeafPattern; } }
		public override bool ShouldSerializeColorizer() {
			HierarchicalElement element = colorizer as HierarchicalElement;
			return colorizer != null && (element == null || colorizer.GetType() != typeof(SunburstPaletteColorizer) || element.ShouldSerialize());
		}
		public override void ResetColorizer() {
			Colorizer = new SunburstPaletteColorizer();
		}
		protected override void UpdateColorizerDefaults() {
			SunburstColorizerBase colorizerBase = colorizer as SunburstColorizerBase;
			if(colorizerBase != null)
				colorizerBase.UpdateDefaults();
		}
		protected override void OnChanged(UpdateType updateType) {
			base.OnChanged(updateType);
			ClearLayout();
		}
		List<ISunburstItem> Roots() {
			return dataController.Items == null ? new List<ISunburstItem>() : dataController.Items.OfType<ISunburstItem>().ToList();
		}
		static List<ISunburstItem> Children(ISunburstItem item) {
			return item.Children.OfType<ISunburstItem>().ToList();
		}
		static int Depth(List<ISunburstItem> items) {
			return items.Count == 0 ? 0 : 1 + items.Max(item => Depth(Children(item)));
		}
		void ClearLayout() {
			if(sectors != null)
				foreach(Sector sector in sectors)
					sector.Path.Dispose();
			sectors = null;
		}
		void EnsureLayout(Rectangle bounds) {
			if(sectors != null && bounds == layoutBounds)
				return;
			ClearLayout();
			layoutBounds = bounds;
			sectors = new List<Sector>();
			List<ISunburstItem> roots = Roots();
			levelCount = Depth(roots);
			if(MaxVisibleLevel > 0)
				levelCount = Math.Min(levelCount, MaxVisibleLevel);
			float radius = Math.Max(0, Math.Min(bounds.Width, bounds.Height) / 2f - 1);
			center = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
			holeRadius = radius * holeRadiusPercent / 100f;
			ringWidth = levelCount > 0 ? (radius - holeRadius) / levelCount : 0;
			int direction = sweepDirection == SunburstSweepDirection.Clockwise ? 1 : -1;
			if(radius > 0)
				AddSectors(roots, null, 0, (float)(-90 + direction * startAngle), 360 * direction, 0);
		}
		void AddSectors(List<ISunburstItem> items, Sector parent, int level, float start, float sweep, double parentTotal) {
			double divisor = Math.Max(parentTotal, items.Sum(item => Math.Max(0, item.Value)));
			if(level >= levelCount || divisor <= 0)
				return;
			for(int i = 0; i < items.Count; i++) {
				double value = Math.Max(0, items[i].Value);
				float itemSweep = (float)(sweep * value / divisor);
				if(value > 0) {
					Sector sector = new Sector { Item = items[i], Level = level, GroupIndex = parent == null ? i : parent.GroupIndex, Start = start, Sweep = itemSweep };
					sector.Color = GetColor(sector, i, items.Count);
					sector.Path = CreatePath(level, start, itemSweep);
					sectors.Add(sector);
					AddSectors(Children(items[i]), sector, level + 1, start, itemSweep, value);
				}
				start += itemSweep;
			}
		}
		Color GetColor(Sector sector, int index, int count) {
			SunburstItemGroupInfo group = new SunburstItemGroupInfo { GroupLevel = sector.Level, ItemIndex = index, ItemCount = count, GroupIndex = sector.GroupIndex, LevelCount = levelCount };
			Color color = colorizer == null ? Color.Empty : colorizer.GetItemColor(sector.Item, group);
			return color.IsEmpty ? Color.LightGray : color;
		}
		RectangleF Circle(float radius) {
			return new RectangleF(center.X - radius, center.Y - radius, 2 * radius, 2 * radius);
		}
		GraphicsPath CreatePath(int level, float start, float sweep) {
			float inner = holeRadius + level * ringWidth;
			RectangleF outerCircle = Circle(inner + ringWidth), innerCircle = Circle(inner);
			GraphicsPath path = new GraphicsPath();
			if(Math.Abs(sweep) >= 359.99f) {
				path.AddEllipse(outerCircle);
				if(inner > 0)
					path.AddEllipse(innerCircle);
			} else if(inner <= 0)
				path.AddPie(outerCircle.X, outerCircle.Y, outerCircle.Width, outerCircle.Height, start, sweep);
			else {
				path.AddArc(outerCircle, start, sweep);
				path.AddArc(innerCircle, start + sweep, -sweep);
				path.CloseFigure();
			}
			return path;
		}
		static double Normalize(double angle) {
			angle %= 360;
			return angle < 0 ? angle + 360 : angle;
		}
		Sector HitSector(Point point, out bool inHole) {
			EnsureLayout(ContentBounds(ClientRectangle));
			double dx = point.X - center.X, dy = point.Y - center.Y, radius = Math.Sqrt(dx * dx + dy * dy);
			inHole = radius < holeRadius;
			if(inHole || ringWidth <= 0)
				return null;
			int level = (int)((radius - holeRadius) / ringWidth);
			double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
			return sectors.FirstOrDefault(s => s.Level == level && (Math.Abs(s.Sweep) >= 359.99f || Normalize((angle - s.Start) * Math.Sign(s.Sweep)) < Math.Abs(s.Sweep)));
		}
		protected override IHierarchicalItem CalcHitItem(Point point) {
			bool inHole;
			Sector sector = HitSector(point, out inHole);
			return sector == null ? null : sector.Item;
		}
		public SunburstHitInfo CalcHitInfo(Point point) {
			bool inHole;
			Sector sector = HitSector(point, out inHole);
			return new SunburstHitInfo(point, sector == null ? null : sector.Item, inHole && centerLabel.Visible);
		}
		public List<ISunburstItem> GetItemPath(ISunburstItem item) {
			List<ISunburstItem> path = new List<ISunburstItem>();
			FindPath(Roots(), item, path);
			return path;
		}
		static bool FindPath(List<ISunburstItem> items, ISunburstItem target, List<ISunburstItem> path) {
			foreach(ISunburstItem item in items) {
				path.Add(item);
				if(item == target || FindPath(Children(item), target, path))
					return true;
				path.RemoveAt(path.Count - 1);
			}
			return false;
		}
		// Sectors in order, parents before children (the palette colorizer relies on it); off the hovered path colors fade toward the back color.
		protected override void DrawItems(GdiPlusRenderer renderer, Rectangle bounds, bool export) {
			EnsureLayout(bounds);
			ISunburstItem hotItem = HotItem as ISunburstItem;
			List<ISunburstItem> hotPath = !export && hotItem != null && highlightMode == SunburstHighlightMode.PathFromRoot ? GetItemPath(hotItem) : null;
			using(Pen pen = new Pen(itemStyle.BorderColor, itemStyle.BorderThickness))
				foreach(Sector sector in sectors) {
					Color color = sector.Color;
					if(hotPath != null && !hotPath.Contains(sector.Item))
						color = Color.FromArgb(color.A, (color.R + BackColor.R) / 2, (color.G + BackColor.G) / 2, (color.B + BackColor.B) / 2);
					renderer.FillPath(color, sector.Path);
					if(SelectedItemList.Contains(sector.Item))
						renderer.FillPath(sector.Path, HatchStyle.Percent25, Color.Transparent, Color.White);
					if(itemStyle.BorderThickness > 0)
						renderer.DrawPath(pen, sector.Path);
					DrawSectorLabel(renderer, sector);
				}
			DrawCenterLabel(renderer, hotItem);
		}
		// The label runs along the radius through the middle of the sector; it is left out where it does not fit the ring or the arc.
		void DrawSectorLabel(GdiPlusRenderer renderer, Sector sector) {
			string text = FormatPattern(label.TextPattern, sector.Item.Label, sector.Item.Value);
			if(text.Length == 0)
				return;
			SizeF size = TextMeasurer.MeasureString(text, labelFont.GdiPlusFont);
			float middle = holeRadius + (sector.Level + 0.5f) * ringWidth;
			if(size.Width > ringWidth - LabelPadding || size.Height > Math.Abs(sector.Sweep) * Math.PI / 180 * middle)
				return;
			float angle = sector.Start + sector.Sweep / 2;
			PointF point = new PointF(center.X + middle * (float)Math.Cos(angle * Math.PI / 180), center.Y + middle * (float)Math.Sin(angle * Math.PI / 180));
			RectangleF textBounds = new RectangleF(point.X - size.Width / 2, point.Y - size.Height / 2, size.Width, size.Height);
			renderer.DrawTextWithAngle(text, label.TextColor, Color.White, labelFont, textBounds, StringAlignment.Center, 2f, (float)Normalize(angle), Point.Round(center));
		}
		// The hole shows the hovered item ({L}, {V}) or, with none, the total; an empty pattern shows the total.
		void DrawCenterLabel(GdiPlusRenderer renderer, ISunburstItem hotItem) {
			if(!centerLabel.Visible || holeRadius < 1)
				return;
			renderer.FillEllipse(Rectangle.Round(Circle(holeRadius)), centerLabel.BackgroundColor);
			string pattern = string.IsNullOrEmpty(centerLabel.TextPattern) ? "{TV}" : centerLabel.TextPattern;
			string text = FormatPattern(pattern, hotItem == null ? null : hotItem.Label, hotItem == null ? TotalValue : hotItem.Value);
			float side = holeRadius * 1.4f;
			if(text.Length > 0)
				using(NativeFont font = new NativeFont(centerLabel.TextFont))
					renderer.DrawText(text, centerLabel.ForegroundColor, centerLabel.BackgroundColor, font, new RectangleF(center.X - side / 2, center.Y - side / 2, side, side),
						StringAlignment.Center, StringAlignment.Center, 1f);
		}
		public override void Dispose() {
			ClearLayout();
			labelFont.GdiPlusFont.Dispose();
			base.Dispose();
		}
	}
}
