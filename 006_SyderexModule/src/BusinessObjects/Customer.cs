/*
 * A persistent customer record that holds only a name. It is listed under the Syderex navigation
 * item, and its setter goes through SetPropertyValue so XPO records changes.
 */
using System;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace Syderex.Module.BusinessObjects {
    /// <summary>
    /// The customer a ticket is weighed for.
    /// </summary>
    [DefaultClassOptions()]
    [NavigationItem("Syderex")]
    public class Customer : SyderexObject {
        private string _Name;

        public Customer(Session session) : base(session) { }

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
