/*
 * Lot view for a building site that places builder workers on its ManIslandWorker islands.
 * AddWorkers spawns and activates them all at once. AddWorkersCoroutine handles the islands one at
 * a time: it waits for textures, plays an appear effect and fades each worker in before activating
 * its island. Both methods record each island in _peopleIslands.
 */
using ObvaLin.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObvaLin
{
	public class BuildGroundLotUI : LotUI
	{
		public IEnumerator removeCoroutine
		{
			get { return _removeCoroutine; }
			set { _removeCoroutine = value; }
		}

		/// <summary>
		/// Raises the lot opacity by 2 per second, which takes about 0.5 s from 0 to 1.
		/// </summary>
		public IEnumerator ShowFromOpacity()
		{
			while (lotOpacityController.opacity < 1f)
			{
				lotOpacityController.opacity += Time.deltaTime * 2f;
				yield return null;
			}
		}

		public void AddWorkers()
		{
			ManIslandBase[] islands;
			PrepareWorkers(out islands);
			ManSpawnDelegate spawner = new SingleManSpawnHelper("ManBuilder").Create;
			for (int i = 0; i < islands.Length; i++)
			{
				ManIslandBase island = islands[i];
				_peopleIslands.Add(island);
				island.SpawnMan(spawner, lotOpacityController, this);
				island.Activate();
			}
		}

		public IEnumerator AddWorkersCoroutine()
		{
			ManIslandBase[] islands;
			PrepareWorkers(out islands);
			GameObject prefab = MainGame.current.manAppearEffectPrototype;
			ManSpawnDelegate spawner = new SingleManSpawnHelper("ManBuilder").Create;
			for (int i = 0; i < islands.Length; i++)
			{
				ManIslandBase island = islands[i];
				_peopleIslands.Add(island);
				ManBase man = island.SpawnMan(spawner, lotOpacityController, this);
				man.opacity = 0f;
				while (PPTextureManager.current.isLoading)
					yield return null;
				GameObject effectObj = UnityEngine.Object.Instantiate(prefab);
				Transform effectTr = effectObj.transform;
				effectTr.parent = man.transform;
				effectTr.localPosition = Vector3.zero;
				effectTr.localScale = Vector3.one;
				float t = 0f;
				// At 60 fps the fade takes about 15 frames. Its last t / 0.25 can pass 1, so
				// opacity is then set to exactly 1.
				while (t < 0.25f)
				{
					yield return null;
					t += Time.deltaTime;
					man.opacity = t / 0.25f;
				}
				man.opacity = 1f;
				island.Activate();
			}
			_addCoroutine = null;
		}

		void PrepareWorkers(out ManIslandBase[] islands)
		{
			islands = GetComponentsInChildren<ManIslandWorker>();
		}
	}
}
