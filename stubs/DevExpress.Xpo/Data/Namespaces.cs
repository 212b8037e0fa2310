// Stand-in for namespaces of the data library and the ORM that the code imports without naming a type from them.
namespace DevExpress.Data.Utils {
    internal static class NamespaceMarker { }
}
namespace DevExpress.Data.Utils.ServiceModel {
    internal static class NamespaceMarker { }
}
namespace DevExpress.Xpo.Logger {
    internal static class NamespaceMarker { }
}
