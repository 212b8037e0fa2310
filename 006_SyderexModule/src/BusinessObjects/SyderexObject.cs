/*
 * Base class that stamps a creation time on each new object and a modification time on each later
 * save, and gives it a Guid key. The key is assigned on the first save in a non-nested session,
 * unless a value was already set. Being non-persistent, it holds no table of its own; derived
 * persistent classes take on these fields.
 */
using System;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace Syderex.Module.BusinessObjects {
    /// <summary>
    /// Class SyderexObject
    /// </summary>
    [NonPersistent]
    public class SyderexObject : XPCustomObject {
        private DateTime _Created;
        private DateTime _LastModified;
        private Guid oid = Guid.Empty;

        public SyderexObject(Session session) : base(session) { }



        /// <summary>
        /// Records the local time the object was built; an object loaded from the database keeps
        /// its stored value.
        /// </summary>
        public override void AfterConstruction() {
            this.Created = DateTime.Now;
        }

        protected override void OnSaving() {
            base.OnSaving();
            // Keys are assigned only on the outermost session's save of a new object, so a nested
            // unit of work does not generate one. A key already set is kept.
            if (!(Session is NestedUnitOfWork) && Session.IsNewObject(this)) {
                if (Object.Equals(oid, Guid.Empty)) oid = XpoDefault.NewGuid();
            }
            // Only objects already stored get a modification time, so a first save leaves
            // DateModified unset.
            if(!Session.IsNewObject(this)) this.DateModified = DateTime.Now;
        }

        [VisibleInListView(false), VisibleInDetailView(false)]
        public DateTime Created {
            get {
                return _Created;
            }
            set {
                SetPropertyValue(nameof(Created), ref _Created, value);
            }
        }

        [VisibleInListView(false), VisibleInDetailView(false)]
        public DateTime DateModified {
            get {
                return _LastModified;
            }
            set {
                SetPropertyValue(nameof(DateModified), ref _LastModified, value);
            }
        }
        [Browsable(false), Key(false), NonCloneable]
        public Guid Oid {
            get { return oid; }
            set { oid = value; }
        }
    }
}
