/*
 * Moves island figures along routes between ManSpot children. ConfigureMan drops the man on a
 * random spot and stores it in _spot. Subclasses pass _spot to FindMoveRoute and run MoveCoroutine
 * on the result, which slides the man to the route's other end and updates _spot. Subclasses
 * override ConfigureMoveDirection to set the animation, flip and lastBubblePos for a direction.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ObvaLin
{
  public abstract class ManIslandMoveBase : ManIslandBase
	{
		protected ManSpot[] _spots;
		protected ManSpot _spot;
		public ManRoute[] routes;
		protected Vector2 lastBubblePos;

		/// <summary>
		/// Picks uniformly among the routes with either end at from. It counts them first, then
		/// walks the list again to the randomly chosen match; with three matches and a roll of 1,
		/// the second match is returned.
		/// </summary>
		public bool FindMoveRoute(ManSpot from, out ManRoute route)
		{
			int size = 0;
			for(int i = 0; i < routes.Length; ++ i)
			{
				if(routes[i].spot1 == from || routes[i].spot2 == from)
					++ size;
			}
			if(size > 0)
			{
				size = UnityEngine.Random.Range(0, size);
				for(int i = 0; i < routes.Length; ++ i)
				{
					if(routes[i].spot1 == from || routes[i].spot2 == from)
					{
						if(size == 0)
						{
							route = routes[i];
							return true;
						}
						-- size;
					}
				}
			}
			route = default(ManRoute);
			return false;
		}

		#region implemented abstract members of ManIslandBase
		protected override void ConfigureMan(ManBase man)
		{
			if(_spots == null)
				_spots = GetComponentsInChildren<ManSpot>();
			// _spots is filled once from the children and must hold at least one ManSpot.
			_spot = _spots[UnityEngine.Random.Range(0, _spots.Length)];
			man.transform.parent = transform;
			man.transform.position = _spot.transform.position;
			man.transform.localScale = Vector3.one;
		}
		#endregion

		protected IEnumerator MoveCoroutine(ManRoute route, ManBase man, float speed)
        {
            // The target is whichever end is not the current spot, so one route serves both
            // directions.
            var targetSpot = route.spot1 == _spot ? route.spot2 : route.spot1;
            Transform tr = man.transform;
            UnityEngine.Vector3 startPos = tr.localPosition;
            UnityEngine.Vector3 endPos = tr.parent.InverseTransformPoint(targetSpot.transform.position);
            Vector2 dir = endPos - startPos;
            float length = dir.magnitude;

            // Correct speed - torsion :)
            float angleWithVertical = Vector3.Angle(new Vector3(0, 1, 0), new Vector3(dir.x, dir.y, 0));
            float angleDif = Mathf.Abs(angleWithVertical - 90.0f);
            float speedAddCoefPerAngle = 0.003f;
            float baseCoef = 1;
            // coef is 1 for horizontal motion and 0.73 for vertical motion, since 90 * 0.003 =
            // 0.27. A speed of 50 becomes 36.5 straight up or down and 43.25 on a 45-degree
            // diagonal.
            float coef = baseCoef - angleDif * speedAddCoefPerAngle;
            speed *= coef;
            

            if (!Mathf.Approximately(length, 0))
            {
                ConfigureMoveDirection(man, dir);
                float traveled = 0.0f;
                while (traveled < length)
                {
                    yield return null;
                    traveled += UnityEngine.Time.deltaTime * speed;
                    // Vector3.Lerp clamps the fraction to 1, so overshooting on the last frame
                    // lands exactly on endPos.
                    tr.localPosition = UnityEngine.Vector3.Lerp(startPos, endPos, traveled / length);
                    man.SetBubblePosition(lastBubblePos, false);
                }
            }
            // This runs after the loop, or at once for a zero-length route. It records the target
            // as _spot so the next FindMoveRoute starts from there.
            _spot = targetSpot;
            tr.position = targetSpot.transform.position;
            ConfigureMoveDirection(man, dir);
        }
		protected virtual void ConfigureMoveDirection(ManBase man, Vector2 dir)
		{
		}

		protected virtual void OnDrawGizmos()
		{
			Gizmos.color = Color.blue;
			if(routes != null)
			{
				for(int i = 0; i < routes.Length; ++ i)
				{
					if(routes[i].spot1 != null && routes[i].spot2 != null)
					{
						Gizmos.DrawLine(routes[i].spot1.transform.position, routes[i].spot2.transform.position);
					}
				}
			}
		}
	}
}
