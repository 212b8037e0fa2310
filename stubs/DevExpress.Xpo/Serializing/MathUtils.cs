// Stand-in for the shared math helpers used by the drawing code.
using System;

namespace DevExpress.Utils {
	public static class MathUtils {
		public static int StrongRound(float value) {
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}
		public static int Ceiling(float value) {
			return (int)Math.Ceiling(value);
		}
	}
}
