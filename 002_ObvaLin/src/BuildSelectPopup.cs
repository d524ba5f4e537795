/*
 * Fills the build-selection popup with one BuildSelectBlock per lot waiting to be built, at most
 * five. The blocks are stacked downward from the container origin and tied to the popup's opacity
 * controller.
 */
using RalteNex;
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	public class BuildSelectPopup : RolloutPopup
	{
		public Transform blockContainer;
		public float blockSpacing;
		public BuildSelectBlock blockPrototype;

		private Transform[] _slots;

		protected override void OnConfigureContent()
		{
			Vector3 position = Vector3.zero;
			_slots = new Transform[5];
			int count = Mathf.Min(GameCore.current.lotsWaitingToBuild.Count, _slots.Length);
			for (int i = 0; i < count; i++)
			{
				BuildSelectBlock block = Object.Instantiate(blockPrototype);
				if (i == 0)
					block.transform.localScale = new Vector3(10f, 10f, 10f);
				block.Configure(this, GameCore.current.lotsWaitingToBuild[i]);
				Transform tr = block.transform;
				tr.parent = blockContainer;
				tr.localPosition = position;
				tr.localScale = Vector3.one;
				tr.GetComponent<PPOpacityController>().opacityController = opacityController;
				_slots[i] = tr;
				// Each block sits blockSpacing lower and 0.01 lower in z. With spacing 2, the
				// third block is at (0, -4, -0.02).
				position.y -= blockSpacing;
				position.z -= 0.01f;
			}
		}
	}
}
