/*
 * Starts a new GameCore session when the scene loads, then switches to the "main_vertical" scene.
 */
using UnityEngine;

namespace ObvaLin
{
	public class ResetScreen : MonoBehaviour
	{
		public const string sceneName = "reset";

		void Start()
		{
			GlobalSingleton<ObvaLin.Core.GameCore>.current.StartNew();

			Application.LoadLevel("main_vertical");
		}
	}
}
