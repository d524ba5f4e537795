/*
 * References to the guide popup's button, text, bubble and character.
 */
using UnityEngine;

namespace ObvaLin
{
	public class TutorialPop : MonoBehaviour
	{
		public PPSpriteButton buttonNext;
		public PPTextMesh text;
		public PPSprite bubble;
		public GameObject Anna;
	}
}
