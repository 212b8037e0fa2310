/*
 * Names two shapes for underlying data: a DataSet, or a list paired with a schema.
 */
namespace DevExpress.DashboardCommon.Native {
    public enum UnderlyingDataFormat {
        DataSet,
        ListAndSchema
    }
}
