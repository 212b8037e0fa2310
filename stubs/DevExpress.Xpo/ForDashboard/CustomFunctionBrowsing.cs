// Stand-in for the criteria language's browsing descriptions of custom functions (the expression editor's function list).
using System.Collections.Generic;

namespace DevExpress.Data.Filtering {
	public enum FunctionCategory { Misc }
	public interface ICustomFunctionOperatorBrowsableEx : ICustomFunctionOperatorBrowsable {
		IEnumerable<ICustomFunctionOverloadBrowsable> BrowsableOverloads { get; }
	}
	public interface ICustomFunctionOverload {
		int OperandCount { get; }
	}
	public interface ICustomFunctionOverloadBrowsable : ICustomFunctionOverload {
		string Description { get; }
	}
	public class CustomFunctionOverloadBrowsable : ICustomFunctionOverloadBrowsable {
		// An operand count of -1 stands for any number of operands.
		public CustomFunctionOverloadBrowsable(int operandCount, string description) {
			OperandCount = operandCount;
			Description = description;
		}
		public int OperandCount { get; }
		public string Description { get; }
	}
}
