/*
 * Keeps named integer counters as persistent rows keyed by name and hands out values from them.
 * GetNextSitedValue returns the stored value and commits that value plus one. SetNextSitedValue
 * only ever raises the stored value. A missing row is created on first use and starts at 1.
 */
using System;
using DevExpress.Xpo;

namespace Syderex.Module.BusinessObjects {
    /// <summary>
    /// A named counter kept in the same data layer as the objects it numbers.
    /// </summary>
    public class Sequencer : XPCustomObject {
        private string _Name;
        private int _NextValue;

        public Sequencer(Session session) : base(session) { }

        [Key]
        public string Name {
            get {
                return _Name;
            }
            set {
                SetPropertyValue(nameof(Name), ref _Name, value);
            }
        }
        public int NextValue {
            get {
                return _NextValue;
            }
            set {
                SetPropertyValue(nameof(NextValue), ref _NextValue, value);
            }
        }

        /// <summary>
        /// Each call commits its own unit of work, so a number once handed out stays used even
        /// when the caller's save fails later.
        /// </summary>
        public static class XpoSiteId {
            public static int GetNextSitedValue(IDataLayer dataLayer, string sequenceName) {
                using (UnitOfWork uow = new UnitOfWork(dataLayer)) {
                    Sequencer sequencer = Find(uow, sequenceName);
                    // Example: a stored value of 5 returns 5 and commits 6. A new counter returns
                    // 1 and commits 2.
                    int value = sequencer.NextValue;
                    sequencer.NextValue = value + 1;
                    uow.CommitChanges();
                    return value;
                }
            }
            public static void SetNextSitedValue(IDataLayer dataLayer, string sequenceName, int value) {
                using (UnitOfWork uow = new UnitOfWork(dataLayer)) {
                    Sequencer sequencer = Find(uow, sequenceName);
                    // Example: a value of 10 against a stored 7 stores 11. Against a stored 12
                    // nothing changes and nothing is committed.
                    if (sequencer.NextValue <= value) {
                        sequencer.NextValue = value + 1;
                        uow.CommitChanges();
                    }
                }
            }
            private static Sequencer Find(UnitOfWork uow, string sequenceName) {
                Sequencer sequencer = uow.GetObjectByKey<Sequencer>(sequenceName);
                // A new row is saved only if the caller commits. When SetNextSitedValue skips its
                // commit, the row is discarded with the unit of work.
                if (sequencer == null) {
                    sequencer = new Sequencer(uow);
                    sequencer.Name = sequenceName;
                    sequencer.NextValue = 1;
                }
                return sequencer;
            }
        }
    }
}
