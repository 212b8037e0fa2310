// Stand-in for the ORM's record of a persistent class (its type name and assembly) in the database.
using System.Linq;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    public class XPObjectType : XPBaseObject {
        int oid;
        string typeName, assemblyName;
        public XPObjectType(Session session) : base(session) { }
        [Key(true)]
        public int Oid { get { return oid; } set { SetPropertyValue(nameof(Oid), ref oid, value); } }
        [Persistent]
        public string TypeName { get { return typeName; } set { SetPropertyValue(nameof(TypeName), ref typeName, value); } }
        [Persistent]
        public string AssemblyName { get { return assemblyName; } set { SetPropertyValue(nameof(AssemblyName), ref assemblyName, value); } }
        // Adds a record for each class that has none yet, and commits them.
        internal static void CreateRecords(Session session, XPClassInfo[] classInfos) {
            var existing = session.GetObjects(session.GetClassInfo(typeof(XPObjectType)), null).Cast<XPObjectType>().Select(t => t.TypeName).ToList();
            foreach(XPClassInfo classInfo in classInfos.Where(c => !existing.Contains(c.FullName))) {
                session.Save(new XPObjectType(session) { TypeName = classInfo.FullName, AssemblyName = classInfo.AssemblyName });
            }
            var unitOfWork = session as UnitOfWork;
            if(unitOfWork != null) unitOfWork.CommitChanges();
        }
    }
}
