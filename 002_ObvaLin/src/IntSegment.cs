namespace ObvaLin {
/// <summary>
/// A half-open range of ints [start, end), length = end - start.
/// </summary>
public struct IntSegment {
	public int start;
	public int length;

	public int end { get { return start + length; } }

	public IntSegment(int start, int length) {
		this.start = start;
		this.length = length;
	}

	public static IntSegment BeginEnd(int begin, int end) {
		return new IntSegment(begin, end - begin);
	}

	public bool Contains(int value) {
		return value >= start && value < end;
	}

	/// <summary>
	/// Clamps value into [start, end - 1].
	/// </summary>
	public int Clamp(int value) {
		if (value >= end) value = end - 1;
		if (value < start) value = start;
		return value;
	}

	/// <summary>
	/// Returns false when a and b do not overlap; result is then empty.
	/// </summary>
	public static bool Intersect(IntSegment a, IntSegment b, out IntSegment result) {
		int s = a.start > b.start ? a.start : b.start;
		int e = a.end < b.end ? a.end : b.end;
		if (e <= s) {
			result = new IntSegment(s, 0);
			return false;
		}
		result = BeginEnd(s, e);
		return true;
	}
}
}
