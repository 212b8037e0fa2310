// Stand-in for the criteria language's rewriting visitor base: walks every node and rebuilds only what changed.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering.Helpers {
    public abstract class ClientCriteriaVisitorBase : IClientCriteriaVisitor<CriteriaOperator> {
        protected virtual CriteriaOperator Process(CriteriaOperator input) {
            return ReferenceEquals(input, null) ? null : input.Accept(this);
        }
        bool ProcessList(IList<CriteriaOperator> operands, out List<CriteriaOperator> result) {
            result = operands.Select(Process).ToList();
            for(int i = 0; i < operands.Count; i++) {
                if(!ReferenceEquals(result[i], operands[i])) return true;
            }
            return false;
        }
        protected virtual CriteriaOperator Visit(BetweenOperator theOperator) {
            CriteriaOperator test = Process(theOperator.TestExpression), begin = Process(theOperator.BeginExpression), end = Process(theOperator.EndExpression);
            if(ReferenceEquals(test, theOperator.TestExpression) && ReferenceEquals(begin, theOperator.BeginExpression) && ReferenceEquals(end, theOperator.EndExpression)) return theOperator;
            return new BetweenOperator(test, begin, end);
        }
        protected virtual CriteriaOperator Visit(BinaryOperator theOperator) {
            CriteriaOperator left = Process(theOperator.LeftOperand), right = Process(theOperator.RightOperand);
            if(ReferenceEquals(left, theOperator.LeftOperand) && ReferenceEquals(right, theOperator.RightOperand)) return theOperator;
            return new BinaryOperator(left, right, theOperator.OperatorType);
        }
        protected virtual CriteriaOperator Visit(UnaryOperator theOperator) {
            CriteriaOperator operand = Process(theOperator.Operand);
            if(ReferenceEquals(operand, theOperator.Operand)) return theOperator;
            return new UnaryOperator(theOperator.OperatorType, operand);
        }
        protected virtual CriteriaOperator Visit(InOperator theOperator) {
            CriteriaOperator left = Process(theOperator.LeftOperand);
            List<CriteriaOperator> operands;
            if(!ProcessList(theOperator.Operands, out operands) && ReferenceEquals(left, theOperator.LeftOperand)) return theOperator;
            return new InOperator(left, operands);
        }
        protected virtual CriteriaOperator Visit(GroupOperator theOperator) {
            List<CriteriaOperator> operands;
            if(!ProcessList(theOperator.Operands, out operands)) return theOperator;
            return GroupOperator.Combine(theOperator.OperatorType, operands);
        }
        protected virtual CriteriaOperator Visit(OperandValue theOperand) {
            return theOperand;
        }
        protected virtual CriteriaOperator Visit(FunctionOperator theOperator) {
            List<CriteriaOperator> operands;
            if(!ProcessList(theOperator.Operands, out operands)) return theOperator;
            return new FunctionOperator(theOperator.OperatorType, operands);
        }
        protected virtual CriteriaOperator Visit(OperandProperty theOperand) {
            return theOperand;
        }
        // The collection path belongs to the outer object; the condition and expression to the collection's elements.
        protected virtual CriteriaOperator Visit(AggregateOperand theOperand, bool processCollectionProperty) {
            OperandProperty collection = theOperand.CollectionProperty;
            if(processCollectionProperty && !ReferenceEquals(collection, null)) collection = (OperandProperty)Process(collection);
            CriteriaOperator condition = Process(theOperand.Condition), expression = Process(theOperand.AggregatedExpression);
            if(ReferenceEquals(collection, theOperand.CollectionProperty) && ReferenceEquals(condition, theOperand.Condition) && ReferenceEquals(expression, theOperand.AggregatedExpression)) return theOperand;
            return new AggregateOperand(collection, expression, theOperand.AggregateType, condition);
        }
        protected virtual CriteriaOperator Visit(JoinOperand theOperand) {
            CriteriaOperator condition = Process(theOperand.Condition), expression = Process(theOperand.AggregatedExpression);
            if(ReferenceEquals(condition, theOperand.Condition) && ReferenceEquals(expression, theOperand.AggregatedExpression)) return theOperand;
            return new JoinOperand(theOperand.JoinTypeName, condition, theOperand.AggregateType, expression);
        }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(BetweenOperator theOperator) { return Visit(theOperator); }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(BinaryOperator theOperator) { return Visit(theOperator); }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(UnaryOperator theOperator) { return Visit(theOperator); }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(InOperator theOperator) { return Visit(theOperator); }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(GroupOperator theOperator) { return Visit(theOperator); }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(OperandValue theOperand) { return Visit(theOperand); }
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(FunctionOperator theOperator) { return Visit(theOperator); }
        CriteriaOperator IClientCriteriaVisitor<CriteriaOperator>.Visit(OperandProperty theOperand) { return Visit(theOperand); }
        CriteriaOperator IClientCriteriaVisitor<CriteriaOperator>.Visit(AggregateOperand theOperand) { return Visit(theOperand, true); }
        CriteriaOperator IClientCriteriaVisitor<CriteriaOperator>.Visit(JoinOperand theOperand) { return Visit(theOperand); }
    }
}
