/*
 * Each function scales the change c = end - start by a curve in t and adds start, so t = 0 gives
 * start and t = 1 gives end. The in-out forms double t and ease each half separately.
 */
namespace ObvaLin
{
	/// <summary>
	/// Robert Penner's easing equations in the form f(start, end, t): t runs from 0 to 1 and the
	/// result goes from start to end.
	/// </summary>
	public static class Easings
	{
		/// <summary>
		/// The s term of the Back curves, which sets how far they swing past end. easeInOutBack
		/// multiplies it by 1.525.
		/// </summary>
		private const float BackOvershoot = 1.70158f;

		public static float linear(float start, float end, float t)
		{
			return start + (end - start) * t;
		}

		public static float easeInOutQuad(float start, float end, float t)
		{
			float c = end - start;
			t *= 2f;
			if (t < 1f)
				return c * 0.5f * t * t + start;
			t -= 1f;
			// Second half with t in [0, 1]. For start 0, end 10, t 0.75: t becomes 1.5, then 0.5,
			// and the result is -5 * (0.5 * -1.5 - 1) = 8.75.
			return -c * 0.5f * (t * (t - 2f) - 1f) + start;
		}

		public static float easeInQuart(float start, float end, float t)
		{
			return (end - start) * t * t * t * t + start;
		}

		public static float easeInOutQuint(float start, float end, float t)
		{
			float c = end - start;
			t *= 2f;
			if (t < 1f)
				return c * 0.5f * t * t * t * t * t + start;
			t -= 2f;
			return c * 0.5f * (t * t * t * t * t + 2f) + start;
		}

		public static float easeOutBack(float start, float end, float t)
		{
			float c = end - start;
			const float s = BackOvershoot;
			t -= 1f;
			return c * (t * t * ((s + 1f) * t + s) + 1f) + start;
		}

		public static float easeInOutBack(float start, float end, float t)
		{
			float c = end - start;
			const float s = BackOvershoot * 1.525f;
			t *= 2f;
			if (t < 1f)
				return c * 0.5f * (t * t * ((s + 1f) * t - s)) + start;
			t -= 2f;
			return c * 0.5f * (t * t * ((s + 1f) * t + s) + 2f) + start;
		}
	}
}
