// Stand-in for the criteria language's text printer (its output parses back to the same tree).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering.Helpers {
    public class CriteriaToStringVisitor : IClientCriteriaVisitor<string> {
        // Precedence: 1 Or, 2 And, 3 Not, 4 comparison, 5 additive, 6 multiplicative, 7 unary, 8 primary.
        public static string ToString(CriteriaOperator criteria) {
            if(ReferenceEquals(criteria, null)) return string.Empty;
            return criteria.Accept(new CriteriaToStringVisitor());
        }
        static int Precedence(CriteriaOperator criteria) {
            var group = criteria as GroupOperator;
            if(group != null) return group.Operands.Count == 1 ? Precedence(group.Operands[0]) : group.OperatorType == GroupOperatorType.Or ? 1 : 2;
            var unary = criteria as UnaryOperator;
            if(unary != null) {
                if(unary.OperatorType == UnaryOperatorType.Not) return 3;
                if(unary.OperatorType == UnaryOperatorType.IsNull) return 4;
                return 7;
            }
            var binary = criteria as BinaryOperator;
            if(binary != null) {
                switch(binary.OperatorType) {
                    case BinaryOperatorType.Plus: case BinaryOperatorType.Minus: case BinaryOperatorType.BitwiseAnd:
                    case BinaryOperatorType.BitwiseOr: case BinaryOperatorType.BitwiseXor: return 5;
                    case BinaryOperatorType.Multiply: case BinaryOperatorType.Divide: case BinaryOperatorType.Modulo: return 6;
                    default: return 4;
                }
            }
            if(criteria is BetweenOperator || criteria is InOperator) return 4;
            var value = criteria as OperandValue;
            if(value != null && value.Value != null && IsNegativeNumber(value.Value)) return 7;
            return 8;
        }
        static bool IsNegativeNumber(object value) {
            try { return (value is int || value is long || value is double || value is decimal || value is float || value is short) && Convert.ToDouble(value, CultureInfo.InvariantCulture) < 0; }
            catch { return false; }
        }
        string Print(CriteriaOperator criteria, int minimalPrecedence) {
            if(ReferenceEquals(criteria, null)) return "null";
            string text = criteria.Accept(this);
            return Precedence(criteria) < minimalPrecedence ? "(" + text + ")" : text;
        }
        public string Visit(BetweenOperator theOperator) {
            return Print(theOperator.TestExpression, 5) + " Between(" + Print(theOperator.BeginExpression, 1) + ", " + Print(theOperator.EndExpression, 1) + ")";
        }
        public string Visit(BinaryOperator theOperator) {
            int own = Precedence(theOperator);
            string symbol;
            switch(theOperator.OperatorType) {
                case BinaryOperatorType.Equal: symbol = "="; break;
                case BinaryOperatorType.NotEqual: symbol = "<>"; break;
                case BinaryOperatorType.Greater: symbol = ">"; break;
                case BinaryOperatorType.Less: symbol = "<"; break;
                case BinaryOperatorType.LessOrEqual: symbol = "<="; break;
                case BinaryOperatorType.GreaterOrEqual: symbol = ">="; break;
                case BinaryOperatorType.Like: symbol = "Like"; break;
                case BinaryOperatorType.BitwiseAnd: symbol = "&"; break;
                case BinaryOperatorType.BitwiseOr: symbol = "|"; break;
                case BinaryOperatorType.BitwiseXor: symbol = "^"; break;
                case BinaryOperatorType.Divide: symbol = "/"; break;
                case BinaryOperatorType.Modulo: symbol = "%"; break;
                case BinaryOperatorType.Multiply: symbol = "*"; break;
                case BinaryOperatorType.Plus: symbol = "+"; break;
                default: symbol = "-"; break;
            }
            int leftPrecedence = own == 4 ? 5 : own;
            return Print(theOperator.LeftOperand, leftPrecedence) + " " + symbol + " " + Print(theOperator.RightOperand, own == 4 ? 5 : own + 1);
        }
        public string Visit(UnaryOperator theOperator) {
            switch(theOperator.OperatorType) {
                case UnaryOperatorType.Not:
                    var inner = theOperator.Operand as UnaryOperator;
                    if(inner != null && inner.OperatorType == UnaryOperatorType.IsNull) return Print(inner.Operand, 5) + " Is Not Null";
                    return "Not " + Print(theOperator.Operand, 8);
                case UnaryOperatorType.IsNull: return Print(theOperator.Operand, 5) + " Is Null";
                case UnaryOperatorType.Minus: return "-" + Print(theOperator.Operand, 8);
                case UnaryOperatorType.Plus: return "+" + Print(theOperator.Operand, 8);
                default: return "~" + Print(theOperator.Operand, 8);
            }
        }
        public string Visit(InOperator theOperator) {
            return Print(theOperator.LeftOperand, 5) + " In (" + string.Join(", ", theOperator.Operands.Select(o => Print(o, 1))) + ")";
        }
        public string Visit(GroupOperator theOperator) {
            if(theOperator.Operands.Count == 0) return string.Empty;
            if(theOperator.Operands.Count == 1) return Print(theOperator.Operands[0], 1);
            string separator = theOperator.OperatorType == GroupOperatorType.And ? " And " : " Or ";
            // Nested groups get parentheses even where precedence would not need them.
            return string.Join(separator, theOperator.Operands.Select(o => o is GroupOperator ? "(" + Print(o, 1) + ")" : Print(o, 3)));
        }
        public string Visit(OperandValue theOperand) {
            var parameter = theOperand as OperandParameter;
            if(parameter != null && parameter.Value == null && !string.IsNullOrEmpty(parameter.ParameterName)) return "?" + parameter.ParameterName;
            return FormatValue(theOperand.Value);
        }
        public string Visit(FunctionOperator theOperator) {
            IEnumerable<CriteriaOperator> operands = theOperator.Operands;
            string name;
            if(FunctionOperator.IsCustomFunction(theOperator.OperatorType)) {
                var nameOperand = theOperator.Operands.Count > 0 ? theOperator.Operands[0] as OperandValue : null;
                name = nameOperand != null ? Convert.ToString(nameOperand.Value, CultureInfo.InvariantCulture) : "Custom";
                operands = operands.Skip(1);
            }
            else name = theOperator.OperatorType.ToString();
            return name + "(" + string.Join(", ", operands.Select(o => Print(o, 1))) + ")";
        }
        public string Visit(OperandProperty theOperand) {
            return "[" + theOperand.PropertyName + "]";
        }
        public string Visit(AggregateOperand theOperand) {
            if(theOperand.IsTopLevel) return theOperand.AggregateType + "(" + (ReferenceEquals(theOperand.AggregatedExpression, null) ? "" : Print(theOperand.AggregatedExpression, 1)) + ")";
            return "[" + theOperand.CollectionProperty.PropertyName + "]" + AggregateTail(theOperand.Condition, theOperand.AggregateType, theOperand.AggregatedExpression);
        }
        public string Visit(JoinOperand theOperand) {
            return "[<" + theOperand.JoinTypeName + ">]" + AggregateTail(theOperand.Condition, theOperand.AggregateType, theOperand.AggregatedExpression);
        }
        string AggregateTail(CriteriaOperator condition, Aggregate type, CriteriaOperator expression) {
            var sb = new StringBuilder();
            if(!ReferenceEquals(condition, null)) sb.Append("[").Append(Print(condition, 1)).Append("]");
            if(type != Aggregate.Exists || ReferenceEquals(condition, null) || !ReferenceEquals(expression, null)) {
                sb.Append(".").Append(type).Append("(");
                if(!ReferenceEquals(expression, null)) sb.Append(Print(expression, 1));
                sb.Append(")");
            }
            return sb.ToString();
        }

        public static string FormatValue(object value) {
            var culture = CultureInfo.InvariantCulture;
            if(value == null || value is DBNull) return "null";
            var persistent = value as DevExpress.Xpo.IXPSimpleObject;
            if(persistent != null) return FormatValue(persistent.Session.GetKeyValue(persistent));
            if(value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if(value is char) return "'" + value.ToString().Replace("'", "''") + "'";
            if(value is bool) return (bool)value ? "True" : "False";
            if(value is Guid) return "{" + ((Guid)value).ToString("D") + "}";
            if(value is DateTime) {
                var date = (DateTime)value;
                if(date.TimeOfDay == TimeSpan.Zero) return "#" + date.ToString("yyyy-MM-dd", culture) + "#";
                if(date.Ticks % TimeSpan.TicksPerSecond == 0) return "#" + date.ToString("yyyy-MM-dd HH:mm:ss", culture) + "#";
                return "#" + date.ToString("yyyy-MM-dd HH:mm:ss.fffffff", culture) + "#";
            }
            if(value is Enum) return Convert.ToInt64(value, culture).ToString(culture);
            if(value is Type) return "'" + ((Type)value).FullName + "'";
            if(value is int || value is short || value is byte || value is sbyte || value is ushort) return Convert.ToString(value, culture);
            if(value is long) return ((long)value).ToString(culture) + "L";
            if(value is uint) return ((uint)value).ToString(culture) + "u";
            if(value is ulong) return ((ulong)value).ToString(culture) + "ul";
            if(value is decimal) return ((decimal)value).ToString(culture) + "m";
            if(value is float) return ((float)value).ToString("R", culture) + "f";
            if(value is double) {
                string text = ((double)value).ToString("R", culture);
                return text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? text + ".0" : text;
            }
            if(value is TimeSpan) return "'" + ((TimeSpan)value).ToString("c", culture) + "'";
            return "'" + Convert.ToString(value, culture).Replace("'", "''") + "'";
        }
    }
}
