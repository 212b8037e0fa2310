/*
 * Writes XPObjectType records for the persistent classes in a data layer's dictionary, using a
 * short-lived session. The connection-string overload builds a temporary data layer over the XPO
 * type dictionary. It opens that layer with SchemaAlreadyExists, which tells XPO not to create
 * missing schema. It then delegates to the first overload and disposes the layer afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Security.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
namespace DevExpress.ExpressApp.Security.ClientServer {
    public static class SecuredSerializableObjectLayerHelper {
        public static void CreateObjectTypeRecords(IDataLayer dataLayer) {
            using(Session session = new Session(dataLayer)) {
                Console.WriteLine("Creating XPObjectType records...");
                List<XPClassInfo> persistentClassInfos = new List<XPClassInfo>();
                foreach(XPClassInfo classInfo in dataLayer.Dictionary.Classes) {
                    // Non-persistent classes have no table, so they get no type record.
                    if(classInfo.IsPersistent) {
                        persistentClassInfos.Add(classInfo);
                    }
                }
                // All records are created in a single call with the collected array.
                session.CreateObjectTypeRecords(persistentClassInfos.ToArray());
            }
        }
        public static void CreateObjectTypeRecords(String connectionString) {
            using(IDataLayer dataLayer = XpoDefault.GetDataLayer(connectionString, XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary, AutoCreateOption.SchemaAlreadyExists)) {
                CreateObjectTypeRecords(dataLayer);
            }
        }
    }
}
