/*
 * Caches middle-tier security objects under the pair of type string and key string, so a client
 * can look up the permission data of an object it loaded earlier. Add and AddRange overwrite any
 * entry with the same pair, Find returns null when the pair is absent, and GetObjects returns a
 * snapshot array of all entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public class MiddleTierSecurityObjectsCache {
        /// <summary>
        /// Tuple keys compare by value, so two separately built pairs with equal strings reach the
        /// same entry.
        /// </summary>
        private Dictionary<Tuple<string, string>, MiddleTierSecurityObject> securityObjectsDictionary;

        public MiddleTierSecurityObjectsCache() {
            securityObjectsDictionary = new Dictionary<Tuple<string, string>, MiddleTierSecurityObject>();
        }

        public MiddleTierSecurityObject Find(string stringType, string objectKey) {
            MiddleTierSecurityObject result;
            Tuple<string, string> key = GetKey(stringType, objectKey);
            securityObjectsDictionary.TryGetValue(key, out result);
            return result;
        }
        public IEnumerable<MiddleTierSecurityObject> GetObjects() {
            return securityObjectsDictionary.Values.ToArray();
        }
        public void Add(MiddleTierSecurityObject securityObject) {
            Tuple<string, string> key = GetKey(securityObject.StringType, securityObject.StringKey);
            securityObjectsDictionary[key] = securityObject;
        }
        public void AddRange(IEnumerable<MiddleTierSecurityObject> securityObjects) {
            foreach(var securityObject in securityObjects) {
                Add(securityObject);
            }
        }
        private static Tuple<string, string> GetKey(string stringType, string objectKey) {
            return Tuple.Create(stringType, objectKey);
        }
    }
}
