/*
 * Fluent helpers that register authentication providers on a mixed authentication object and
 * return that same object, so calls can be chained. Each provider is stored under its class name.
 */
using System;
namespace DevExpress.ExpressApp.Security {
    public static class MixedAuthenticationExtensions {
        public static IAuthenticationMixed AddAuthenticationStandardProvider(this IAuthenticationMixed authentication, Type userType) {
            // The key is the provider class name, so registering the same provider type twice
            // sends a duplicate key to the collection's Add, and the outcome depends on that
            // collection.
            authentication.AuthenticationProviders.Add(typeof(AuthenticationStandardProvider).Name, new AuthenticationStandardProvider(userType));
            return authentication;
        }
        public static IAuthenticationMixed AddAuthenticationActiveDirectoryProvider(this IAuthenticationMixed authentication, Type userType, ICanInitializeNewUser canInitializeNewUser) {
            // Both Active Directory overloads register under the same key, so only one Active
            // Directory provider can be added per object.
            authentication.AuthenticationProviders.Add(typeof(AuthenticationActiveDirectoryProvider).Name, new AuthenticationActiveDirectoryProvider(userType, canInitializeNewUser));
            return authentication;
        }
        public static IAuthenticationMixed AddAuthenticationActiveDirectoryProvider(this IAuthenticationMixed authentication, Type userType, ICanInitializeNewUser canInitializeNewUser, bool createUserAutomatically) {
            // Same as the overload above, but also passes createUserAutomatically to the
            // provider's constructor.
            authentication.AuthenticationProviders.Add(typeof(AuthenticationActiveDirectoryProvider).Name, new AuthenticationActiveDirectoryProvider(userType, canInitializeNewUser, createUserAutomatically));
            return authentication;
        }
        public static IAuthenticationMixed AddIdentityAuthenticationProvider(this IAuthenticationMixed authentication, Type userType) {
            authentication.AuthenticationProviders.Add(typeof(IdentityAuthenticationProvider).Name, new IdentityAuthenticationProvider(userType));
            return authentication;
        }
    }
}
