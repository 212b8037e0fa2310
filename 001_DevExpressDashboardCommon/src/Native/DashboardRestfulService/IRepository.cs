/*
 * An internal disposable keyed store. Get takes a factory delegate along with the key and returns
 * an IHolder, and MarkAsOutdated flags a single key.
 */
using System;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    interface IRepository<TKey, TItem> : IDisposable {
        IHolder<TItem> Get(TKey key, Func<TItem> itemFactory);
        void MarkAsOutdated(TKey key);
    }
}
