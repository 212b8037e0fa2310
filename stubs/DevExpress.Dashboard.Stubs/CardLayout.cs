// Stand-in for the card layout model: rows of data, indicator and sparkline elements that a card template produces.
using System.Collections.Generic;

namespace DevExpress.DashboardCommon {
	public enum CardLayoutTemplateType { Lightweight, Stretched }
	public enum CardRowDataElementType { Title, Subtitle, ActualValue, TargetValue, AbsoluteVariation, PercentVariation, PercentOfTarget }
	public enum CardHorizontalAlignment { Left, Center, Right }
	public enum CardVerticalAlignment { Top, Center, Bottom }
	public enum CardPredefinedColor { Accent, Accent2, Subordinate }

	public static class CardRowDataElementTypeExtensions {
		public static bool IsDeltaVariation(this CardRowDataElementType type) {
			return type == CardRowDataElementType.AbsoluteVariation || type == CardRowDataElementType.PercentVariation || type == CardRowDataElementType.PercentOfTarget;
		}
	}
	public class CardLayout {
		public List<CardRowBase> Rows { get; } = new List<CardRowBase>();
	}
	public abstract class CardRowBase {
		public CardVerticalAlignment VerticalAlignment { get; set; }
	}
	public class CardRow : CardRowBase {
		// The gap in pixels between neighbouring elements of the row.
		public int Indent { get; set; } = 5;
		public List<CardRowElement> Elements { get; } = new List<CardRowElement>();
	}
	public class CardSparklineRow : CardRowBase {
		public int Height { get; set; } = 30;
	}
	public abstract class CardRowElement {
		public CardHorizontalAlignment HorizontalAlignment { get; set; }
	}
	public class CardRowDataElement : CardRowElement {
		public CardRowDataElementType ValueType { get; set; }
		public int DimensionIndex { get; set; }
		public int FontSize { get; set; }
		public CardPredefinedColor PredefinedForeColor { get; set; }
	}
	public class CardRowIndicatorElement : CardRowElement {
		public int Size { get; set; } = 16;
	}
}
