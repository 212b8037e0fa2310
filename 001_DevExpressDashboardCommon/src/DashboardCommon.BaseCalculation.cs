namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Typed base of the measure calculations: cloning, assignment and equality go through the
	/// derived class's Equals(T) and AssignCore(T); property changes reach the context through RaiseChanged.
	/// </summary>
	public abstract class BaseCalculation<T> : MeasureCalculation where T : BaseCalculation<T>, new() {
		protected abstract bool Equals(T other);
		protected abstract void AssignCore(T source);
		protected override MeasureCalculation CreateInstance() {
			return new T();
		}
		public override void Assign(MeasureCalculation source) {
			T calculation = source as T;
			if(calculation != null && !Equals(calculation)) {
				AssignCore(calculation);
				RaiseChanged();
			}
		}
		protected void RaiseChanged() {
			OnChanged();
		}
		public override bool Equals(object obj) {
			T other = obj as T;
			return other != null && Equals(other);
		}
		public override int GetHashCode() {
			return typeof(T).GetHashCode();
		}
	}
}
