// Stand-in for the criteria language's text parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DevExpress.Data.Filtering {
    [Serializable]
    public class CriteriaParserException : Exception {
        public CriteriaParserException(string message) : base(message) { }
        public CriteriaParserException(string message, int line, int column) : base(message) { Line = line; Column = column; }
        public int Line { get; private set; }
        public int Column { get; private set; }
    }
}

namespace DevExpress.Data.Filtering.Helpers {
    // Recursive descent over the text: Or < And < Not < comparison < additive < multiplicative < unary < primary.
    public class CriteriaParser {
        readonly string text;
        readonly object[] parameters;
        readonly List<OperandValue> parameterList;
        int pos;
        int parameterIndex;

        CriteriaParser(string text, object[] parameters, List<OperandValue> parameterList) {
            this.text = text; this.parameters = parameters ?? new object[0]; this.parameterList = parameterList;
        }
        public static CriteriaOperator Parse(string criteria, object[] parameters) {
            return Parse(criteria, parameters, null);
        }
        internal static CriteriaOperator Parse(string criteria, object[] parameters, List<OperandValue> parameterList) {
            if(criteria == null || criteria.Trim().Length == 0) return null;
            var parser = new CriteriaParser(criteria, parameters, parameterList);
            CriteriaOperator result = parser.ParseExpression();
            parser.SkipSpaces();
            if(parser.pos < parser.text.Length) parser.Fail("Unexpected text");
            return result;
        }

        void Fail(string message) {
            // In this stub the line is always 1 and the column counts from the start of the whole
            // text, even when the text holds line breaks. The library's parser counts lines and
            // the column within each line.
            throw new CriteriaParserException(string.Format("{0} at position {1} in '{2}'.", message, pos, text), 1, pos + 1);
        }
        void SkipSpaces() {
            while(pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }
        char Peek() {
            SkipSpaces();
            return pos < text.Length ? text[pos] : '\0';
        }
        bool TrySymbol(string symbol) {
            SkipSpaces();
            if(string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) != 0) return false;
            pos += symbol.Length;
            return true;
        }
        void Expect(string symbol) {
            if(!TrySymbol(symbol)) Fail("'" + symbol + "' expected");
        }
        static bool IsIdentifierStart(char c) { return char.IsLetter(c) || c == '_'; }
        static bool IsIdentifierPart(char c) { return char.IsLetterOrDigit(c) || c == '_'; }
        bool TryKeyword(string keyword) {
            SkipSpaces();
            int end = pos + keyword.Length;
            if(end > text.Length || string.Compare(text, pos, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            if(end < text.Length && (IsIdentifierPart(text[end]) || text[end] == '.')) return false;
            pos = end;
            return true;
        }

        CriteriaOperator ParseExpression() {
            return ParseOr();
        }
        CriteriaOperator ParseOr() {
            CriteriaOperator left = ParseAnd();
            var operands = new List<CriteriaOperator> { left };
            while(TryKeyword("Or") || TrySymbol("||")) operands.Add(ParseAnd());
            return operands.Count == 1 ? left : new GroupOperator(GroupOperatorType.Or, operands);
        }
        CriteriaOperator ParseAnd() {
            CriteriaOperator left = ParseNot();
            var operands = new List<CriteriaOperator> { left };
            while(TryKeyword("And") || TrySymbol("&&")) operands.Add(ParseNot());
            return operands.Count == 1 ? left : new GroupOperator(GroupOperatorType.And, operands);
        }
        CriteriaOperator ParseNot() {
            if(TryKeyword("Not")) return new NotOperator(ParseNot());
            if(Peek() == '!' && !(pos + 1 < text.Length && text[pos + 1] == '=')) {
                pos++;
                return new NotOperator(ParseNot());
            }
            return ParseComparison();
        }
        CriteriaOperator ParseComparison() {
            CriteriaOperator left = ParseAdditive();
            int save = pos;
            bool negate = TryKeyword("Not");
            if(TryKeyword("Between")) {
                Expect("(");
                CriteriaOperator begin = ParseExpression();
                Expect(",");
                CriteriaOperator end = ParseExpression();
                Expect(")");
                return Negate(new BetweenOperator(left, begin, end), negate);
            }
            if(TryKeyword("In")) {
                Expect("(");
                var operands = new List<CriteriaOperator>();
                if(!TrySymbol(")")) {
                    do { operands.Add(ParseExpression()); } while(TrySymbol(","));
                    Expect(")");
                }
                return Negate(new InOperator(left, operands), negate);
            }
            if(TryKeyword("Like")) {
                return Negate(new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like), negate);
            }
            if(negate) { pos = save; return left; }
            if(TryKeyword("Is")) {
                bool not = TryKeyword("Not");
                if(!TryKeyword("Null")) Fail("'Null' expected");
                return Negate(new NullOperator(left), not);
            }
            BinaryOperatorType type;
            if(TrySymbol("==") || TrySymbol("=")) type = BinaryOperatorType.Equal;
            else if(TrySymbol("<>") || TrySymbol("!=")) type = BinaryOperatorType.NotEqual;
            else if(TrySymbol("<=")) type = BinaryOperatorType.LessOrEqual;
            else if(TrySymbol(">=")) type = BinaryOperatorType.GreaterOrEqual;
            else if(TrySymbol("<")) type = BinaryOperatorType.Less;
            else if(TrySymbol(">")) type = BinaryOperatorType.Greater;
            else return left;
            return new BinaryOperator(left, ParseAdditive(), type);
        }
        static CriteriaOperator Negate(CriteriaOperator operand, bool negate) {
            return negate ? new NotOperator(operand) : operand;
        }
        /// <summary>
        /// This stub parses no binary '^' between operands, so a BitwiseXor that
        /// CriteriaToStringVisitor prints as '^' does not read back here. The library's criteria
        /// language reads '^' between operands as bitwise exclusive or.
        /// </summary>
        CriteriaOperator ParseAdditive() {
            CriteriaOperator left = ParseMultiplicative();
            while(true) {
                char c = Peek();
                if(c == '+') { pos++; left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Plus); }
                else if(c == '-') { pos++; left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Minus); }
                else if(c == '&' && !(pos + 1 < text.Length && text[pos + 1] == '&')) { pos++; left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.BitwiseAnd); }
                else if(c == '|' && !(pos + 1 < text.Length && text[pos + 1] == '|')) { pos++; left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.BitwiseOr); }
                else return left;
            }
        }
        CriteriaOperator ParseMultiplicative() {
            CriteriaOperator left = ParseUnary();
            while(true) {
                char c = Peek();
                if(c == '*') { pos++; left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Multiply); }
                else if(c == '/') { pos++; left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Divide); }
                else if(c == '%') { pos++; left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Modulo); }
                else return left;
            }
        }
        CriteriaOperator ParseUnary() {
            char c = Peek();
            if(c == '-') {
                pos++;
                CriteriaOperator operand = ParseUnary();
                var value = operand as OperandValue;
                if(value != null && !(value is OperandParameter) && value.Value != null && IsNumber(value.Value)) return new OperandValue(NegateNumber(value.Value));
                return new UnaryOperator(UnaryOperatorType.Minus, operand);
            }
            if(c == '+') { pos++; return new UnaryOperator(UnaryOperatorType.Plus, ParseUnary()); }
            if(c == '~') { pos++; return new UnaryOperator(UnaryOperatorType.BitwiseNot, ParseUnary()); }
            return ParsePostfix(ParsePrimary());
        }
        static bool IsNumber(object value) {
            return value is int || value is long || value is double || value is decimal || value is float || value is short;
        }
        static object NegateNumber(object value) {
            if(value is int) return -(int)value;
            if(value is long) return -(long)value;
            if(value is double) return -(double)value;
            if(value is float) return -(float)value;
            if(value is short) return (short)-(short)value;
            return -(decimal)value;
        }

        // [Collection][Condition].Aggregate(Expression) after a property or a join.
        CriteriaOperator ParsePostfix(CriteriaOperator primary) {
            var property = primary as OperandProperty;
            var join = primary as JoinOperand;
            if(ReferenceEquals(property, null) && ReferenceEquals(join, null)) return primary;
            CriteriaOperator condition = null;
            bool hasCondition = false;
            if(Peek() == '[') {
                pos++;
                hasCondition = true;
                if(Peek() != ']') condition = ParseExpression();
                Expect("]");
            }
            Aggregate aggregate = Aggregate.Exists;
            CriteriaOperator expression = null;
            bool hasAggregate = false;
            int save = pos;
            if(TrySymbol(".")) {
                string name = ReadIdentifier();
                if(name != null && TryParseAggregateName(name, out aggregate) && Peek() == '(') {
                    pos++;
                    if(Peek() != ')') expression = ParseExpression();
                    Expect(")");
                    hasAggregate = true;
                }
                else pos = save;
            }
            if(!hasCondition && !hasAggregate) return primary;
            if(!ReferenceEquals(join, null)) {
                join.Condition = condition;
                join.AggregateType = aggregate;
                join.AggregatedExpression = expression;
                return join;
            }
            return new AggregateOperand(property, expression, aggregate, condition);
        }
        static bool TryParseAggregateName(string name, out Aggregate aggregate) {
            return Enum.TryParse(name, true, out aggregate) && !char.IsDigit(name[0]);
        }
        string ReadIdentifier() {
            SkipSpaces();
            if(pos >= text.Length || !IsIdentifierStart(text[pos])) return null;
            int start = pos;
            while(pos < text.Length && IsIdentifierPart(text[pos])) pos++;
            return text.Substring(start, pos - start);
        }

        CriteriaOperator ParsePrimary() {
            char c = Peek();
            if(c == '(') {
                pos++;
                CriteriaOperator inner = ParseExpression();
                Expect(")");
                return inner;
            }
            if(c == '[') return ParseBracketed();
            if(c == '?') return ParseParameter();
            if(c == '\'') return new OperandValue(ParseString());
            if(c == '#') return new OperandValue(ParseDate());
            if(c == '{') return new OperandValue(ParseGuid());
            if(char.IsDigit(c) || (c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1]))) return new OperandValue(ParseNumber());
            if(IsIdentifierStart(c) || c == '^') return ParseIdentifierExpression();
            Fail(c == '\0' ? "Unexpected end of text" : "Unexpected character '" + c + "'");
            return null;
        }
        CriteriaOperator ParseBracketed() {
            pos++;
            int end = text.IndexOf(']', pos);
            if(end < 0) Fail("']' expected");
            string name = text.Substring(pos, end - pos).Trim();
            pos = end + 1;
            if(name.StartsWith("<") && name.EndsWith(">")) return new JoinOperand(name.Substring(1, name.Length - 2).Trim(), null);
            return new OperandProperty(name);
        }
        CriteriaOperator ParseParameter() {
            pos++;
            if(pos < text.Length && IsIdentifierStart(text[pos])) {
                string name = ReadIdentifier();
                var named = new OperandParameter(name);
                if(parameterList != null) parameterList.Add(named);
                return named;
            }
            if(parameterList != null && parameterIndex >= parameters.Length) {
                var positional = new OperandValue();
                parameterList.Add(positional);
                parameterIndex++;
                return positional;
            }
            // A "?" without a value given stands for null.
            object value = parameterIndex < parameters.Length ? parameters[parameterIndex] : null;
            parameterIndex++;
            var criteria = value as CriteriaOperator;
            if(!ReferenceEquals(criteria, null)) return criteria;
            var operand = new OperandValue(value);
            if(parameterList != null) parameterList.Add(operand);
            return operand;
        }
        string ParseString() {
            pos++;
            var sb = new StringBuilder();
            while(true) {
                if(pos >= text.Length) Fail("Unterminated string");
                char ch = text[pos++];
                if(ch == '\'') {
                    if(pos < text.Length && text[pos] == '\'') { sb.Append('\''); pos++; continue; }
                    break;
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }
        DateTime ParseDate() {
            pos++;
            int end = text.IndexOf('#', pos);
            if(end < 0) Fail("'#' expected");
            string body = text.Substring(pos, end - pos);
            pos = end + 1;
            DateTime result;
            if(!DateTime.TryParse(body, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) Fail("Bad date '" + body + "'");
            return result;
        }
        Guid ParseGuid() {
            int end = text.IndexOf('}', pos);
            if(end < 0) Fail("'}' expected");
            string body = text.Substring(pos, end - pos + 1);
            Guid result;
            if(!Guid.TryParse(body, out result)) Fail("Bad Guid '" + body + "'");
            pos = end + 1;
            return result;
        }
        object ParseNumber() {
            int start = pos;
            bool isReal = false;
            while(pos < text.Length && char.IsDigit(text[pos])) pos++;
            if(pos + 1 < text.Length && text[pos] == '.' && char.IsDigit(text[pos + 1])) {
                isReal = true; pos++;
                while(pos < text.Length && char.IsDigit(text[pos])) pos++;
            }
            if(pos < text.Length && (text[pos] == 'e' || text[pos] == 'E')) {
                int save = pos++;
                if(pos < text.Length && (text[pos] == '+' || text[pos] == '-')) pos++;
                if(pos < text.Length && char.IsDigit(text[pos])) {
                    isReal = true;
                    while(pos < text.Length && char.IsDigit(text[pos])) pos++;
                }
                else pos = save;
            }
            string body = text.Substring(start, pos - start);
            int suffixStart = pos;
            while(pos < text.Length && char.IsLetter(text[pos])) pos++;
            string suffix = text.Substring(suffixStart, pos - suffixStart).ToLowerInvariant();
            var culture = CultureInfo.InvariantCulture;
            switch(suffix) {
                case "": break;
                case "m": return decimal.Parse(body, NumberStyles.Float, culture);
                case "f": return float.Parse(body, NumberStyles.Float, culture);
                case "d": return double.Parse(body, NumberStyles.Float, culture);
                case "l": return long.Parse(body, culture);
                case "u": return uint.Parse(body, culture);
                case "ul": case "lu": return ulong.Parse(body, culture);
                case "s": return short.Parse(body, culture);
                case "b": return byte.Parse(body, culture);
                default: Fail("Bad number suffix '" + suffix + "'"); break;
            }
            if(isReal) return double.Parse(body, NumberStyles.Float, culture);
            int intValue;
            if(int.TryParse(body, NumberStyles.Integer, culture, out intValue)) return intValue;
            long longValue;
            if(long.TryParse(body, NumberStyles.Integer, culture, out longValue)) return longValue;
            return decimal.Parse(body, culture);
        }
        CriteriaOperator ParseIdentifierExpression() {
            SkipSpaces();
            int start = pos;
            while(pos < text.Length && (IsIdentifierPart(text[pos]) || text[pos] == '.' || text[pos] == '^')) {
                // Stop before ".Aggregate(" so that "Collection.Count()" reads as an aggregate.
                if(text[pos] == '.' && pos > start) {
                    int save = pos;
                    pos++;
                    string next = ReadIdentifier();
                    Aggregate dummy;
                    bool isAggregate = next != null && TryParseAggregateName(next, out dummy) && Peek() == '(';
                    pos = save;
                    if(isAggregate) break;
                }
                pos++;
            }
            string name = text.Substring(start, pos - start).TrimEnd('.');
            pos = start + name.Length;
            if(name.IndexOf('.') < 0 && name.IndexOf('^') < 0) {
                if(string.Equals(name, "True", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
                if(string.Equals(name, "False", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
                if(string.Equals(name, "Null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
                if(Peek() == '(') return ParseFunction(name);
            }
            return new OperandProperty(name);
        }
        CriteriaOperator ParseFunction(string name) {
            Expect("(");
            var operands = new List<CriteriaOperator>();
            if(!TrySymbol(")")) {
                do { operands.Add(ParseExpression()); } while(TrySymbol(","));
                Expect(")");
            }
            Aggregate aggregate;
            if(TryParseAggregateName(name, out aggregate)) {
                bool topLevel = (aggregate == Aggregate.Count || aggregate == Aggregate.Exists) ? operands.Count == 0 :
                    (aggregate == Aggregate.Max || aggregate == Aggregate.Min) ? operands.Count == 1 : operands.Count <= 1;
                if(topLevel) return new AggregateOperand((OperandProperty)null, operands.Count > 0 ? operands[0] : null, aggregate, null);
            }
            FunctionOperatorType type;
            if(Enum.TryParse(name, true, out type) && type != FunctionOperatorType.None && !FunctionOperator.IsCustomFunction(type))
                return new FunctionOperator(type, operands);
            return new FunctionOperator(name, operands);
        }
    }
}
