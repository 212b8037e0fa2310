// Stand-in for the criteria language: the operator tree, its visitors and custom functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Data.Filtering {
    public interface ICriteriaVisitor<T> {
        T Visit(BetweenOperator theOperator);
        T Visit(BinaryOperator theOperator);
        T Visit(UnaryOperator theOperator);
        T Visit(InOperator theOperator);
        T Visit(GroupOperator theOperator);
        T Visit(OperandValue theOperand);
        T Visit(FunctionOperator theOperator);
    }
    public interface IClientCriteriaVisitor<T> : ICriteriaVisitor<T> {
        T Visit(OperandProperty theOperand);
        T Visit(AggregateOperand theOperand);
        T Visit(JoinOperand theOperand);
    }
    public interface ICustomFunctionOperator {
        string Name { get; }
        Type ResultType(params Type[] operands);
        object Evaluate(params object[] operands);
    }
    public interface ICustomFunctionOperatorBrowsable : ICustomFunctionOperator {
        int MinOperandCount { get; }
        int MaxOperandCount { get; }
        string Description { get; }
        FunctionCategory Category { get; }
        bool IsValidOperandCount(int count);
        bool IsValidOperandType(int operandIndex, int operandCount, Type type);
    }

    [Serializable]
    public abstract class CriteriaOperator {
        static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);
        static CriteriaOperator() {
            RegisterCustomFunction(new TypeTestFunction("IsExactType", true));
            RegisterCustomFunction(new TypeTestFunction("IsInstanceOfType", false));
        }
        public abstract T Accept<T>(ICriteriaVisitor<T> visitor);

        public static CriteriaOperator Parse(string criteria, params object[] parameters) {
            return CriteriaParser.Parse(criteria, parameters);
        }
        public static CriteriaOperator Parse(string criteria, out OperandValue[] criteriaParametersList) {
            var list = new List<OperandValue>();
            var result = CriteriaParser.Parse(criteria, null, list);
            criteriaParametersList = list.ToArray();
            return result;
        }
        public static CriteriaOperator TryParse(string criteria, params object[] parameters) {
            try { return Parse(criteria, parameters); } catch(CriteriaParserException) { return null; }
        }
        public static string ToString(CriteriaOperator criteria) {
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }
        public override string ToString() {
            return CriteriaToStringVisitor.ToString(this);
        }
        /// <summary>
        /// Two operators count as equal here when they have the same runtime type and print to the
        /// same criteria text. The library's operators compare their own fields and operands one by
        /// one instead.
        /// </summary>
        public static bool CriterionEquals(CriteriaOperator left, CriteriaOperator right) {
            if(ReferenceEquals(left, right)) return true;
            if(ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;
            return left.GetType() == right.GetType() && left.ToString() == right.ToString();
        }
        public static bool Equals(CriteriaOperator left, CriteriaOperator right) {
            return CriterionEquals(left, right);
        }
        public override bool Equals(object obj) {
            return CriterionEquals(this, obj as CriteriaOperator);
        }
        /// <summary>
        /// The hash comes from the printed criteria text, which keeps it consistent with the
        /// text-based equality above. The library's operators build their hashes from their fields.
        /// </summary>
        public override int GetHashCode() {
            return ToString().GetHashCode();
        }
        /// <summary>
        /// This stub copies an operator by printing it to criteria text and parsing that text back,
        /// so the copy holds only what the text carries. The library's Clone copies each operator's
        /// fields and operands directly.
        /// </summary>
        public CriteriaOperator Clone() {
            return Parse(ToString());
        }
        public static CriteriaOperator And(params CriteriaOperator[] operands) {
            return GroupOperator.Combine(GroupOperatorType.And, operands);
        }
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) {
            return GroupOperator.Combine(GroupOperatorType.And, operands);
        }
        public static CriteriaOperator And(CriteriaOperator left, CriteriaOperator right) {
            return GroupOperator.Combine(GroupOperatorType.And, left, right);
        }
        public static CriteriaOperator Or(params CriteriaOperator[] operands) {
            return GroupOperator.Combine(GroupOperatorType.Or, operands);
        }
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) {
            return GroupOperator.Combine(GroupOperatorType.Or, operands);
        }
        public static CriteriaOperator Or(CriteriaOperator left, CriteriaOperator right) {
            return GroupOperator.Combine(GroupOperatorType.Or, left, right);
        }
        public static bool RegisterCustomFunction(ICustomFunctionOperator customFunction) {
            lock(customFunctions) {
                customFunctions[customFunction.Name] = customFunction;
            }
            return true;
        }
        public static void RegisterCustomFunctions(IEnumerable<ICustomFunctionOperator> functions) {
            foreach(var f in functions) RegisterCustomFunction(f);
        }
        public static bool UnregisterCustomFunction(string functionName) {
            lock(customFunctions) return customFunctions.Remove(functionName);
        }
        public static bool UnregisterCustomFunction(ICustomFunctionOperator customFunction) {
            return UnregisterCustomFunction(customFunction.Name);
        }
        public static ICustomFunctionOperator GetCustomFunction(string functionName) {
            lock(customFunctions) {
                ICustomFunctionOperator result;
                return customFunctions.TryGetValue(functionName, out result) ? result : null;
            }
        }
        public static ICustomFunctionOperator[] GetCustomFunctions() {
            lock(customFunctions) return customFunctions.Values.ToArray();
        }

        /// <summary>
        /// Only a conversion from string, subtraction and division are defined on this stub. The
        /// library's class also defines further operators, such as &amp; and | for combining
        /// criteria.
        /// </summary>
        public static implicit operator CriteriaOperator(string value) { return new OperandValue(value); }
        public static CriteriaOperator operator -(CriteriaOperator left, CriteriaOperator right) { return new BinaryOperator(left, right, BinaryOperatorType.Minus); }
        public static CriteriaOperator operator /(CriteriaOperator left, CriteriaOperator right) { return new BinaryOperator(left, right, BinaryOperatorType.Divide); }
        internal static CriteriaOperator ValueToOperand(object value) {
            return value as CriteriaOperator ?? new OperandValue(value);
        }

        // IsExactType(obj, 'Full.Type.Name') and IsInstanceOfType(obj, 'Full.Type.Name').
        sealed class TypeTestFunction : ICustomFunctionOperator {
            readonly bool exact;
            public TypeTestFunction(string name, bool exact) { Name = name; this.exact = exact; }
            public string Name { get; private set; }
            public Type ResultType(params Type[] operands) { return typeof(bool); }
            public object Evaluate(params object[] operands) {
                if(operands.Length < 2 || operands[0] == null || operands[1] == null) return false;
                Type objectType = operands[0].GetType();
                string typeName = operands[1] is Type ? ((Type)operands[1]).FullName : operands[1].ToString();
                if(exact) return objectType.FullName == typeName;
                for(Type t = objectType; t != null; t = t.BaseType) {
                    if(t.FullName == typeName) return true;
                }
                return objectType.GetInterfaces().Any(i => i.FullName == typeName);
            }
        }
    }

    [Serializable]
    public class CriteriaOperatorCollection : List<CriteriaOperator> {
        public CriteriaOperatorCollection() { }
        public CriteriaOperatorCollection(int capacity) : base(capacity) { }
        public CriteriaOperatorCollection(IEnumerable<CriteriaOperator> items) : base(items) { }
    }

    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }
    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }
    public enum GroupOperatorType { And, Or }
    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum, Single }
    /// <summary>
    /// The stub lists only some of the library's function kinds. The library's enumeration has more
    /// members, such as further IsOutlookInterval tests.
    /// </summary>
    public enum FunctionOperatorType {
        None, Custom, CustomNonDeterministic, Iif, IsNull, IsNullOrEmpty, Trim, Len, Substring, Upper, Lower, Concat, Ascii, Char, ToStr,
        Replace, Reverse, Insert, CharIndex, Remove, Abs, Sqr, Cos, Sin, Atn, Exp, Log, Rnd, Tan, Power, Sign, Round, Ceiling, Floor, Max, Min,
        Acos, Asin, Atn2, BigMul, Cosh, Log10, Sinh, Tanh, PadLeft, PadRight, StartsWith, EndsWith, Contains, ToInt, ToLong, ToFloat, ToDouble,
        ToDecimal, GetDate, GetYear, GetMonth, GetDay, GetHour, GetMinute, GetSecond, GetMilliSecond, GetDayOfWeek, GetDayOfYear, GetTimeOfDay,
        AddYears, AddMonths, AddDays, AddHours, AddMinutes, AddSeconds, AddMilliSeconds, AddTicks, AddTimeSpan, DateDiffYear, DateDiffMonth,
        DateDiffDay, DateDiffHour, DateDiffMinute, DateDiffSecond, DateDiffMilliSecond, DateDiffTick, Now, UtcNow, Today,
        LocalDateTimeToday, LocalDateTimeNow, LocalDateTimeYesterday, LocalDateTimeTomorrow, IsOutlookIntervalToday
    }

    [Serializable]
    public class BinaryOperator : CriteriaOperator {
        public CriteriaOperator LeftOperand;
        public CriteriaOperator RightOperand;
        public BinaryOperatorType OperatorType;
        public BinaryOperator() { }
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type) {
            LeftOperand = leftOperand; RightOperand = rightOperand; OperatorType = type;
        }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), ValueToOperand(value), type) { }
        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }
        public BinaryOperator(string propertyName, int value) : this(propertyName, (object)value) { }
        public BinaryOperator(string propertyName, string value) : this(propertyName, (object)value) { }
        public BinaryOperator(string propertyName, bool value) : this(propertyName, (object)value) { }
        public BinaryOperator(string propertyName, Guid value) : this(propertyName, (object)value) { }
        public BinaryOperator(string propertyName, DateTime value) : this(propertyName, (object)value) { }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class UnaryOperator : CriteriaOperator {
        public CriteriaOperator Operand;
        public UnaryOperatorType OperatorType;
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand) { OperatorType = operatorType; Operand = operand; }
        public UnaryOperator(UnaryOperatorType operatorType, string propertyName) : this(operatorType, new OperandProperty(propertyName)) { }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class NotOperator : UnaryOperator {
        public NotOperator() : base(UnaryOperatorType.Not, (CriteriaOperator)null) { }
        public NotOperator(CriteriaOperator operand) : base(UnaryOperatorType.Not, operand) { }
    }

    [Serializable]
    public class NullOperator : UnaryOperator {
        public NullOperator() : base(UnaryOperatorType.IsNull, (CriteriaOperator)null) { }
        public NullOperator(CriteriaOperator operand) : base(UnaryOperatorType.IsNull, operand) { }
        public NullOperator(string propertyName) : base(UnaryOperatorType.IsNull, propertyName) { }
    }

    [Serializable]
    public class BetweenOperator : CriteriaOperator {
        public CriteriaOperator TestExpression;
        public CriteriaOperator BeginExpression;
        public CriteriaOperator EndExpression;
        public BetweenOperator() { }
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression) {
            TestExpression = testExpression; BeginExpression = beginExpression; EndExpression = endExpression;
        }
        public BetweenOperator(string testPropertyName, CriteriaOperator beginExpression, CriteriaOperator endExpression)
            : this(new OperandProperty(testPropertyName), beginExpression, endExpression) { }
        public BetweenOperator(string testPropertyName, object beginValue, object endValue)
            : this(new OperandProperty(testPropertyName), ValueToOperand(beginValue), ValueToOperand(endValue)) { }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class InOperator : CriteriaOperator {
        public CriteriaOperator LeftOperand;
        readonly CriteriaOperatorCollection operands = new CriteriaOperatorCollection();
        public CriteriaOperatorCollection Operands { get { return operands; } }
        public InOperator() { }
        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands) {
            LeftOperand = leftOperand;
            if(operands != null) this.operands.AddRange(operands);
        }
        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands) : this(leftOperand, (IEnumerable<CriteriaOperator>)operands) { }
        public InOperator(string propertyName, IEnumerable values) {
            LeftOperand = new OperandProperty(propertyName);
            if(values != null) foreach(object value in values) operands.Add(ValueToOperand(value));
        }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class GroupOperator : CriteriaOperator {
        public GroupOperatorType OperatorType;
        readonly CriteriaOperatorCollection operands = new CriteriaOperatorCollection();
        public CriteriaOperatorCollection Operands { get { return operands; } }
        public GroupOperator() : this(GroupOperatorType.And) { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) {
            OperatorType = type;
            if(operands != null) this.operands.AddRange(operands);
        }
        public static CriteriaOperator Combine(GroupOperatorType opType, CriteriaOperator left, CriteriaOperator right) {
            return Combine(opType, new[] { left, right });
        }
        public static CriteriaOperator Combine(GroupOperatorType opType, params CriteriaOperator[] operands) {
            return Combine(opType, (IEnumerable<CriteriaOperator>)operands);
        }
        public static CriteriaOperator Combine(GroupOperatorType opType, IEnumerable<CriteriaOperator> operands) {
            var list = new List<CriteriaOperator>();
            if(operands != null) {
                foreach(var operand in operands) {
                    if(ReferenceEquals(operand, null)) continue;
                    var group = operand as GroupOperator;
                    if(group != null && group.OperatorType == opType) list.AddRange(group.Operands);
                    else list.Add(operand);
                }
            }
            if(list.Count == 0) return null;
            if(list.Count == 1) return list[0];
            return new GroupOperator(opType, list);
        }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class FunctionOperator : CriteriaOperator {
        public FunctionOperatorType OperatorType;
        readonly CriteriaOperatorCollection operands = new CriteriaOperatorCollection();
        public CriteriaOperatorCollection Operands { get { return operands; } }
        public FunctionOperator() { }
        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands) {
            OperatorType = type;
            if(operands != null) this.operands.AddRange(operands);
        }
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        // A custom function: the first operand holds the function's name.
        public FunctionOperator(string customFunctionName, IEnumerable<CriteriaOperator> operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new ConstantValue(customFunctionName) }.Concat(operands ?? new CriteriaOperator[0])) { }
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands) : this(customFunctionName, (IEnumerable<CriteriaOperator>)operands) { }
        public static bool IsCustomFunction(FunctionOperatorType type) {
            return type == FunctionOperatorType.Custom || type == FunctionOperatorType.CustomNonDeterministic;
        }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class OperandValue : CriteriaOperator {
        protected object value;
        public OperandValue() { }
        public OperandValue(object value) { this.value = value; }
        public virtual object Value { get { return value; } set { this.value = value; } }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class ConstantValue : OperandValue {
        public ConstantValue() { }
        public ConstantValue(object value) : base(value) { }
    }

    [Serializable]
    public class OperandParameter : OperandValue {
        public string ParameterName;
        public OperandParameter() { }
        public OperandParameter(string parameterName) { ParameterName = parameterName; }
        public OperandParameter(string parameterName, object value) : base(value) { ParameterName = parameterName; }
    }

    [Serializable]
    public class OperandProperty : CriteriaOperator {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) {
            return ((IClientCriteriaVisitor<T>)visitor).Visit(this);
        }
    }

    [Serializable]
    public class AggregateOperand : CriteriaOperator {
        public OperandProperty CollectionProperty;
        public CriteriaOperator Condition;
        public CriteriaOperator AggregatedExpression;
        public Aggregate AggregateType;
        public AggregateOperand() { }
        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate aggregateType, CriteriaOperator condition) {
            CollectionProperty = collectionProperty; AggregatedExpression = aggregatedExpression; AggregateType = aggregateType; Condition = condition;
        }
        public AggregateOperand(OperandProperty collectionProperty, Aggregate aggregateType, CriteriaOperator condition)
            : this(collectionProperty, null, aggregateType, condition) { }
        public AggregateOperand(OperandProperty collectionProperty, Aggregate aggregateType) : this(collectionProperty, null, aggregateType, null) { }
        public AggregateOperand(string collectionProperty, Aggregate aggregateType, CriteriaOperator condition)
            : this(new OperandProperty(collectionProperty), null, aggregateType, condition) { }
        public AggregateOperand(string collectionProperty, Aggregate aggregateType) : this(collectionProperty, aggregateType, null) { }
        public bool IsTopLevel { get { return ReferenceEquals(CollectionProperty, null) || string.IsNullOrEmpty(CollectionProperty.PropertyName); } }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) {
            return ((IClientCriteriaVisitor<T>)visitor).Visit(this);
        }
    }

    // [<Full.Type.Name>][condition].Aggregate(expression): objects of a type, unrelated to the current one.
    [Serializable]
    public class JoinOperand : CriteriaOperator {
        public string JoinTypeName;
        public CriteriaOperator Condition;
        public CriteriaOperator AggregatedExpression;
        public Aggregate AggregateType;
        public JoinOperand() { }
        public JoinOperand(string joinTypeName, CriteriaOperator condition, Aggregate type, CriteriaOperator aggregatedExpression) {
            JoinTypeName = joinTypeName; Condition = condition; AggregateType = type; AggregatedExpression = aggregatedExpression;
        }
        public JoinOperand(string joinTypeName, CriteriaOperator condition) : this(joinTypeName, condition, Aggregate.Exists, null) { }
        public override T Accept<T>(ICriteriaVisitor<T> visitor) {
            return ((IClientCriteriaVisitor<T>)visitor).Visit(this);
        }
    }
}
