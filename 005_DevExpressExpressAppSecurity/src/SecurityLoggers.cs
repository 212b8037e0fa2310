/*
 * Provides security diagnostics through three types: a server permission request that carries an
 * XML logger, a logger that does nothing, and an XML logger that records nested elements.
 * XMLSecurityLogger keeps a cursor node. AddNode appends a child and moves the cursor into it,
 * AddAttribute writes onto the cursor, and ToParentLevel moves the cursor back up.
 * GetDiagnosticLog serializes everything under the root. Callers must pair each AddNode with a
 * ToParentLevel so that later nodes and attributes land at the intended depth.
 */
using DevExpress.ExpressApp.Security.Adapters;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace DevExpress.ExpressApp.Security {
    public class DebuggableServerPermissionRequest : ServerPermissionRequest {
        public XMLSecurityLogger SecurityLogger { get; set; }
        public DebuggableServerPermissionRequest(IObjectSpace objectSpace, Type objectType, string operation, string memberName, object targetObject) :
            base(objectType, GetAssociatedType(objectSpace, objectType), targetObject, memberName, operation, GetExpressionEvaluatorProvider(objectSpace)) {
            SecurityLogger = new XMLSecurityLogger(objectSpace);
        }
        /// <summary>
        /// Returns the type shown by the owning ObjectView only when the requested type is not
        /// assignable from it. For example, a request for Employee inside a view of Task yields
        /// Task, while a view of Employee or one of its subclasses yields null. The result is also
        /// null when the object space is not a BaseObjectSpace or its owner is not an ObjectView.
        /// </summary>
        private static Type GetAssociatedType(IObjectSpace objectSpace, Type type) {
            BaseObjectSpace baseObjectSpace = objectSpace as BaseObjectSpace;
            if(baseObjectSpace != null) {
                ObjectView view = baseObjectSpace.Owner as ObjectView;
                if(view != null) {
                    Type associatedType = view.ObjectTypeInfo != null ? view.ObjectTypeInfo.Type : null;
                    return associatedType != null && !type.IsAssignableFrom(associatedType) ? associatedType : null;
                }
            }
            return null;
        }
        private static ISecurityExpressionEvaluator GetExpressionEvaluatorProvider(IObjectSpace objectSpace) {
            return new SecurityExpressionEvaluator(objectSpace);
        }
    }
    public class EmptySecurityLogger : ISecurityLogger {
        /// <summary>
        /// A single shared instance is enough because the logger keeps no state and every member is
        /// a no-op.
        /// </summary>
        private static EmptySecurityLogger instance = new EmptySecurityLogger();
        public static EmptySecurityLogger Instance { get { return instance; } }
        public string GetDiagnosticLog() {
            return "EmptySecurityLogger";
        }
        public void ToParentLevel() { }
        public void AddAttribute(string name, string value) { }
        public void AddNode(string name) { }
        public void AddNode(string name, bool returnToParentLevel, params Tuple<string, string>[] attributes) { }
    }
    public class XMLSecurityLogger : ISecurityLogger {
        public XmlDocument Document { get; set; }
        /// <summary>
        /// rootNode stays fixed, and GetDiagnosticLog serializes from it. currentNode moves as
        /// nodes are added and is where new children and attributes go.
        /// </summary>
        XmlNode rootNode;
        XmlNode currentNode;
        public XMLSecurityLogger(IObjectSpace objectSpace) {
            var securityMode = GetSecurityMode(objectSpace);
            Document = new XmlDocument();
            // The root is created but not added to Document, so its ParentNode is null.
            rootNode = Document.CreateNode(XmlNodeType.Element, "Security", "");
            XmlAttribute attribute = Document.CreateAttribute("SecurityMode");
            attribute.Value = securityMode.ToString();
            rootNode.Attributes.Append(attribute);
            currentNode = rootNode;
        }
        static SecuritySystemMode GetSecurityMode(IObjectSpace objectSpace) {
            var facade = new AdapterFacade(IsGrantedAdapter.GetAllAdapterProviders());
            return facade.GetSecuritySystemMode(objectSpace);
        }
        public void AddNode(string name) {
            XmlNode node = Document.CreateNode(XmlNodeType.Element, name, "");
            currentNode.AppendChild(node);
            currentNode = node;
        }
        /// <summary>
        /// Attributes go onto the new node because AddNode has already moved the cursor there. When
        /// returnToParentLevel is true, the cursor steps back so the next AddNode creates a sibling
        /// rather than a child.
        /// </summary>
        public void AddNode(string name, bool returnToParentLevel, params Tuple<string, string>[] attributes) {
            AddNode(name);
            foreach(Tuple<string, string> attribute in attributes) {
                AddAttribute(attribute.Item1, attribute.Item2);
            }
            if(returnToParentLevel) {
                ToParentLevel();
            }
        }
        public void AddAttribute(string name, string value) {
            XmlAttribute attribute = Document.CreateAttribute(name);
            attribute.Value = value;
            currentNode.Attributes.Append(attribute);
        }
        /// <summary>
        /// Call this only after a matching AddNode: at the root, ParentNode is null, and the cursor
        /// would become null.
        /// </summary>
        public void ToParentLevel() {
            currentNode = currentNode.ParentNode;
        }
        public string GetDiagnosticLog() {
            return XmlNodeToString(rootNode);
        }
        /// <summary>
        /// A null node gives an empty string. Otherwise the output is indented by four spaces per
        /// level, with CRLF line breaks.
        /// </summary>
        static string XmlNodeToString(XmlNode xmlNode) {
            if(xmlNode == null) return "";
            StringBuilder sb = new StringBuilder();
            using(StringWriter sw = new StringWriter(sb)) {
                sw.NewLine = "\r\n";
                using(XmlTextWriter xtw = new XmlTextWriter(sw)) {
                    xtw.Formatting = Formatting.Indented;
                    xtw.Indentation = 4;
                    xmlNode.WriteTo(xtw);
                }
            }
            return sb.ToString();
        }
    }
}
