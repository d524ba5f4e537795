/*
 * Shows the title and icon of a locked zone by table index; it has no button.
 */
namespace ObvaLin
{
	using Core;
	using GameData;
	using UnityEngine;

	public class ZoneSelectLockedBlock : MonoBehaviour
	{
		public PPSprite icon;
		public PPTextMesh zoneLabel;
		
		public void Configure(int index)
		{
			this.zoneLabel.text = Tables.zones[index].GetTitle();
			this.icon.Play(Tables.zones[index].icon);
		}
	}
}
