/*
 * Writes the ideas, medals and hats counts of a SocialIdeasReport into three text labels.
 */
using UnityEngine;

namespace ObvaLin
{
	public class CarPopupSocial : MonoBehaviour
	{
		public PPTextMesh ideasCountLabel;
		public PPTextMesh medalsCountLabel;
		public PPTextMesh hatsCountLabel;

		public void Set(ref SocialIdeasReport report)
		{
			ideasCountLabel.text = report.ideas.ToString();
			medalsCountLabel.text = report.medals.ToString();
			hatsCountLabel.text = report.hats.ToString();
		}
	}
}
