/*
 * A MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace ObvaLin
{
	public class Screenshooter : MonoBehaviour
	{
	}
}
