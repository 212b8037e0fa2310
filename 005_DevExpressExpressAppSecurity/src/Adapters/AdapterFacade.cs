/*
 * Routes security questions about an object space to pluggable adapter providers. Providers are
 * registered once in a process-wide list. An AdapterFacade keeps its own copy of a provider set
 * and, for each object space, picks the first provider whose CanHandle accepts it. Most queries
 * look that provider up again on every call. Permission checks and real-object lookups instead go
 * through an adapter that is created on first use and cached by the provider's scope key, so
 * object spaces that share a key share one adapter. Where no provider claims a space, each method
 * falls back to the object space itself or to a neutral value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Security.Adapters {
    /// <summary>
    /// The adapter providers that the security system consults. Nothing is registered by default;
    /// a provider of a type already registered is not added again.
    /// </summary>
    public static class IsGrantedAdapter {
        /// <summary>
        /// Shared by every caller in the process; both methods lock on this list, so a registration
        /// and a read never interleave.
        /// </summary>
        private static readonly List<ISecurityAdapterProvider> adapterProviders = new List<ISecurityAdapterProvider>();
        public static void RegisterAdapterProviders(IEnumerable<ISecurityAdapterProvider> providers) {
            lock(adapterProviders) {
                // Duplicates are judged by exact runtime type, so a subclass of a registered
                // provider is still added; new providers keep their given order and go after those
                // already present.
                adapterProviders.AddRange(providers.Where(p => !adapterProviders.Any(a => a.GetType() == p.GetType())));
            }
        }
        public static IEnumerable<ISecurityAdapterProvider> GetAllAdapterProviders() {
            lock(adapterProviders) {
                // Returns a snapshot array, so callers can enumerate it outside the lock while
                // later registrations change the list.
                return adapterProviders.ToArray();
            }
        }
    }
    /// <summary>
    /// Asks the first provider that handles an object space, and the adapter it creates for that
    /// space's scope. Without such a provider every call passes through: the object and its space
    /// are the real ones, and nothing is cached.
    /// </summary>
    public class AdapterFacade : IAdapterFacade {
        private readonly List<ISecurityAdapterProvider> providers;
        /// <summary>
        /// Adapters keyed by scope key; an entry is added in GetAdapter, and this dictionary is
        /// handed to a lifetime manager together with that key.
        /// </summary>
        private readonly Dictionary<int, ISecurityAdapter> adapters = new Dictionary<int, ISecurityAdapter>();
        public AdapterFacade(IEnumerable<ISecurityAdapterProvider> providers) {
            // Copies the given providers, so later changes to the source sequence don't affect
            // this facade; null means no providers.
            this.providers = providers != null ? providers.ToList() : new List<ISecurityAdapterProvider>();
        }
        private ISecurityAdapterProvider FindProvider(IObjectSpace objectSpace) {
            // Order decides: when several providers accept the space, the earliest in the list
            // wins, and a null space never matches.
            return objectSpace == null ? null : providers.FirstOrDefault(p => p.CanHandle(objectSpace));
        }
        private ISecurityAdapter GetAdapter(IObjectSpace objectSpace) {
            ISecurityAdapterProvider provider = FindProvider(objectSpace);
            if(provider == null) {
                return null;
            }
            // Spaces that the provider maps to the same key get the same adapter; for example, two
            // spaces keyed 7 share one adapter, and a space keyed 8 gets a second.
            int scopeKey = provider.GetScopeKey(objectSpace);
            ISecurityAdapter adapter;
            if(!adapters.TryGetValue(scopeKey, out adapter)) {
                adapter = provider.CreateSecurityAdapter();
                adapters.Add(scopeKey, adapter);
                // Started only when a new adapter is added, with the object space that caused it,
                // its key and this dictionary.
                new SecurityAdapterDictionaryEntryLifetimeManager(objectSpace, scopeKey, adapters).Start();
            }
            return adapter;
        }
        /// <summary>
        /// A permission request on an object space that a provider handles goes to the adapter of
        /// that space's scope; handled tells whether the adapter answered it.
        /// </summary>
        public bool IsGranted(IRequestSecurity requestSecurity, IPermissionRequest permissionRequest, out bool handled) {
            var request = permissionRequest as PermissionRequest;
            // Only PermissionRequest instances reach an adapter; any other request type gets false
            // with handled false.
            ISecurityAdapter adapter = request != null ? GetAdapter(request.ObjectSpace) : null;
            handled = false;
            // A false result alone doesn't mean denied: callers must read handled to tell an
            // answer from a pass-through.
            return adapter != null && adapter.IsGranted(requestSecurity, request.ObjectSpace, request.ObjectType, request.TargetObject, request.MemberName, request.Operation, out handled);
        }
        public bool CanHandle(IObjectSpace objectSpace) {
            return FindProvider(objectSpace) != null;
        }
        public int GetScopeKey(IObjectSpace objectSpace) {
            ISecurityAdapterProvider provider = FindProvider(objectSpace);
            // Without a provider the key falls back to the space's own hash code, or 0 for a null
            // space.
            return provider != null ? provider.GetScopeKey(objectSpace) : (objectSpace != null ? objectSpace.GetHashCode() : 0);
        }
        public object GetUnitOfWork(IObjectSpace objectSpace) {
            var provider = FindProvider(objectSpace) as IUnitOfWorkProvider;
            return provider != null ? provider.GetUnitOfWork(objectSpace) : null;
        }
        public object GetPermissionsProvider(IObjectSpace objectSpace, Type providerType, object providerId) {
            var provider = FindProvider(objectSpace) as IUpdatePermissionsProvider;
            if(provider != null) {
                return provider.GetUpdatedPermissionsProvider(objectSpace, providerType, providerId);
            }
            // The fallback loads the provider object by key from the space itself; a null space or
            // a null id gives null.
            return objectSpace != null && providerId != null ? objectSpace.GetObjectByKey(providerType, providerId) : null;
        }
        public IObjectSpace GetRealObjectSpace(IObjectSpace objectSpace) {
            // This call may create and cache an adapter as a side effect; an adapter that doesn't
            // implement IRealObjectProvider leaves the space unchanged.
            var realObjectProvider = GetAdapter(objectSpace) as IRealObjectProvider;
            return realObjectProvider != null ? realObjectProvider.GetRealObjectSpace(objectSpace) : objectSpace;
        }
        public object GetRealObject(object targetObject, IObjectSpace objectSpace, out IObjectSpace realObjectSpace) {
            var realObjectProvider = GetAdapter(objectSpace) as IRealObjectProvider;
            if(realObjectProvider == null) {
                realObjectSpace = objectSpace;
                return targetObject;
            }
            // The real space is resolved first because the real object is then looked up in it.
            realObjectSpace = realObjectProvider.GetRealObjectSpace(objectSpace);
            return realObjectProvider.GetRealObject(targetObject, realObjectSpace);
        }
        public void PrefetchPermissionsProvider(object permissionsProvider) {
            // Unlike the object-space queries, every provider that supports prefetching and
            // accepts the object is called, not just the first one.
            foreach(ISupportPrefetchPermissionsProvider provider in providers.OfType<ISupportPrefetchPermissionsProvider>()) {
                if(provider.CanHandle(permissionsProvider)) {
                    provider.PrefetchPermissionsProvider(permissionsProvider);
                }
            }
        }
        public bool IsDeletedObject(IObjectSpace objectSpace, Type type, object targetObject) {
            // The checker is chosen by the target object, not by the space; only when none accepts
            // the object does the space decide, giving false for a null space or a null object.
            ICheckIsDeletedObject checker = providers.OfType<ICheckIsDeletedObject>().FirstOrDefault(p => p.CanHandle(targetObject));
            if(checker != null) {
                return checker.IsDeletedObject(targetObject);
            }
            return objectSpace != null && targetObject != null && objectSpace.IsDeletedObject(targetObject);
        }
        public bool TryGetIsGrantedCache(object targetObject, string memberName, out bool resultIsGranted) {
            foreach(IMemberPermissionProvider provider in providers.OfType<IMemberPermissionProvider>()) {
                // The first provider that reports a cached entry supplies the answer, and later
                // providers are not asked.
                if(provider.TryGetIsGrantedCache(targetObject, memberName, out resultIsGranted)) {
                    return true;
                }
            }
            // With no cache hit the out value is false, but callers should ignore it because the
            // method returns false.
            resultIsGranted = false;
            return false;
        }
        /// <summary>
        /// The mode reported by the provider that handles the space, when it supports diagnostics.
        /// </summary>
        public SecuritySystemMode GetSecuritySystemMode(IObjectSpace objectSpace) {
            var diagnostic = FindProvider(objectSpace) as ISupportDiagnostic;
            return diagnostic != null ? diagnostic.GetSecuritySystemMode(objectSpace) : SecuritySystemMode.Undefined;
        }
    }
}
