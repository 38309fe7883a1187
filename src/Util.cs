/*
 * Small static helpers for min and max, floor division and single-character string replacement.
 */
namespace KazuPittan {
	// Utilities for avoid providing static value everytime.
	public class Util {
		public static int min(int value1, int value2) {
			return (value1 < value2) ? value1 : value2;
		}
		public static float min(float value1, float value2) {
			return (value1 < value2) ? value1 : value2;
		}
		public static int max(int value1, int value2) {
			return (value1 > value2) ? value1 : value2;
		}
		public static float max(float value1, float value2) {
			return (value1 > value2) ? value1 : value2;
		}

		// Round toward negative infinity always
		public static int div(int value1, int value2) {
			int q = value1 / value2;
			// Integer division truncates toward zero, so an inexact quotient with operands of
			// opposite sign is lowered by one: div(-7, 2) gives q = -3, -3*2 != -7 and -14 < 0, so
			// the result is -4.
			if(q * value2 != value1 && value1 * value2 < 0) {
				return q - 1;
			}
			return q;
		}

		public static string replace_char(string st, int pos, char newchar) {
			return st.Remove(pos, 1).Insert(pos, new string(newchar, 1));
		}
	}
}
