/*
 * Extends the base SQL data source XML serialization with dashboard-specific data: the component
 * name, the calculated fields and the data processing mode. Saving and loading both run the base
 * step first and then the same three extras in the same order. The controllers are fetched through
 * delegates on each call. The mode attribute is written only when it differs from the default.
 */
using System;
using DevExpress.DataAccess.Native.Sql;
using System.Xml.Linq;
using DevExpress.XtraReports.Native;
using DevExpress.DataAccess.Sql;

namespace DevExpress.DashboardCommon.Native {
    public class DashboardSqlDataSourceSerializer : SqlDataSourceSerializer {
        public const DataProcessingMode DefaultDataProcessingMode = DataProcessingMode.Server;
        const string xmlDataProcessingMode = "DataProcessingMode";
        public static void SaveDataProcessingMode(IDashboardDataSource dataSource, XElement element) {
            DataProcessingMode mode = dataSource.DataProcessingMode;
            // Skipping the default keeps the XML smaller, but on load a missing attribute leaves
            // the data source's mode untouched. A round trip of Server therefore relies on the
            // data source already holding that value.
            if(mode != DefaultDataProcessingMode)
                element.Add(new XAttribute(xmlDataProcessingMode, mode));
        }
        public static void LoadDataProcessingMode(IDashboardDataSource dataSource, XElement element) {
            string attrValue = XmlHelper.GetAttributeValue(element, xmlDataProcessingMode);
            if(attrValue != null)
                dataSource.DataProcessingMode = XmlHelper.EnumFromString<DataProcessingMode>(attrValue);
        }

        /// <summary>
        /// These delegates are invoked on every save and load instead of being resolved once, so
        /// each call uses whatever controller the delegate returns at that moment.
        /// </summary>
        readonly Func<DataSourceComponentNameController> getComponentNameController;
        readonly Func<CalculatedFieldsController> getCalculatedFieldsController;

        public DashboardSqlDataSourceSerializer(DashboardSqlDataSource sqlDataSource, Func<DataSourceComponentNameController> getComponentNameController, Func<CalculatedFieldsController> getCalculatedFieldsController)
            : base(sqlDataSource) {
            this.getCalculatedFieldsController = getCalculatedFieldsController;
            this.getComponentNameController = getComponentNameController;
        }
        public override XElement SaveToXml(IExtensionsProvider extensionProvider) {
            XElement objectXmlNode = base.SaveToXml(extensionProvider);
            getComponentNameController().SaveComponentNameToXml(objectXmlNode);
            getCalculatedFieldsController().SaveToXml(objectXmlNode);
            // The cast relies on SqlDataSource being the DashboardSqlDataSource passed to the
            // constructor; any other type makes it throw InvalidCastException.
            SaveDataProcessingMode((DashboardSqlDataSource)SqlDataSource, objectXmlNode);
            return objectXmlNode;
        }
        public override void LoadFromXml(XElement element, IExtensionsProvider extensionProvider) {
            base.LoadFromXml(element, extensionProvider);
            getComponentNameController().LoadComponentNameFromXml(element);
            getCalculatedFieldsController().LoadFromXml(element);
            LoadDataProcessingMode((DashboardSqlDataSource)SqlDataSource, element);
        }
    }
}
