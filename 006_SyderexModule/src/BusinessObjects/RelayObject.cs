using DevExpress.Xpo;
using System;

namespace Syderex.Module.BusinessObjects
{
    /// <summary>
    /// Class RelayObject
    /// </summary>
    [NonPersistent]
    public class RelayObject : XPCustomObject {


        private bool _IsActive;
        private Guid _Oid;

        public RelayObject(Session session) : base(session) { }



        /// <summary>
        /// Each new instance starts active with a fresh random key. Unlike SyderexObject, the key
        /// is set at construction, not on save.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            IsActive = true;
            Oid = Guid.NewGuid();
        }



        public bool IsActive {
            get {
                return _IsActive;
            }
            set {
                SetPropertyValue(nameof(IsActive), ref _IsActive, value);
            }
        }


        [Key(false)]
        public Guid Oid {
            get {
                return _Oid;
            }
            set {
                SetPropertyValue(nameof(Oid), ref _Oid, value);
            }
        }
    }
}
