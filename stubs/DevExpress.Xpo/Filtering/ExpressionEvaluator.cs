// Stand-in for the criteria language's evaluator over objects (property paths by reflection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering.Exceptions {
    [Serializable]
    public class InvalidPropertyPathException : Exception {
        public InvalidPropertyPathException(string message) : base(message) { }
    }
}

namespace DevExpress.Data.Filtering.Helpers {
    using DevExpress.Data.Filtering.Exceptions;

    public static class EvaluatorProperty {
        public static bool GetIsThisProperty(string propertyName) {
            return string.IsNullOrEmpty(propertyName) || propertyName == "This" || propertyName == "this";
        }
    }

    public class ExpressionEvaluator : IClientCriteriaVisitor<object> {
        readonly CriteriaOperator criteria;
        readonly List<object> contexts = new List<object>();
        public ExpressionEvaluator(CriteriaOperator criteria) : this(criteria, false) { }
        public ExpressionEvaluator(CriteriaOperator criteria, bool caseSensitive) {
            this.criteria = criteria;
            CaseSensitive = caseSensitive;
        }
        /// <summary>
        /// The PropertyDescriptorCollection is ignored in this stub, and property names are read by
        /// reflection through MemberReader. The library's evaluator, by contrast, resolves property
        /// names through the descriptors it is given.
        /// </summary>
        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria) : this(criteria) { }
        /// <summary>
        /// Here too the descriptors are dropped, and only the parsed criteria is kept.
        /// </summary>
        public ExpressionEvaluator(PropertyDescriptorCollection properties, string criteria) : this(CriteriaOperator.Parse(criteria)) { }
        /// <summary>
        /// In this stub the flag only decides how member names are matched in MemberReader. String
        /// equality and ordering stay ordinal and case-sensitive, while StartsWith, EndsWith,
        /// Contains and Like ignore case whatever the flag says. In the library the flag governs
        /// the case-sensitivity of these string comparisons.
        /// </summary>
        public bool CaseSensitive { get; set; }
        public CriteriaOperator Criteria { get { return criteria; } }

        public object Evaluate(object theObject) {
            if(ReferenceEquals(criteria, null)) return null;
            contexts.Clear();
            contexts.Add(theObject);
            try { return Process(criteria); }
            finally { contexts.Clear(); }
        }
        public bool Fit(object theObject) {
            if(ReferenceEquals(criteria, null)) return true;
            return IsTrue(Evaluate(theObject));
        }
        public object[] Filter(IEnumerable objects) {
            return objects.Cast<object>().Where(Fit).ToArray();
        }

        object Process(CriteriaOperator operand) {
            return ReferenceEquals(operand, null) ? null : operand.Accept(this);
        }
        static bool IsTrue(object value) {
            return value is bool && (bool)value;
        }

        public object Visit(BetweenOperator theOperator) {
            object value = Process(theOperator.TestExpression);
            object begin = Process(theOperator.BeginExpression);
            object end = Process(theOperator.EndExpression);
            if(value == null || begin == null || end == null) return false;
            return CompareValues(value, begin) >= 0 && CompareValues(value, end) <= 0;
        }
        public object Visit(BinaryOperator theOperator) {
            object left = Process(theOperator.LeftOperand);
            object right = Process(theOperator.RightOperand);
            switch(theOperator.OperatorType) {
                case BinaryOperatorType.Equal: return ValuesEqual(left, right);
                case BinaryOperatorType.NotEqual: return !ValuesEqual(left, right);
                case BinaryOperatorType.Greater: return left != null && right != null && CompareValues(left, right) > 0;
                case BinaryOperatorType.Less: return left != null && right != null && CompareValues(left, right) < 0;
                case BinaryOperatorType.GreaterOrEqual: return left != null && right != null && CompareValues(left, right) >= 0;
                case BinaryOperatorType.LessOrEqual: return left != null && right != null && CompareValues(left, right) <= 0;
                case BinaryOperatorType.Like: return Like(left, right);
                default: return Arithmetic(theOperator.OperatorType, left, right);
            }
        }
        public object Visit(UnaryOperator theOperator) {
            object value = Process(theOperator.Operand);
            switch(theOperator.OperatorType) {
                case UnaryOperatorType.Not: return value == null ? (object)null : !IsTrue(value);
                case UnaryOperatorType.IsNull: return value == null || value is DBNull;
                case UnaryOperatorType.Plus: return value;
                case UnaryOperatorType.Minus: return value == null ? null : Arithmetic(BinaryOperatorType.Minus, 0, value);
                default: return value == null ? (object)null : ~Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
        }
        public object Visit(InOperator theOperator) {
            object value = Process(theOperator.LeftOperand);
            foreach(var operand in theOperator.Operands) {
                if(ValuesEqual(value, Process(operand))) return true;
            }
            return false;
        }
        public object Visit(GroupOperator theOperator) {
            bool isAnd = theOperator.OperatorType == GroupOperatorType.And;
            foreach(var operand in theOperator.Operands) {
                bool value = IsTrue(Process(operand));
                if(isAnd && !value) return false;
                if(!isAnd && value) return true;
            }
            return isAnd;
        }
        public object Visit(OperandValue theOperand) {
            return theOperand.Value;
        }
        public object Visit(OperandProperty theOperand) {
            return GetPropertyValue(theOperand.PropertyName);
        }
        public object Visit(AggregateOperand theOperand) {
            IEnumerable collection;
            if(theOperand.IsTopLevel) {
                collection = contexts[contexts.Count - 1] as IEnumerable;
            }
            else collection = GetPropertyValue(theOperand.CollectionProperty.PropertyName) as IEnumerable;
            var items = collection == null ? new List<object>() : collection.Cast<object>().ToList();
            return Aggregate(items, theOperand.Condition, theOperand.AggregateType, theOperand.AggregatedExpression);
        }
        public object Visit(JoinOperand theOperand) {
            IEnumerable source = null;
            for(int i = contexts.Count - 1; i >= 0 && source == null; i--) {
                var persistent = contexts[i] as DevExpress.Xpo.IXPSimpleObject;
                if(persistent != null) {
                    Type type = DevExpress.Xpo.Helpers.TypeResolver.FindType(theOperand.JoinTypeName);
                    if(type != null) source = persistent.Session.GetObjects(persistent.Session.GetClassInfo(type), null);
                }
            }
            var items = source == null ? new List<object>() : source.Cast<object>().ToList();
            return Aggregate(items, theOperand.Condition, theOperand.AggregateType, theOperand.AggregatedExpression);
        }
        object Aggregate(List<object> items, CriteriaOperator condition, Aggregate type, CriteriaOperator expression) {
            var selected = new List<object>();
            foreach(object item in items) {
                contexts.Add(item);
                try {
                    if(ReferenceEquals(condition, null) || IsTrue(Process(condition))) {
                        selected.Add(ReferenceEquals(expression, null) ? item : Process(expression));
                    }
                }
                finally { contexts.RemoveAt(contexts.Count - 1); }
            }
            switch(type) {
                case Filtering.Aggregate.Exists: return selected.Count > 0;
                case Filtering.Aggregate.Count: return selected.Count;
                case Filtering.Aggregate.Single: return selected.Count == 0 ? null : selected[0];
            }
            var values = selected.Where(v => v != null).ToList();
            if(values.Count == 0) return null;
            switch(type) {
                case Filtering.Aggregate.Max: return values.Aggregate((a, b) => CompareValues(a, b) >= 0 ? a : b);
                case Filtering.Aggregate.Min: return values.Aggregate((a, b) => CompareValues(a, b) <= 0 ? a : b);
                case Filtering.Aggregate.Sum: return values.Aggregate((a, b) => Arithmetic(BinaryOperatorType.Plus, a, b));
                default: return Arithmetic(BinaryOperatorType.Divide, Convert.ToDouble(values.Aggregate((a, b) => Arithmetic(BinaryOperatorType.Plus, a, b)), CultureInfo.InvariantCulture), (double)values.Count);
            }
        }

        public object Visit(FunctionOperator theOperator) {
            var operands = theOperator.Operands;
            if(theOperator.OperatorType == FunctionOperatorType.Iif) {
                int i = 0;
                for(; i + 1 < operands.Count; i += 2) {
                    if(IsTrue(Process(operands[i]))) return Process(operands[i + 1]);
                }
                return i < operands.Count ? Process(operands[i]) : null;
            }
            if(FunctionOperator.IsCustomFunction(theOperator.OperatorType)) {
                string name = Convert.ToString(((OperandValue)operands[0]).Value, CultureInfo.InvariantCulture);
                ICustomFunctionOperator function = CriteriaOperator.GetCustomFunction(name);
                if(function == null) throw new InvalidOperationException("The custom function '" + name + "' is not registered.");
                return function.Evaluate(operands.Skip(1).Select(Process).ToArray());
            }
            object[] args = operands.Select(Process).ToArray();
            return EvaluateFunction(theOperator.OperatorType, args);
        }
        static object EvaluateFunction(FunctionOperatorType type, object[] a) {
            var culture = CultureInfo.InvariantCulture;
            Func<int, string> s = i => a.Length > i && a[i] != null ? Convert.ToString(a[i], culture) : null;
            Func<int, DateTime> d = i => Convert.ToDateTime(a[i], culture);
            Func<int, double> n = i => Convert.ToDouble(a[i], culture);
            switch(type) {
                case FunctionOperatorType.IsNull: return a.Length == 1 ? (object)(a[0] == null) : (a[0] ?? a[1]);
                case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(s(0));
                case FunctionOperatorType.Trim: return s(0) == null ? null : s(0).Trim();
                case FunctionOperatorType.Len: return s(0) == null ? (object)null : s(0).Length;
                case FunctionOperatorType.Upper: return s(0) == null ? null : s(0).ToUpperInvariant();
                case FunctionOperatorType.Lower: return s(0) == null ? null : s(0).ToLowerInvariant();
                case FunctionOperatorType.Concat: return string.Concat(a.Select(x => Convert.ToString(x, culture)));
                case FunctionOperatorType.ToStr: return s(0);
                case FunctionOperatorType.Substring:
                    if(s(0) == null) return null;
                    return a.Length > 2 ? s(0).Substring(Convert.ToInt32(a[1]), Convert.ToInt32(a[2])) : s(0).Substring(Convert.ToInt32(a[1]));
                case FunctionOperatorType.Replace: return s(0) == null ? null : s(0).Replace(s(1), s(2) ?? "");
                case FunctionOperatorType.CharIndex: return s(0) == null || s(1) == null ? (object)null : s(1).IndexOf(s(0), StringComparison.Ordinal);
                case FunctionOperatorType.StartsWith: return s(0) != null && s(1) != null && s(0).StartsWith(s(1), StringComparison.OrdinalIgnoreCase);
                case FunctionOperatorType.EndsWith: return s(0) != null && s(1) != null && s(0).EndsWith(s(1), StringComparison.OrdinalIgnoreCase);
                case FunctionOperatorType.Contains: return s(0) != null && s(1) != null && s(0).IndexOf(s(1), StringComparison.OrdinalIgnoreCase) >= 0;
                case FunctionOperatorType.Abs: return a[0] == null ? null : (object)Math.Abs(n(0));
                case FunctionOperatorType.Round: return a[0] == null ? null : (object)Math.Round(n(0), a.Length > 1 ? Convert.ToInt32(a[1]) : 0);
                case FunctionOperatorType.Floor: return a[0] == null ? null : (object)Math.Floor(n(0));
                case FunctionOperatorType.Ceiling: return a[0] == null ? null : (object)Math.Ceiling(n(0));
                case FunctionOperatorType.Max: return a[0] == null ? a[1] : a[1] == null ? a[0] : CompareValues(a[0], a[1]) >= 0 ? a[0] : a[1];
                case FunctionOperatorType.Min: return a[0] == null ? a[1] : a[1] == null ? a[0] : CompareValues(a[0], a[1]) <= 0 ? a[0] : a[1];
                case FunctionOperatorType.ToInt: return a[0] == null ? null : (object)Convert.ToInt32(a[0], culture);
                case FunctionOperatorType.ToLong: return a[0] == null ? null : (object)Convert.ToInt64(a[0], culture);
                case FunctionOperatorType.ToDouble: return a[0] == null ? null : (object)n(0);
                case FunctionOperatorType.ToFloat: return a[0] == null ? null : (object)Convert.ToSingle(a[0], culture);
                case FunctionOperatorType.ToDecimal: return a[0] == null ? null : (object)Convert.ToDecimal(a[0], culture);
                case FunctionOperatorType.Now: case FunctionOperatorType.LocalDateTimeNow: return DateTime.Now;
                case FunctionOperatorType.UtcNow: return DateTime.UtcNow;
                case FunctionOperatorType.Today: case FunctionOperatorType.LocalDateTimeToday: return DateTime.Today;
                case FunctionOperatorType.LocalDateTimeYesterday: return DateTime.Today.AddDays(-1);
                case FunctionOperatorType.LocalDateTimeTomorrow: return DateTime.Today.AddDays(1);
                case FunctionOperatorType.GetDate: return a[0] == null ? null : (object)d(0).Date;
                case FunctionOperatorType.GetYear: return a[0] == null ? null : (object)d(0).Year;
                case FunctionOperatorType.GetMonth: return a[0] == null ? null : (object)d(0).Month;
                case FunctionOperatorType.GetDay: return a[0] == null ? null : (object)d(0).Day;
                case FunctionOperatorType.GetHour: return a[0] == null ? null : (object)d(0).Hour;
                case FunctionOperatorType.GetMinute: return a[0] == null ? null : (object)d(0).Minute;
                case FunctionOperatorType.GetSecond: return a[0] == null ? null : (object)d(0).Second;
                case FunctionOperatorType.GetDayOfWeek: return a[0] == null ? null : (object)(int)d(0).DayOfWeek;
                case FunctionOperatorType.GetDayOfYear: return a[0] == null ? null : (object)d(0).DayOfYear;
                case FunctionOperatorType.GetTimeOfDay: return a[0] == null ? null : (object)d(0).TimeOfDay.Ticks;
                case FunctionOperatorType.AddDays: return a[0] == null ? null : (object)d(0).AddDays(n(1));
                case FunctionOperatorType.AddHours: return a[0] == null ? null : (object)d(0).AddHours(n(1));
                case FunctionOperatorType.AddMinutes: return a[0] == null ? null : (object)d(0).AddMinutes(n(1));
                case FunctionOperatorType.AddSeconds: return a[0] == null ? null : (object)d(0).AddSeconds(n(1));
                case FunctionOperatorType.AddMonths: return a[0] == null ? null : (object)d(0).AddMonths(Convert.ToInt32(a[1]));
                case FunctionOperatorType.AddYears: return a[0] == null ? null : (object)d(0).AddYears(Convert.ToInt32(a[1]));
                case FunctionOperatorType.DateDiffDay: return a[0] == null || a[1] == null ? null : (object)(int)(d(1).Date - d(0).Date).TotalDays;
            }
            // Function types not listed above, such as Sqrt, Power or DateDiffYear, throw
            // NotSupportedException in this stub, whereas the library evaluates them.
            throw new NotSupportedException("The function " + type + " is not supported.");
        }

        // A path "A.B.C" read segment by segment; "^." climbs to the enclosing aggregate's object; "This" is the object itself.
        object GetPropertyValue(string path) {
            int level = contexts.Count - 1;
            while(path.StartsWith("^.")) {
                level--;
                path = path.Substring(2);
            }
            if(path == "^") { level--; path = "This"; }
            if(level < 0) throw new InvalidPropertyPathException("The parent reference in '" + path + "' goes beyond the outer object.");
            object current = contexts[level];
            if(EvaluatorProperty.GetIsThisProperty(path)) return current;
            foreach(string part in path.Split('.')) {
                if(current == null) return null;
                if(EvaluatorProperty.GetIsThisProperty(part)) continue;
                current = MemberReader.GetValue(current, part, CaseSensitive);
            }
            return current;
        }

        internal static bool ValuesEqual(object left, object right) {
            if(left is DBNull) left = null;
            if(right is DBNull) right = null;
            if(left == null || right == null) return left == null && right == null;
            if(ReferenceEquals(left, right) || left.Equals(right)) return true;
            object l = left, r = right;
            if(!Normalize(ref l, ref r)) return false;
            if(IsNumeric(l) && IsNumeric(r)) return Convert.ToDecimal(l, CultureInfo.InvariantCulture) == Convert.ToDecimal(r, CultureInfo.InvariantCulture);
            return l.Equals(r);
        }
        internal static int CompareValues(object left, object right) {
            object l = left, r = right;
            Normalize(ref l, ref r);
            if(IsNumeric(l) && IsNumeric(r)) {
                if(l is double || l is float || r is double || r is float) return Convert.ToDouble(l, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(r, CultureInfo.InvariantCulture));
                return Convert.ToDecimal(l, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(r, CultureInfo.InvariantCulture));
            }
            if(l is string && r is string) return string.Compare((string)l, (string)r, StringComparison.Ordinal);
            var comparable = l as IComparable;
            if(comparable != null && l.GetType() == r.GetType()) return comparable.CompareTo(r);
            return string.Compare(Convert.ToString(l, CultureInfo.InvariantCulture), Convert.ToString(r, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
        // Brings two values to comparable forms: persistent objects to their keys, enums to numbers, text to Guid/date/enum/type.
        static bool Normalize(ref object left, ref object right) {
            Unwrap(ref left, right);
            Unwrap(ref right, left);
            try {
                if(left is Enum) left = right is string ? (object)left.ToString() : Convert.ToInt64(left, CultureInfo.InvariantCulture);
                if(right is Enum) right = left is string ? (object)right.ToString() : Convert.ToInt64(right, CultureInfo.InvariantCulture);
                if(left is Type) left = ((Type)left).FullName;
                if(right is Type) right = ((Type)right).FullName;
                if(left is string && right is Guid) left = Guid.Parse((string)left);
                if(right is string && left is Guid) right = Guid.Parse((string)right);
                if(left is string && right is DateTime) left = DateTime.Parse((string)left, CultureInfo.InvariantCulture);
                if(right is string && left is DateTime) right = DateTime.Parse((string)right, CultureInfo.InvariantCulture);
                if(left is bool && IsNumeric(right)) left = (bool)left ? 1 : 0;
                if(right is bool && IsNumeric(left)) right = (bool)right ? 1 : 0;
                return true;
            }
            catch(FormatException) { return false; }
        }
        static void Unwrap(ref object value, object other) {
            var persistent = value as DevExpress.Xpo.IXPSimpleObject;
            if(persistent != null && !(other is DevExpress.Xpo.IXPSimpleObject)) value = persistent.Session.GetKeyValue(persistent);
        }
        static bool IsNumeric(object value) {
            return value is int || value is long || value is short || value is byte || value is sbyte || value is ushort || value is uint
                || value is ulong || value is double || value is float || value is decimal;
        }
        static object Arithmetic(BinaryOperatorType type, object left, object right) {
            if(left == null || right == null) return null;
            var culture = CultureInfo.InvariantCulture;
            if(type == BinaryOperatorType.Plus && (left is string || right is string)) return Convert.ToString(left, culture) + Convert.ToString(right, culture);
            if(left is DateTime && right is TimeSpan) return type == BinaryOperatorType.Minus ? (DateTime)left - (TimeSpan)right : (DateTime)left + (TimeSpan)right;
            if(left is DateTime && right is DateTime && type == BinaryOperatorType.Minus) return (DateTime)left - (DateTime)right;
            bool integral = !(left is double || left is float || left is decimal || right is double || right is float || right is decimal);
            if(integral) {
                long l = Convert.ToInt64(left, culture), r = Convert.ToInt64(right, culture);
                long result;
                switch(type) {
                    case BinaryOperatorType.Plus: result = l + r; break;
                    case BinaryOperatorType.Minus: result = l - r; break;
                    case BinaryOperatorType.Multiply: result = l * r; break;
                    case BinaryOperatorType.Divide: result = l / r; break;
                    case BinaryOperatorType.Modulo: result = l % r; break;
                    case BinaryOperatorType.BitwiseAnd: result = l & r; break;
                    case BinaryOperatorType.BitwiseOr: result = l | r; break;
                    default: result = l ^ r; break;
                }
                return left is long || right is long ? (object)result : (int)result;
            }
            if(left is decimal || right is decimal) {
                decimal l = Convert.ToDecimal(left, culture), r = Convert.ToDecimal(right, culture);
                switch(type) {
                    case BinaryOperatorType.Plus: return l + r;
                    case BinaryOperatorType.Minus: return l - r;
                    case BinaryOperatorType.Multiply: return l * r;
                    case BinaryOperatorType.Divide: return l / r;
                    default: return l % r;
                }
            }
            double dl = Convert.ToDouble(left, culture), dr = Convert.ToDouble(right, culture);
            switch(type) {
                case BinaryOperatorType.Plus: return dl + dr;
                case BinaryOperatorType.Minus: return dl - dr;
                case BinaryOperatorType.Multiply: return dl * dr;
                case BinaryOperatorType.Divide: return dl / dr;
                default: return dl % dr;
            }
        }
        static bool Like(object value, object pattern) {
            if(value == null || pattern == null) return false;
            string regex = "^" + Regex.Escape(Convert.ToString(pattern, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    // Reads one member of an object by name: a property (the most derived one wins), else a field.
    internal static class MemberReader {
        static readonly Dictionary<string, Func<object, object>> cache = new Dictionary<string, Func<object, object>>();
        public static object GetValue(object target, string name, bool caseSensitive) {
            Type type = target.GetType();
            string cacheKey = type.AssemblyQualifiedName + "|" + name + "|" + caseSensitive;
            Func<object, object> reader;
            lock(cache) {
                if(!cache.TryGetValue(cacheKey, out reader)) {
                    reader = CreateReader(type, name, caseSensitive);
                    cache[cacheKey] = reader;
                }
            }
            if(reader == null) {
                var simple = target as DevExpress.Xpo.IXPSimpleObject;
                if(simple != null) {
                    var member = simple.ClassInfo.FindMember(name);
                    if(member != null) return member.GetValue(target);
                }
                throw new InvalidPropertyPathException("The property '" + name + "' is not found on type " + type.FullName + ".");
            }
            return reader(target);
        }
        static Func<object, object> CreateReader(Type type, string name, bool caseSensitive) {
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for(int pass = 0; pass < 2; pass++) {
                var c = pass == 0 ? StringComparison.Ordinal : comparison;
                for(Type t = type; t != null; t = t.BaseType) {
                    var property = t.GetProperties(flags).FirstOrDefault(p => string.Equals(p.Name, name, c) && p.GetIndexParameters().Length == 0 && p.CanRead);
                    if(property != null) return o => property.GetValue(o, null);
                    var field = t.GetFields(flags).FirstOrDefault(f => string.Equals(f.Name, name, c));
                    if(field != null) return o => field.GetValue(o);
                }
                foreach(Type i in type.GetInterfaces()) {
                    var property = i.GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, c) && p.GetIndexParameters().Length == 0 && p.CanRead);
                    if(property != null) return o => property.GetValue(o, null);
                }
            }
            return null;
        }
    }
}
