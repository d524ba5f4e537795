/*
 * With debug UI allowed, Start saves the current game, loads the slot named by the static fields,
 * then returns to main_vertical.
 */
using UnityEngine;
using System.Collections;

using LitJson;

using ObvaLin.Core;
using ObvaLin.GameData;

namespace ObvaLin
{
public class ChangeSlotScreen : MonoBehaviour
{
	public const string	sceneName = "change_slot";
	/// <summary>
	/// Set before this scene loads; Start reads it.
	/// </summary>
	public static int	newSlotIndex;
	public static string subSlot;

	IEnumerator Start()
	{
		if (GameCore.allowDebugUI) {
			SaveOperationResult saveResult = DataManager.current.Save(GameCore.current);
			// Polls once per frame so the save finishes before the load starts.
			while (!saveResult.IsCompleted) {
				yield return null;
			}

			SaveOperationResult loadResult = DataManager.current.Load(
				GameCore.MakeId(newSlotIndex, subSlot),
				delegate(JsonReader reader) {
					if (reader == null) {
						// If no save is found, a new game starts only when no sub-slot is given.
						if (string.IsNullOrEmpty(subSlot)) {
							GameCore.current.StartNew();
						}
					} else {
						GameCore.current.ReadJson(reader);
					}
					DataManager.currentSlot = newSlotIndex;
				}
			);

			while (!loadResult.IsCompleted) {
				yield return null;
			}
		}

		Application.LoadLevel("main_vertical");
		yield break;
	}
}
}
