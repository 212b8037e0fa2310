using System;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace Syderex.Module.BusinessObjects {
    /// <summary>
    /// A weighbridge scale. The scale service names a scale by this Oid; Tare and TareDate are
    /// copied onto a ticket when the scale is picked.
    /// </summary>
    [DefaultClassOptions()]
    [NavigationItem("Syderex")]
    public class ScaleDefinition : SyderexObject {
        private string _Name;
        private double _Tare;
        private DateTime _TareDate;

        public ScaleDefinition(Session session) : base(session) { }

        public string Name {
            get {
                return _Name;
            }
            set {
                SetPropertyValue(nameof(Name), ref _Name, value);
            }
        }
        public double Tare {
            get {
                return _Tare;
            }
            set {
                SetPropertyValue(nameof(Tare), ref _Tare, value);
            }
        }
        public DateTime TareDate {
            get {
                return _TareDate;
            }
            set {
                SetPropertyValue(nameof(TareDate), ref _TareDate, value);
            }
        }
    }
}
