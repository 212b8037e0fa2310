/*
 * Builds the spreadsheet control's bars and then trims them to a fixed whitelist held in a static
 * table keyed by bar type. CreateBarManager asks the control for its bars and passes them to
 * FillBarManager. FillBarManager numbers and names every item, hides the bars mapped to null and
 * strips unlisted command items from the rest. It then lays the kept bars out left to right on the
 * first dock row. The static constructor fills the table once, and it is only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.UI;

namespace DevExpress.ExpressApp.Office.Win {
    public static class SpreadsheetBarsCreator {
        static SpreadsheetBarsCreator() {
            // A listed bar type keeps only the command items whose ids are in its list. A null
            // entry hides that bar entirely, and a type missing from the table moves to the second
            // row but stays visible.
            BarItemsTypes = new Dictionary<Type, List<SpreadsheetCommandId>>();
            BarItemsTypes[typeof(CommonBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.FileUndo, SpreadsheetCommandId.FileRedo };
            BarItemsTypes[typeof(ClipboardBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.PasteSelection, SpreadsheetCommandId.CutSelection, SpreadsheetCommandId.CopySelection };
            BarItemsTypes[typeof(FontBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.FormatFontName, SpreadsheetCommandId.FormatFontSize, SpreadsheetCommandId.FormatFontBold, SpreadsheetCommandId.FormatFontItalic, SpreadsheetCommandId.FormatFontUnderline, SpreadsheetCommandId.FormatBordersCommandGroup, SpreadsheetCommandId.FormatFillColor, SpreadsheetCommandId.FormatFontColor };
            BarItemsTypes[typeof(AlignmentBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.FormatAlignmentLeft, SpreadsheetCommandId.FormatAlignmentCenter, SpreadsheetCommandId.FormatAlignmentRight, SpreadsheetCommandId.FormatDecreaseIndent, SpreadsheetCommandId.FormatIncreaseIndent, SpreadsheetCommandId.FormatWrapText, SpreadsheetCommandId.EditingMergeCellsCommandGroup };
            BarItemsTypes[typeof(NumberBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.FormatNumber, SpreadsheetCommandId.FormatNumberPercent, SpreadsheetCommandId.FormatNumberAccounting, SpreadsheetCommandId.FormatNumberIncreaseDecimal, SpreadsheetCommandId.FormatNumberDecreaseDecimal };
            BarItemsTypes[typeof(StylesBar)] = null;
            BarItemsTypes[typeof(CellsBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.FormatCommandGroup };
            BarItemsTypes[typeof(EditingBar)] = null;
            BarItemsTypes[typeof(TablesBar)] = null;
            BarItemsTypes[typeof(IllustrationsBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.InsertPicture };
            BarItemsTypes[typeof(ChartsBar)] = null;
            BarItemsTypes[typeof(LinksBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.InsertHyperlink };
            BarItemsTypes[typeof(SymbolsBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.InsertSymbol };
            BarItemsTypes[typeof(FunctionLibraryBar)] = null;
            BarItemsTypes[typeof(FormulaDefinedNamesBar)] = null;
            BarItemsTypes[typeof(FormulaAuditingBar)] = null;
            BarItemsTypes[typeof(FormulaCalculationBar)] = null;
            BarItemsTypes[typeof(SortAndFilterBar)] = new List<SpreadsheetCommandId>() { SpreadsheetCommandId.DataSortAscending, SpreadsheetCommandId.DataSortDescending };
            BarItemsTypes[typeof(DataToolsBar)] = null;
            BarItemsTypes[typeof(OutlineBar)] = null;
            BarItemsTypes[typeof(ChartsDesignTypeBar)] = null;
            BarItemsTypes[typeof(ChartsDesignDataBar)] = null;
            BarItemsTypes[typeof(ChartsDesignLocationBar)] = null;
            BarItemsTypes[typeof(ChartsLayoutAxesBar)] = null;
            BarItemsTypes[typeof(ChartsLayoutLabelsBar)] = null;
            BarItemsTypes[typeof(ChartsLayoutAnalysisBar)] = null;
            BarItemsTypes[typeof(ChartsFormatArrangeBar)] = null;
            BarItemsTypes[typeof(TablePropertiesBar)] = null;
            // Chained assignment yields null, so all five of these bar types are hidden.
            BarItemsTypes[typeof(TableToolsBar)] = BarItemsTypes[typeof(TableStyleOptionsBar)] = BarItemsTypes[typeof(PictureFormatArrangeBar)] = BarItemsTypes[typeof(DrawingFormatArrangeBar)] = BarItemsTypes[typeof(PivotTableAnalyzePivotTableBar)] = null;
            BarItemsTypes[typeof(PivotTableAnalyzeActiveFieldBar)] = null;
            BarItemsTypes[typeof(PivotTableAnalyzeGroupBar)] = null;
            BarItemsTypes[typeof(PivotTableAnalyzeDataBar)] = null;
            BarItemsTypes[typeof(PivotTableAnalyzeActionsBar)] = null;
            BarItemsTypes[typeof(PivotTableAnalyzeCalculationsBar)] = null;
            BarItemsTypes[typeof(PivotTableAnalyzeShowBar)] = null;
            BarItemsTypes[typeof(PivotTableDesignLayoutBar)] = null;
            BarItemsTypes[typeof(PivotTableDesignPivotTableStyleOptionsBar)] = null;
        }
        private static Dictionary<Type, List<SpreadsheetCommandId>> BarItemsTypes;
        public static BarManager CreateBarManager(SpreadsheetControl spreadsheetControl, SpreadsheetToolbarType toolbarType) {
            BarManager barManager = spreadsheetControl.CreateBars(toolbarType);
            return FillBarManager(barManager, BarItemsTypes);
        }
        private static BarManager FillBarManager(BarManager barManager, Dictionary<Type, List<SpreadsheetCommandId>> barItemsTypes) {
            // dockCol counts only bars that stay visible, giving them consecutive columns; itemId
            // runs across all bars, so ids stay unique within the manager.
            int dockCol = 0;
            int itemId = 0;
            foreach(Bar bar in barManager.Bars) {
                List<SpreadsheetCommandId> visibleItemTypes;
                bar.OptionsBar.DrawBorder = false;
                bar.BarName = bar.GetType().Name;
                foreach(BarItemLink itemLink in bar.ItemLinks) {
                    // The id is taken before the increment and the name after it, so the first
                    // item gets Id 0 and Name "Name1", and the second gets Id 1 and "Name2".
                    itemLink.Item.Id = itemId++;
                    itemLink.Item.Name = "Name" + itemId;
                }
                if(barItemsTypes.TryGetValue(bar.GetType(), out visibleItemTypes)) {
                    if(visibleItemTypes == null) {
                        bar.Visible = false;
                        // Hidden bars go to row 1 and consume no column, so the visible bars on
                        // row 0 stay contiguous.
                        bar.DockRow = 1;
                    }
                    else {
                        // Only links whose item is an ISpreadsheetCommandBarItem are filtered;
                        // other links stay. The query is materialized with ToList before removal,
                        // so ItemLinks is not changed while it is being enumerated.
                        List<BarItemLink> linksForRemove = bar.ItemLinks.Where(itemLink => itemLink.Item is ISpreadsheetCommandBarItem && !visibleItemTypes.Contains(((ISpreadsheetCommandBarItem)itemLink.Item).CommandId)).ToList();
                        foreach(BarItemLink itemLink in linksForRemove) {
                            bar.RemoveLink(itemLink);
                        }
                        // For example, if FontBar is the first kept bar enumerated, it gets column
                        // 0 and the next kept bar gets 1, whatever hidden bars came between.
                        bar.DockCol = dockCol++;
                        bar.DockRow = 0;
                    }
                }
                else bar.DockRow = 1;
                // Applies the DockRow and DockCol set above to the bar's docked position.
                bar.ApplyDockRowCol();
            }
            // Quick customization is turned off after trimming, so the bars offer no quick
            // customization menu for the trimmed items.
            barManager.AllowQuickCustomization = false;
            return barManager;
        }
    }
}
