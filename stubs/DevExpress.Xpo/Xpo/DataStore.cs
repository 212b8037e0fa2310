// Stand-in for the ORM's data store and data layer: records in memory, kept in an XML file when a file is named.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB {
    public enum SortingDirection { Ascending, Descending }

    /// <summary>
    /// This stub's interface declares only AutoCreateOption, while the XPO IDataStore also declares
    /// SelectData, ModifyData and UpdateSchema, through which a data layer reads and writes.
    /// </summary>
    public interface IDataStore {
        AutoCreateOption AutoCreateOption { get; }
    }

    // One stored object: its class (full type name), its key, and its member values (references as keys,
    // many-to-many collections as lists of keys).
    public sealed class DataStoreRecord {
        public DataStoreRecord(string typeName, object key, IDictionary<string, object> values) {
            TypeName = typeName;
            Key = key;
            Values = new Dictionary<string, object>(values);
        }
        public string TypeName { get; private set; }
        public object Key { get; private set; }
        public IDictionary<string, object> Values { get; private set; }
    }

    /// <summary>
    /// In this stub, records live in per-type dictionaries reached through GetRecords, FindRecord,
    /// GetMaxKey and Commit. The XPO InMemoryDataStore instead serves data layers through the
    /// IDataStore calls SelectData, ModifyData and UpdateSchema.
    /// </summary>
    public class InMemoryDataStore : IDataStore {
        public const string XpoProviderTypeString = "InMemoryDataStore";
        static readonly Dictionary<string, InMemoryDataStore> fileStores = new Dictionary<string, InMemoryDataStore>(StringComparer.OrdinalIgnoreCase);
        readonly object syncRoot = new object();
        readonly Dictionary<string, Dictionary<object, DataStoreRecord>> tables = new Dictionary<string, Dictionary<object, DataStoreRecord>>();
        readonly string fileName;
        DateTime fileStamp;
        long fileLength = -1;

        public InMemoryDataStore() : this(AutoCreateOption.DatabaseAndSchema) { }
        public InMemoryDataStore(AutoCreateOption autoCreateOption) { AutoCreateOption = autoCreateOption; }
        InMemoryDataStore(string fileName, AutoCreateOption autoCreateOption) : this(autoCreateOption) {
            this.fileName = fileName;
            lock(syncRoot) RefreshFromFile();
        }
        // One store per file in a process, so every data layer on the file sees the same records. A store that may not
        // create its database (SchemaAlreadyExists, None) needs the file to be there.
        public static InMemoryDataStore ForFile(string fileName, AutoCreateOption autoCreateOption) {
            string fullPath = Path.GetFullPath(fileName);
            if((autoCreateOption == AutoCreateOption.SchemaAlreadyExists || autoCreateOption == AutoCreateOption.None) && !File.Exists(fullPath))
                throw new FileNotFoundException("The data file is not found, and the " + autoCreateOption + " option does not let it be created.", fullPath);
            lock(fileStores) {
                InMemoryDataStore result;
                if(!fileStores.TryGetValue(fullPath, out result)) {
                    result = new InMemoryDataStore(fullPath, autoCreateOption);
                    fileStores[fullPath] = result;
                }
                return result;
            }
        }
        public static string GetConnectionString(string fileName) {
            return "XpoProvider=" + XpoProviderTypeString + ";Data Source=" + fileName;
        }
        public AutoCreateOption AutoCreateOption { get; private set; }
        public string FileName { get { return fileName; } }

        public List<DataStoreRecord> GetRecords() {
            lock(syncRoot) {
                RefreshFromFile();
                return tables.Values.SelectMany(t => t.Values).ToList();
            }
        }
        public virtual List<DataStoreRecord> GetRecords(Func<string, bool> typeNameFilter) {
            lock(syncRoot) {
                RefreshFromFile();
                return tables.Where(t => typeNameFilter(t.Key)).SelectMany(t => t.Value.Values).ToList();
            }
        }
        public virtual DataStoreRecord FindRecord(string typeName, object key) {
            lock(syncRoot) {
                RefreshFromFile();
                Dictionary<object, DataStoreRecord> table;
                DataStoreRecord record;
                return key != null && tables.TryGetValue(typeName, out table) && table.TryGetValue(key, out record) ? record : null;
            }
        }
        public virtual ICollection<string> GetTypeNames() {
            lock(syncRoot) {
                RefreshFromFile();
                return tables.Keys.ToList();
            }
        }
        // Writes saved records and removes deleted ones in one step; with a file, writes the file.
        public virtual void Commit(IEnumerable<DataStoreRecord> saved, IEnumerable<KeyValuePair<string, object>> deleted) {
            lock(syncRoot) {
                RefreshFromFile();
                foreach(var item in deleted) {
                    Dictionary<object, DataStoreRecord> table;
                    if(tables.TryGetValue(item.Key, out table)) table.Remove(item.Value);
                }
                foreach(DataStoreRecord record in saved) {
                    Dictionary<object, DataStoreRecord> table;
                    if(!tables.TryGetValue(record.TypeName, out table)) {
                        table = new Dictionary<object, DataStoreRecord>();
                        tables[record.TypeName] = table;
                    }
                    table[record.Key] = record;
                }
                if(fileName != null) WriteFile();
            }
        }
        public virtual object GetMaxKey(Func<string, bool> typeNameFilter) {
            lock(syncRoot) {
                RefreshFromFile();
                object max = null;
                foreach(var table in tables.Where(t => typeNameFilter(t.Key))) {
                    foreach(object key in table.Value.Keys) {
                        if(max == null || Comparer<object>.Default.Compare(Convert.ToInt64(key, CultureInfo.InvariantCulture), Convert.ToInt64(max, CultureInfo.InvariantCulture)) > 0) max = key;
                    }
                }
                return max;
            }
        }

        void RefreshFromFile() {
            if(fileName == null) return;
            var info = new FileInfo(fileName);
            // A missing file (not yet written, or being replaced by another program) leaves the records as they are.
            if(!info.Exists) return;
            if(info.LastWriteTimeUtc == fileStamp && info.Length == fileLength) return;
            for(int attempt = 0; ; attempt++) {
                try {
                    XDocument document;
                    using(var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
                        document = XDocument.Load(stream);
                    }
                    ReadDocument(document);
                    info.Refresh();
                    fileStamp = info.LastWriteTimeUtc;
                    fileLength = info.Length;
                    return;
                }
                catch(Exception e) when((e is IOException || e is System.Xml.XmlException) && attempt < 10) {
                    Thread.Sleep(50);
                }
            }
        }
        void ReadDocument(XDocument document) {
            tables.Clear();
            foreach(XElement element in document.Root.Elements("Object")) {
                string typeName = (string)element.Attribute("Type");
                object key = ReadValue(element.Element("Key"));
                var values = new Dictionary<string, object>();
                foreach(XElement member in element.Elements("Member")) values[(string)member.Attribute("Name")] = ReadValue(member);
                Dictionary<object, DataStoreRecord> table;
                if(!tables.TryGetValue(typeName, out table)) {
                    table = new Dictionary<object, DataStoreRecord>();
                    tables[typeName] = table;
                }
                table[key] = new DataStoreRecord(typeName, key, values);
            }
        }
        void WriteFile() {
            var root = new XElement("XpoDataStore");
            foreach(var table in tables.OrderBy(t => t.Key, StringComparer.Ordinal)) {
                foreach(DataStoreRecord record in table.Value.Values) {
                    var element = new XElement("Object", new XAttribute("Type", record.TypeName), WriteValue(new XElement("Key"), record.Key));
                    foreach(var value in record.Values) element.Add(WriteValue(new XElement("Member", new XAttribute("Name", value.Key)), value.Value));
                    root.Add(element);
                }
            }
            string directory = Path.GetDirectoryName(fileName);
            if(!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            string temporary = fileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
            new XDocument(root).Save(temporary);
            // Replacing by rename keeps a reader in another program from seeing a half-written file.
            for(int attempt = 0; ; attempt++) {
                try {
                    if(File.Exists(fileName)) File.Replace(temporary, fileName, null);
                    else File.Move(temporary, fileName);
                    break;
                }
                catch(IOException) when(attempt < 10) {
                    Thread.Sleep(50);
                }
                catch(PlatformNotSupportedException) {
                    File.Copy(temporary, fileName, true);
                    File.Delete(temporary);
                    break;
                }
            }
            var info = new FileInfo(fileName);
            fileStamp = info.LastWriteTimeUtc;
            fileLength = info.Length;
        }

        static XElement WriteValue(XElement element, object value) {
            var culture = CultureInfo.InvariantCulture;
            if(value == null) {
                element.SetAttributeValue("Type", "Null");
                return element;
            }
            var list = value as System.Collections.IList;
            if(list != null && !(value is byte[])) {
                element.SetAttributeValue("Type", "List");
                foreach(object item in list) element.Add(WriteValue(new XElement("Item"), item));
                return element;
            }
            string typeName;
            string text;
            if(value is DateTime) { typeName = "DateTime"; text = ((DateTime)value).ToString("o", culture); }
            else if(value is byte[]) { typeName = "Bytes"; text = Convert.ToBase64String((byte[])value); }
            else if(value is TimeSpan) { typeName = "TimeSpan"; text = ((TimeSpan)value).ToString("c", culture); }
            else if(value is double) { typeName = "Double"; text = ((double)value).ToString("R", culture); }
            else if(value is float) { typeName = "Single"; text = ((float)value).ToString("R", culture); }
            else { typeName = value.GetType().Name; text = Convert.ToString(value, culture); }
            element.SetAttributeValue("Type", typeName);
            element.Value = text;
            return element;
        }
        static object ReadValue(XElement element) {
            if(element == null) return null;
            var culture = CultureInfo.InvariantCulture;
            string text = element.Value;
            switch((string)element.Attribute("Type")) {
                case "Null": return null;
                case "List": return element.Elements("Item").Select(ReadValue).ToList();
                case "String": return text;
                case "Boolean": return bool.Parse(text);
                case "Byte": return byte.Parse(text, culture);
                case "SByte": return sbyte.Parse(text, culture);
                case "Int16": return short.Parse(text, culture);
                case "UInt16": return ushort.Parse(text, culture);
                case "Int32": return int.Parse(text, culture);
                case "UInt32": return uint.Parse(text, culture);
                case "Int64": return long.Parse(text, culture);
                case "UInt64": return ulong.Parse(text, culture);
                case "Single": return float.Parse(text, culture);
                case "Double": return double.Parse(text, culture);
                case "Decimal": return decimal.Parse(text, culture);
                case "Char": return text.Length > 0 ? text[0] : '\0';
                case "DateTime": return DateTime.Parse(text, culture, DateTimeStyles.RoundtripKind);
                case "TimeSpan": return TimeSpan.Parse(text, culture);
                case "Guid": return Guid.Parse(text);
                case "Bytes": return Convert.FromBase64String(text);
                default: return text;
            }
        }
    }

    public static class DataStoreConnectionString {
        // "XpoProvider=InMemoryDataStore;Data Source=<path>": the file path, or null for a store kept only in memory.
        public static string GetFileName(string connectionString) {
            if(string.IsNullOrEmpty(connectionString)) return null;
            foreach(string part in connectionString.Split(';')) {
                int index = part.IndexOf('=');
                if(index < 0) continue;
                string name = part.Substring(0, index).Trim();
                if(string.Equals(name, "Data Source", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "DataSource", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(name, "File", StringComparison.OrdinalIgnoreCase)) {
                    string value = part.Substring(index + 1).Trim().Trim('"');
                    return value.Length == 0 ? null : value;
                }
            }
            return null;
        }
    }
}

namespace DevExpress.Xpo {
    public enum AutoCreateOption { DatabaseAndSchema, SchemaOnly, None, SchemaAlreadyExists }

    public interface IDataLayer : IDisposable {
        XPDictionary Dictionary { get; }
        IDataStore ConnectionProvider { get; }
        AutoCreateOption AutoCreateOption { get; }
    }

    public class SimpleDataLayer : IDataLayer {
        readonly IDisposable[] objectsToDispose;
        public SimpleDataLayer(IDataStore provider) : this(null, provider) { }
        public SimpleDataLayer(XPDictionary dictionary, IDataStore provider, params IDisposable[] objectsToDisposeOnDisconnect) {
            Dictionary = dictionary ?? XpoDefault.Dictionary;
            ConnectionProvider = provider ?? new InMemoryDataStore();
            objectsToDispose = objectsToDisposeOnDisconnect;
        }
        public XPDictionary Dictionary { get; private set; }
        public IDataStore ConnectionProvider { get; private set; }
        public AutoCreateOption AutoCreateOption { get { return ConnectionProvider.AutoCreateOption; } }
        internal InMemoryDataStore Store {
            get {
                var store = ConnectionProvider as InMemoryDataStore;
                if(store == null) throw new NotSupportedException("Only the in-memory data store is supported.");
                return store;
            }
        }
        public virtual void Dispose() {
            if(objectsToDispose != null) foreach(IDisposable item in objectsToDispose) if(item != null) item.Dispose();
        }
    }

    /// <summary>
    /// This stub adds nothing to SimpleDataLayer, whereas in XPO this class is the data layer meant
    /// to be shared by sessions on several threads.
    /// </summary>
    public class ThreadSafeDataLayer : SimpleDataLayer {
        public ThreadSafeDataLayer(IDataStore provider) : base(provider) { }
        public ThreadSafeDataLayer(XPDictionary dictionary, IDataStore provider, params IDisposable[] objectsToDisposeOnDisconnect)
            : base(dictionary, provider, objectsToDisposeOnDisconnect) { }
    }

    public static class XpoDefault {
        static XPDictionary dictionary;
        public static IDataLayer DataLayer { get; set; }
        public static Session Session { get; set; }
        public static string ConnectionString { get; set; }
        public static bool TrackPropertiesModifications { get; set; }
        public static XPDictionary Dictionary {
            get { return dictionary ?? (dictionary = new ReflectionDictionary()); }
            set { dictionary = value; }
        }
        public static Guid NewGuid() { return Guid.NewGuid(); }
        /// <summary>
        /// This stub ignores the XpoProvider part. A string with a Data Source, DataSource or File
        /// part opens that file as an in-memory store, and any other string gives a store kept only
        /// in memory. XPO instead picks the database provider that XpoProvider names.
        /// </summary>
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption defaultAutoCreateOption) {
            string fileName = DataStoreConnectionString.GetFileName(connectionString);
            return fileName == null ? new InMemoryDataStore(defaultAutoCreateOption) : InMemoryDataStore.ForFile(fileName, defaultAutoCreateOption);
        }
        /// <summary>
        /// The out array is always empty here, while XPO hands back the connection objects that the
        /// caller must dispose on disconnect.
        /// </summary>
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption defaultAutoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect) {
            objectsToDisposeOnDisconnect = new IDisposable[0];
            return GetConnectionProvider(connectionString, defaultAutoCreateOption);
        }
        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption defaultAutoCreateOption) {
            return GetDataLayer(connectionString, Dictionary, defaultAutoCreateOption);
        }
        public static IDataLayer GetDataLayer(string connectionString, XPDictionary dictionary, AutoCreateOption defaultAutoCreateOption) {
            return new SimpleDataLayer(dictionary, GetConnectionProvider(connectionString, defaultAutoCreateOption));
        }
        public static IDataLayer GetDataLayer(string connectionString, XPDictionary dictionary, AutoCreateOption defaultAutoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect) {
            objectsToDisposeOnDisconnect = new IDisposable[0];
            return GetDataLayer(connectionString, dictionary, defaultAutoCreateOption);
        }
        public static IDataLayer GetDataLayer(IDataStore provider) { return new SimpleDataLayer(provider); }
        public static IDataLayer GetDataLayer(XPDictionary dictionary, IDataStore provider) { return new SimpleDataLayer(dictionary, provider); }
        internal static IDataLayer GetDefaultDataLayer() {
            if(DataLayer == null) DataLayer = ConnectionString != null ? GetDataLayer(ConnectionString, AutoCreateOption.DatabaseAndSchema) : new SimpleDataLayer(new InMemoryDataStore());
            return DataLayer;
        }
    }
}
