/*
 * Unity component whose Start coroutine immediately loads the main_vertical scene.
 */
using UnityEngine;
using System.Collections;

using ObvaLin.Core;

namespace ObvaLin
{
public class ChangeSettingsScreen : MonoBehaviour
{
	IEnumerator Start()
	{
		Application.LoadLevel("main_vertical");
		yield break;
	}
}
}
