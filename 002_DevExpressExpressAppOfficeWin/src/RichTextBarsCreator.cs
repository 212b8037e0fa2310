/*
 * Builds the rich-edit toolbar for a control: the control's CreateBars produces its bars, then a
 * fixed table decides which bars stay and which items they keep. Bars mapped to an item list are
 * trimmed to those item types and laid out left to right on dock row 0. Bars mapped to null are
 * hidden on row 1, and bars absent from the table keep their items but also move to row 1. Every
 * bar item gets a sequential Id and name, and quick customization is turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils.Commands;
using DevExpress.XtraBars;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.UI;

namespace DevExpress.ExpressApp.Office.Win {
	public static class RichTextBarsCreator {
		/// <summary>
		/// Keys are matched against a bar's exact runtime type; a null value hides the bar, and a
		/// list names the only item types the bar keeps, also matched by exact type.
		/// </summary>
		static Dictionary<Type, List<Type>> BarItemsTypes = new Dictionary<Type, List<Type>>();
		static RichTextBarsCreator() {
			BarItemsTypes[typeof(CommonBar)] = new List<Type>() { typeof(UndoItem), typeof(RedoItem) };
			BarItemsTypes[typeof(FileInfoBar)] = null;
			BarItemsTypes[typeof(ClipboardBar)] = new List<Type>() { typeof(PasteItem), typeof(CutItem), typeof(CopyItem) };
			BarItemsTypes[typeof(FontBar)] = new List<Type>() { typeof(ChangeFontNameItem),typeof(ChangeFontSizeItem), typeof(ToggleFontBoldItem),
				typeof(ToggleFontItalicItem),typeof(ToggleFontUnderlineItem), typeof(ChangeFontColorItem), typeof(ChangeFontHighlightColorItem),
				typeof(ClearFormattingItem), typeof(ShowFontFormItem)};
			BarItemsTypes[typeof(ParagraphBar)] = new List<Type>() { typeof(ToggleBulletedListItem), typeof(ToggleNumberingListItem),
				typeof(DecreaseIndentItem), typeof(IncreaseIndentItem), typeof(ToggleParagraphAlignmentLeftItem), typeof(ToggleParagraphAlignmentCenterItem),
				typeof(ToggleParagraphAlignmentRightItem),typeof(ToggleParagraphAlignmentJustifyItem), typeof(ShowParagraphFormItem)};
			BarItemsTypes[typeof(StylesBar)] = null;
			BarItemsTypes[typeof(EditingBar)] = null;
			BarItemsTypes[typeof(PagesBar)] = null;
			BarItemsTypes[typeof(TablesBar)] = new List<Type>() { typeof(InsertTableItem) };
			BarItemsTypes[typeof(IllustrationsBar)] = new List<Type>() { typeof(InsertPictureItem), typeof(InsertFloatingPictureItem) };
			BarItemsTypes[typeof(LinksBar)] = new List<Type>() { typeof(InsertHyperlinkItem) };
			BarItemsTypes[typeof(HeaderFooterBar)] = null;
			BarItemsTypes[typeof(TextBar)] = null;
			BarItemsTypes[typeof(SymbolsBar)] = null;
			BarItemsTypes[typeof(TableStyleOptionsBar)] = null;
			BarItemsTypes[typeof(TableStylesBar)] = null;
			BarItemsTypes[typeof(TableDrawBordersBar)] = null;
			BarItemsTypes[typeof(TableTableBar)] = null;
			BarItemsTypes[typeof(TableRowsAndColumnsBar)] = null;
			BarItemsTypes[typeof(TableMergeBar)] = null;
			BarItemsTypes[typeof(TableCellSizeBar)] = null;
			BarItemsTypes[typeof(TableAlignmentBar)] = null;
			BarItemsTypes[typeof(FloatingPictureShapeStylesBar)] = null;
			BarItemsTypes[typeof(FloatingPictureArrangeBar)] = null;
		}
		public static BarManager CreateBarManager(RichEditControl richEditControl, RichEditToolbarType richEditToolbarType) {
			BarManager barManager = SVGIconsRemover.Execute(() => richEditControl.CreateBars(richEditToolbarType));
			return FillBarManager(barManager, BarItemsTypes);
		}
		static BarManager FillBarManager(BarManager barManager, Dictionary<Type, List<Type>> barItemsTypes) {
			int colCount = 0;
			int itemId = 0;
			foreach(Bar bar in barManager.Bars) {
				bar.BarName = bar.GetType().Name;
				foreach(BarItemLink itemLink in bar.ItemLinks) {
					// Ids and names run across all bars: the first item gets Id 0 and name Name1,
					// the next Id 1 and Name2, because itemId is incremented before the name is
					// built.
					itemLink.Item.Id = itemId++;
					itemLink.Item.Name = "Name" + itemId;
				}
				List<Type> visibleItemTypes;
				if(barItemsTypes.TryGetValue(bar.GetType(), out visibleItemTypes)) {
					if(visibleItemTypes == null) {
						bar.Visible = false;
						bar.DockRow = 1;
					}
					else {
						// The links to drop are copied into a list first, because removing links
						// while enumerating ItemLinks would change the collection during the loop.
						var itemsForRemove = bar.ItemLinks.Where(l => !visibleItemTypes.Contains(l.Item.GetType())).ToList();
						foreach(var item in itemsForRemove) {
							bar.RemoveLink(item);
						}
						// Only kept bars advance colCount, so if the first three kept bars arrive
						// as CommonBar, ClipboardBar and FontBar, they take DockCol 0, 1 and 2 on
						// row 0.
						bar.DockCol = colCount++;
						bar.DockRow = 0;
					}
				}
				else {
					bar.DockRow = 1;
				}
				bar.ApplyDockRowCol();
			}
			barManager.AllowQuickCustomization = false;
			return barManager;
		}
	}
}
