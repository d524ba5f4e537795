/*
 * Draws a light blue sphere of radius 3 at the object's position as an editor gizmo.
 */
namespace ObvaLin
{
	using UnityEngine;

	[ExecuteInEditMode]
	public class ManSpot : MonoBehaviour 
	{
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.Lerp(Color.blue, Color.white, 0.25f);
			Gizmos.DrawSphere(transform.position, 3);
		}
		
	}
}
