namespace OBERON
{
	/// Oberon's SET: a set of the integers MIN(SET) = 0 .. MAX(SET) = 31, one bit each. The
	/// code the compiler makes creates it from its bits and calls the operators below.
	public struct SET
	{
		int bits;

		public SET(int bits) { this.bits = bits; }

		/// {e}
		public static SET Of(int e) { return new SET(1 << e); }

		/// {a..b}; empty when a > b
		public static SET Range(int a, int b)
		{
			int s = 0;
			for (int e = a; e <= b; e++) s |= 1 << e;
			return new SET(s);
		}

		public static bool In(int e, SET s) { return (s.bits >> e & 1) != 0; }

		public static SET operator +(SET a, SET b) { return new SET(a.bits | b.bits); }
		public static SET operator -(SET a, SET b) { return new SET(a.bits & ~b.bits); }
		public static SET operator *(SET a, SET b) { return new SET(a.bits & b.bits); }
		public static SET operator /(SET a, SET b) { return new SET(a.bits ^ b.bits); }
		public static bool operator ==(SET a, SET b) { return a.bits == b.bits; }
		public static bool operator !=(SET a, SET b) { return a.bits != b.bits; }

		public override bool Equals(object o) { return o is SET && ((SET)o).bits == bits; }
		public override int GetHashCode() { return bits; }

		/// the elements in braces, e.g. {1, 3, 4}
		public override string ToString()
		{
			string s = "";
			for (int e = 0; e < 32; e++)
				if (In(e, this)) s += (s == "" ? "" : ", ") + e;
			return "{" + s + "}";
		}
	}
}
