/*
 * Three per-call queries about how item data is calculated and validated, answered as booleans.
 */
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface ICustomizeItemDataCalculationService {
        bool GetCalculateAllTotals(string dashboardId, string itemId);
        /// <summary>
        /// Receives the requested column names and a validity flag the caller has already computed,
        /// and returns a bool.
        /// </summary>
        bool ValidateUnderlyingDataColumns(string dashboardId, string itemId, string[] requested, bool valid);
        /// <summary>
        /// Takes no dashboard or item id, so its answer is not keyed per item.
        /// </summary>
        bool AllowUnlistedColumnsInItemData();
    }
}
