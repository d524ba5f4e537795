/*
 * A value type holding idea, medal and hat totals and a car level. ToJson writes each of the three
 * counts only when it is positive and never writes carLevel. FromJson reads the three counts back
 * through Int.
 */
using LitJson;
using RalteNex;

namespace ObvaLin
{
	public struct SocialIdeasReport
	{
		public int ideas;
		public int medals;
		public int hats;

		public int carLevel;

		public void ToJson(JObject obj)
		{
			if (this.ideas > 0)
			{
				obj["ideas"] = this.ideas;
			}

			if (this.medals > 0)
			{
				obj["medals"] = this.medals;
			}

			if (this.hats > 0)
			{
				obj["hats"] = this.hats;
			}
		}

		public void FromJson(JObject obj)
		{
			this.ideas = obj.Int("ideas");
			this.medals = obj.Int("medals");
			this.hats = obj.Int("hats");
		}
	}
}
