/*
 * Records a nested diagnostic log of nodes with string attributes, steps back to a parent level,
 * and returns the log text.
 */
using System;

namespace DevExpress.ExpressApp.Security {
    public interface ISecurityLogger {
        void AddNode(string name);
        void AddNode(string name, bool needReturnToParentLevel, params Tuple<string, string>[] attributes);
        void AddAttribute(string name, string value);
        void ToParentLevel();
        string GetDiagnosticLog();
    }
}
