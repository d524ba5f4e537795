/*
 * Asks whether to unlock a zone and lets the player pay in either coins or pearls. OnConfigure
 * fills the title, description and prices from Tables, falling back to zone 0 when the caller set
 * none, and disables the coin button while the player has fewer items than the zone's
 * ideasRequired. For an already unlocked zone, either tap just closes. Otherwise a successful
 * spend sets unlocked, marks the category tutorial passed, unlocks the zone and closes, while a
 * failed spend opens the matching buy offer at z − 5 and leaves this popup open.
 */
using System;
using UnityEngine;
using System.Collections;
using ObvaLin;
using ObvaLin.GameData;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
	public class ZoneSelectUnlockPopup:Popup
	{
		public PPButtonBase yesButton;
		public PPButtonBase noButton;
		public PPButtonBase pearlsButton;
		
		public PPTextMesh titleText;
		public PPTextMesh descriptionText;
		
		public PPTextMesh warningText;

		public PPOpacityController priceOpacity;
		public PPOpacityController warningOpacity;

		public PPTextMesh priceText;
		public PPTextMesh pearlsText;
		
		public HorizontalLayout pearlsLayout;
		
		public PPSprite icon;
		public PPSpriteBundle unloadBundle;
		
		/// <summary>
		/// Set by the caller before configuring; afterwards unlocked reports whether a tap here
		/// performed the unlock.
		/// </summary>
		[System.NonSerialized]
		public Zone	zone;

		[System.NonSerialized]
		public Boolean	unlocked;

		protected override void OnConfigure()
		{
			GameCore	gameCore=GlobalSingleton<GameCore>.current;
		
			if(zone==null)
				zone=gameCore.GetZone(0);
				
			icon.Play(Tables.zones[zone.index].icon);
				
			titleText.text=string.Format(Localization.GetMessage("Main.OpenQuestion"),Tables.zones[zone.index].GetTitle());
			descriptionText.text=string.Format(Localization.GetMessage("Main.ItWillAllowToBuild"),Tables.zones[zone.index].GetTitle()).Wrap(26);
		
			priceText.text=Tables.zones[zone.index].unlockPrice.ToString(Tables.numberFormat);

			// The snapshot is taken before pearlsText changes and is handed to LayoutCenter after
			// the change.
			var	m=pearlsLayout.Snapshot();

			pearlsText.text=Localization.GetMessage("Main.RightNow")+" "+Tables.zones[zone.index].pearlsRequired.ToString(Tables.numberFormat);

			pearlsLayout.LayoutCenter(m);

			var	difference=Tables.zones[zone.index].ideasRequired-gameCore.GetTotalItems();

			// Short of ideas: the warning replaces the price, and the coin button is disabled with
			// no tap handler. Otherwise the warning text is filled in but kept hidden.
			if(difference > 0)
			{
				warningText.text=string.Format(Localization.GetMessage("Main.NotEnoughIdeas"),difference,difference.Decline(Localization.GetMessage("Main.Idea.Nom"),Localization.GetMessage("Main.Idea.Sing"),Localization.GetMessage("Main.Idea.Plur")));
				priceOpacity.opacity=0;
				warningOpacity.opacity=1;
				yesButton.IsEnabled = false;
			}
			else
			{
				warningText.text=string.Format(Localization.GetMessage("Main.NotEnoughCompleted"),Tables.zones[zone.index].ideasRequired);
				priceOpacity.opacity=1;
				warningOpacity.opacity=0;
				yesButton.Tap=OnYesTap;
			}
		
			noButton.Tap=CloseHandler;
			pearlsButton.Tap=OnPearlsTap;
		
			unloadBundle.Preload();
			unloadBundle.RequireUnload();


			Int32 coinPrice = Tables.zones[zone.index].unlockPrice;

			// Blinks the coin button only during the new-category tutorial step, and only when the
			// player can already afford the price.
			if(GlobalSingleton<GameCore>.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY && GlobalSingleton<GameCore>.current.coins >= coinPrice)
			{
				StartCoroutine(StartBlinkingYesButton());
			}
		}

		/// <summary>
		/// Alternates hover and normal sprites every 0.2 s, plus one frame, while the tutorial
		/// stage is before the mini-game intro or at the new-category step. The yesButton null
		/// checks end the loop once the button has been destroyed.
		/// </summary>
		public IEnumerator StartBlinkingYesButton()
		{
			PPSpriteButton yesButtonSprite = yesButton as PPSpriteButton;


			while(GlobalSingleton<GameCore>.current.tutorialData.stage < Tutorial.TUTORIAL_INTRO_MINI || GlobalSingleton<GameCore>.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY)
			{
				if(yesButton == null)
				    yield break;

				yesButtonSprite.GetComponent<PPSprite>().Play(yesButtonSprite.HoverState);
			
				yield return new WaitForSeconds(0.2f);

				if(yesButton == null)
				    yield break;

				yesButtonSprite.GetComponent<PPSprite>().Play(yesButtonSprite.NormalState);

				yield return new WaitForSeconds(0.2f);
			
				yield return null;
			}
		}

		void	OnYesTap(PPButtonBase obj)
		{
			if(zone.isUnlocked)
			{
				Close();
				return;
			}
				
			// The idea count is checked again here, and a shortfall returns silently.
			if(Tables.zones[zone.index].ideasRequired>GlobalSingleton<GameCore>.current.GetTotalItems())return;
			
			if(!GlobalSingleton<GameCore>.current.SpendCoins(Tables.zones[zone.index].unlockPrice))
			{
				GoldBuyPopup.Offer(transform.position.z-5);
				return;
			}

			// The tutorial advances before the zone is unlocked.
			if(GlobalSingleton<GameCore>.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY)
			{
				MainGame.current.tutorial.NextStep();
			}
			unlocked=true;

			GlobalSingleton<GameCore>.current.tutorialData.categoryPassed=true;
			
			zone.Unlock();
			
			Close();
		}
		
		void	OnPearlsTap(PPButtonBase obj)
		{
			if(zone.isUnlocked)
			{
				Close();
				return;
			}
				
			// The pearl path has no idea-count check; SpendPearls is also given "unlock" and the
			// zone name.
			if(!GlobalSingleton<GameCore>.current.SpendPearls(Tables.zones[zone.index].pearlsRequired,"unlock",Tables.zones[zone.index].name))
			{
				PearlBuyPopup.Offer(transform.position.z-5);
				return;
			}
			
			unlocked=true;
			
			zone.Unlock();

			GlobalSingleton<GameCore>.current.tutorialData.categoryPassed=true;
			
			Close();
		}
	}
}
