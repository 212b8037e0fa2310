/*
 * A persistent product record that holds only a name. It is listed under the Syderex navigation
 * item, and its setter goes through SetPropertyValue so XPO records changes.
 */
using System;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace Syderex.Module.BusinessObjects {
    /// <summary>
    /// The product a ticket weighs.
    /// </summary>
    [DefaultClassOptions()]
    [NavigationItem("Syderex")]
    public class Product : SyderexObject {
        private string _Name;

        public Product(Session session) : base(session) { }

        public string Name {
            get {
                return _Name;
            }
            set {
                SetPropertyValue(nameof(Name), ref _Name, value);
            }
        }
    }
}
