/*
 * Abstract base for a friend who can be invited, giving each one a stable figure type picked
 * pseudo-randomly from its short name. Subclasses set shortName and isFemale and decide what a tap
 * does.
 */
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
	public abstract class SocialInvitee
	{
		private string _manType;

		/////////////////////////////////////////////////////////////////////////

		public string shortName { get; protected set; }

		public bool isFemale { get; protected set; }

		/////////////////////////////////////////////////////////////////////////

		public virtual string GetManType()
		{
			if (_manType == null)
			{
				// Seeds Unity's global Random from the invitee, skips two draws and picks from the
				// girl or boy list. It then restores the old seed so other random use is
				// unaffected, and the pick is cached.
				int originalSeed = UnityEngine.Random.seed;
				UnityEngine.Random.seed = this.GetVisualRandomSeed();
				UnityEngine.Random.Range(0, 100);
				UnityEngine.Random.Range(0, 100);
				string[] types = (this.isFemale ? ManInfo.GirlTypes : ManInfo.BoyTypes);
				_manType = types[UnityEngine.Random.Range(0, types.Length)];
				UnityEngine.Random.seed = originalSeed;
			}

			return _manType;
		}

		/////////////////////////////////////////////////////////////////////////

		protected virtual int GetVisualRandomSeed()
		{
			return (this.shortName ?? string.Empty).GetHashCode();
		}

		public abstract void OnTap();
	}
}
