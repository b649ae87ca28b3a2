// Stand-in for System.Management (WMI), which throws NotImplementedException for every query
// under Mono. It answers the WQL that the parts send (SELECT * or a property list FROM a class,
// with an optional WHERE Property = 'value' or number [AND ...]) from the machine description's "wmi":
// { "<namespace>": { "<Class>": [ { "Property": value, ... } ] } }, namespaces written as
// "root\\cimv2" (the default) or "root\\wmi". An instance's "__related": { "<Class>": [ ... ] }
// lists the instances GetRelated returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// "\\localhost\ROOT\WMI" and "root\\WMI" both become "root\wmi".
        /// </summary>
        internal static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return @"root\cimv2";
            }
            // A machine name in front, as in "\\server\root\cimv2", is stripped. A scope on any
            // other machine therefore answers from this same description, whereas the framework
            // connects to that machine.
            path = Regex.Replace(path.Replace('/', '\\'), @"^\\\\[^\\]+\\", "");
            return path.ToLowerInvariant();
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString) : base(queryString)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>
    /// The typed enumerator that foreach takes from the WMI collections, which, as the framework's,
    /// are not generic enumerables.
    /// </summary>
    public class WmiEnumerator<T> : IEnumerator
    {
        private readonly IEnumerator<T> _items;

        internal WmiEnumerator(IEnumerable<T> items)
        {
            _items = items.GetEnumerator();
        }

        public T Current
        {
            get { return _items.Current; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return _items.MoveNext();
        }

        public void Reset()
        {
            _items.Reset();
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly ManagementBaseObject _owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            _owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(propertyName, _owner[propertyName]); }
        }

        public WmiEnumerator<PropertyData> GetEnumerator()
        {
            // Only the properties written in the instance's description are listed. The framework
            // lists every property of the class, with null for those that have no value.
            return new WmiEnumerator<PropertyData>(_owner.Instance.Properties().Where(p => p.Name != "__related").Select(p => new PropertyData(p.Name, ManagementBaseObject.ToValue(p.Value))));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal readonly JObject Instance;

        internal ManagementBaseObject(JObject instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// A property the instance does not have throws, as for a property its class lacks.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                var property = Instance.Properties().FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    throw new ManagementException("Not found");
                }
                return ToValue(property.Value);
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }

        /// <summary>
        /// Text and booleans as they are, whole numbers as Int32 (Int64 when larger); a typed
        /// value is written { "UInt16": 11 } with the name of a System type. Arrays of numbers
        /// come as UInt16[] and of text as string[], the WMI array types the parts read.
        /// </summary>
        internal static object ToValue(JToken token)
        {
            if (token is JObject typed && typed.Count == 1)
            {
                var property = typed.Properties().First();
                return Convert.ChangeType(((JValue)property.Value).Value, Type.GetType("System." + property.Name), CultureInfo.InvariantCulture);
            }
            if (token.Type == JTokenType.Integer && (long)token >= int.MinValue && (long)token <= int.MaxValue)
            {
                return (int)token;
            }
            if (token is JArray array)
            {
                if (array.All(item => item.Type == JTokenType.Integer))
                {
                    return array.Select(item => (ushort)item).ToArray();
                }
                return array.Select(item => (string)item).ToArray();
            }
            return (token as JValue)?.Value;
        }

        /// <summary>
        /// Empty here, while the framework's Dispose releases the underlying WMI objects.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(JObject instance) : base(instance)
        {
        }

        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            var related = Instance["__related"]?[relatedClass] as JArray ?? new JArray();
            return new ManagementObjectCollection(related.OfType<JObject>().Select(i => new ManagementObject(i)).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count
        {
            get { return _objects.Count; }
        }

        public WmiEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return new WmiEnumerator<ManagementBaseObject>(_objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The instances of a class in a namespace of the machine description.
        /// </summary>
        internal static List<ManagementObject> Instances(string scope, string className)
        {
            var wmi = Machine.Load()["wmi"] as JObject ?? new JObject();
            var space = wmi.Properties().FirstOrDefault(p => ManagementScope.Normalize(p.Name) == ManagementScope.Normalize(scope))?.Value as JObject;
            var instances = space?.Properties().FirstOrDefault(p => string.Equals(p.Name, className, StringComparison.OrdinalIgnoreCase))?.Value as JArray;
            return (instances ?? new JArray()).OfType<JObject>().Select(i => new ManagementObject(i)).ToList();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Wql = new Regex(@"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Condition = new Regex(@"(?<prop>\w+)\s*=\s*('(?<value>(\\.|[^'])*)'|(?<value>-?\d+))", RegexOptions.IgnoreCase);
        private readonly string _scope;
        private readonly string _query;

        public ManagementObjectSearcher(string queryString) : this((string)null, queryString)
        {
        }

        public ManagementObjectSearcher(ObjectQuery query) : this((string)null, query.QueryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _scope = scope;
            _query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope.Path, query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            // The property list after SELECT is matched but never used. Every instance keeps all
            // of its described properties, whereas the framework returns only the selected ones
            // and throws "Not found" for the others.
            var match = Wql.Match(_query);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            var instances = ManagementObjectCollection.Instances(_scope, match.Groups["class"].Value);
            if (match.Groups["where"].Success)
            {
                // Only "Property = value" pieces are applied, each as a case-insensitive text
                // comparison, all combined as AND. OR, <>, LIKE and any other comparison are
                // skipped. For example, WHERE Name LIKE 'a%' filters nothing and returns every
                // instance.
                foreach (Match condition in Condition.Matches(match.Groups["where"].Value))
                {
                    var value = Regex.Unescape(condition.Groups["value"].Value);
                    instances = instances.Where(i => string.Equals(Convert.ToString(i.Instance.GetValue(condition.Groups["prop"].Value, StringComparison.OrdinalIgnoreCase), CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string _scope;
        private readonly string _className;

        /// <summary>
        /// A class name, or "namespace:class".
        /// </summary>
        public ManagementClass(string path) : base(new JObject())
        {
            var colon = path.LastIndexOf(':');
            _scope = colon < 0 ? null : path.Substring(0, colon);
            _className = path.Substring(colon + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(ManagementObjectCollection.Instances(_scope, _className));
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// A DMTF date such as "20260101120000.000000+060" (local time, then the offset in
        /// minutes from UTC) to local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            // Fields written as asterisks, which DMTF allows for unspecified parts, make
            // ParseExact throw a FormatException here. The framework's converter accepts them.
            var local = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return new DateTimeOffset(local, TimeSpan.FromMinutes(offset)).LocalDateTime;
        }
    }
}
