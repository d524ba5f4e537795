/*
 * Spawns the next man waiting in a lot. Create returns null when the lot has no man infos, nothing
 * is left to summon, or the next type is not in ManInfo.ManTypes. The man is taken off the waiting
 * list only after a successful create. Reset and Free are empty hooks that ManBase calls when a
 * helper goes back to its pool.
 */
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	public class ManSpawnHelper
	{
		private const float ReuseProbability = 0.3f;

		public virtual ManBase Create( ManIslandBase island, PPOpacityController opacityController, LotUI lotUi )
		{
			if ( lotUi.coreLot.mansInfo.Count <= 0 || lotUi.mansNotSummoned.Count <= 0 ) {
				return null;
			}

			ManInfo next = lotUi.mansNotSummoned[0];
			if ( System.Array.IndexOf( ManInfo.ManTypes, next.type ) < 0 ) {
				return null;
			}

			ManBase man = ManBase.Create( ManLWF.prototype, island, opacityController, next );
			lotUi.mansNotSummoned.RemoveAt( 0 );
			return man;
		}

		public virtual void Reset()
		{
		}

		public virtual void Free()
		{
		}
	}
}
