/*
 * Builds the zone selection list with one row per zone, stacked downward by blockSpacing and kept
 * in _slots by zone index. Unlocked zones and the first locked zone get purchasable rows, built
 * from blockPrototype below index 5 and from the medals prototype after that, while later locked
 * zones get locked rows. While alive the popup listens to GameCore.ZoneUnlocked, and when a zone
 * unlocks it swaps the next slot's locked row for a purchasable one in the same place.
 */
using System;
using UnityEngine;
using System.Collections;
using ObvaLin;
using ObvaLin.GameData;
using ObvaLin.Core;

namespace ObvaLin
{

	public class ZoneSelectPopup:RolloutPopup
	{

		public Transform blockContainer;
		public float blockSpacing=5;
		
		public ZoneSelectBlock blockPrototype;
		public ZoneSelectMedalsBlock medalsBlockProtype;
		public ZoneSelectLockedBlock lockedBlockPrototype;

		public ZoneSelectUnlockPopup unlockPopupPrototype;
		
		Transform[] _slots;
		
		protected override void OnConfigureContent ()
		{
			// The close button appears at once past the mini-game intro stage or its sub-stage 6;
			// otherwise WaitForTutorialStage shows it later.
			if(GlobalSingleton<GameCore>.current.tutorialData.stage>Tutorial.TUTORIAL_INTRO_MINI||
				GlobalSingleton<GameCore>.current.tutorialData.subStage>6)
				closeButton.gameObject.SetActive(true);
			else
				StartCoroutine(WaitForTutorialStage());
	
			GameCore	gameCore=GlobalSingleton<GameCore>.current;


			// Cleared at the first locked zone, so only that locked zone gets a purchasable row;
			// with zones 0 and 1 unlocked, zone 2 gets a block and zones 3 onward get locked rows.
			Boolean	firstLocked=true;
			Vector3	p=Vector3.zero;

			_slots=new Transform[Tables.MaxZones];

			for(Int32 i=0;i<Tables.MaxZones;i++)
			{
				var	zone=gameCore.GetZone(i);
				
				Transform	lastTransform;

				if(zone.isUnlocked||firstLocked)
				{
					if(!zone.isUnlocked)
						firstLocked=false;

					lastTransform=CreateBlock(i,zone);
				}
				else
				{
					var	b=Instantiate(lockedBlockPrototype);
					
					b.Configure(i);
					lastTransform=b.transform;
				}
				
				lastTransform.parent=blockContainer;
				lastTransform.localPosition=p;
				lastTransform.localScale=Vector3.one;
				lastTransform.GetComponent<PPOpacityController>().opacityController=opacityController;
				
				_slots[i]=lastTransform;

				p.y-=blockSpacing;
				// Each row also steps 0.01 along z, so no two rows share a depth.
				p.z-=0.01f;
			}

			// Removed again in OnDestroy.
			gameCore.ZoneUnlocked.AddListener(OnZoneUnlocked);
		}
		
		/// <summary>
		/// A purchasable row for the zone at index i, configured but not yet placed.
		/// </summary>
		Transform	CreateBlock(Int32 i,Zone zone)
		{
			Transform	lastTransform;

			if(i < 5)
			{
				var	b=Instantiate(blockPrototype);
				
				if(i==0)
				{
					// This scale is overwritten by the callers' Vector3.one assignment, so it
					// has no lasting effect.
					b.transform.localScale=new Vector3(10,10,10);
				}

				b.Configure(this,zone);
				lastTransform=b.transform;
			}
			else
			{
				var	b=Instantiate(medalsBlockProtype);
				
				b.Configure(this,zone);
				lastTransform=b.transform;
			}

			return lastTransform;
		}
		
		public IEnumerator WaitForTutorialStage()
		{
			// Polls once per frame; the loop condition is the negation of the one in
			// OnConfigureContent.
			while(GlobalSingleton<GameCore>.current.tutorialData.stage<=Tutorial.TUTORIAL_INTRO_MINI
			      &&GlobalSingleton<GameCore>.current.tutorialData.subStage<=6)
			{
				yield return null;
			}

			closeButton.gameObject.SetActive(true);
		}

		protected override void OnDestroy()
		{
			GameCore	gameCore=GlobalSingleton<GameCore>.current;

			gameCore.ZoneUnlocked.RemoveListener(OnZoneUnlocked);

			base.OnDestroy();
		}

		void	OnZoneUnlocked(Zone zone)
		{
			if(!zone.isUnlocked)
				return;

			Int32	nextIndex=zone.index+1;

			// The ZoneSelectBlock check keeps an existing purchasable row from being rebuilt.
			// Index 5 takes the medals block, as in OnConfigureContent.
			if(nextIndex>=Tables.MaxZones||_slots[nextIndex].GetComponent<ZoneSelectBlock>()!=null)
				return;

			zone=GlobalSingleton<GameCore>.current.GetZone(nextIndex);

			// The replacement takes over the destroyed row's position and its slot.
			Vector3	p=_slots[nextIndex].localPosition;

			Destroy(_slots[nextIndex].gameObject);

			Transform	newTransform=CreateBlock(nextIndex,zone);

			newTransform.parent=blockContainer;
			newTransform.localPosition=p;
			newTransform.localScale=Vector3.one;
			newTransform.GetComponent<PPOpacityController>().opacityController=opacityController;

			_slots[nextIndex]=newTransform;
		}
	}
}
