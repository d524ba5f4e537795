/*
 * Shows what one collected item did for a lot that is not yet maxed: a new lot, an upgrade step,
 * or a new visitor level. Start reads the lot before the base start runs, choosing the sound
 * OnOpen will play and, for existing or maxed lots, setting up the boy animation. After the base
 * start it fills texts and stats, launches particles, and animates the fill bar. The first
 * completed level can hand control to the upgrades tutorial; the fill-bar coroutine then waits
 * until the tutorial stage returns.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
	public class IdeaCreatePopup : IdeaCreatePopupBase 
	{

		public GameObject levelUpStatsObjects;

		public PPTextMesh levelUpDurationText;
		
		public PPTextMesh levelUpIncomeText;
	
		public ManLWF boyLwf;

		public GameObject hideWhenCreated;
		public GameObject showWhenCreated;

		public PPAudioClipAlias sound;

		public PPAudioClipAlias soundNew;

		public PPAudioClipAlias soundComplete;

		[NonSerialized]
		private PPAudioClipAlias _currentSound;
		
		protected override void OnOpen()
		{
			base.OnOpen();
			GlobalSingleton<PPSoundManager>.current.PlaySound(_currentSound); 
		}
		
		protected override IEnumerator Start()
		{
			bool configureLwf = false;

			Lot currentLot = GameCore.current.FindLot(_item.zoneIndex, _item.lotIndex);

			int levelProgress = 0;
			int levelsLeft = 0;
			if (currentLot != null) {
				// Example with 5 items per level: itemCount 7 gives progress 2 with 3 left.
				// itemCount 10 gives progress 0 with all 5 left, meaning a level was just
				// completed.
				levelProgress = currentLot.itemCount%GameData.Tables.LotItemsPerLevel;
				levelsLeft = GameData.Tables.LotItemsPerLevel - levelProgress;
				
				// A brand-new lot skips the boy animation unless the item is maxed.
				if (_item.isMaxed || currentLot.itemCount != 0) {
					configureLwf = true;
				}
				
				if (currentLot.itemCount == 0) // new one
					_currentSound = soundNew;
				else if(levelsLeft == GameData.Tables.LotItemsPerLevel) // level uped
					_currentSound = soundComplete;
				else
					_currentSound = sound;
			}
					
			if (configureLwf) {	
				boyLwf.Configure(null, opacityController, null);
				
				boyLwf.lwfName = "BoyBlue";
				
				boyLwf.Preload();
				
				boyLwf.SetState ("idle");
				boyLwf.opacity = 0.6f;
				
				boyLwf.flip = true;
				
				// The root movie is advanced 4 frames when it loads and then stopped, so the boy
				// holds a still idle frame.
				boyLwf.lwfObject.AddMovieLoadHandler("movie_root", (m) => m.StepFrames(4));
					
				boyLwf.lwfObject.StopMovie("movie_root"); 
			}
				
			yield return StartCoroutine(base.Start());
			
			//there might be no new lot....
			if (currentLot == null)
				yield break;
			

			continueButtonText.text = Localization.GetMessage("Main.Ok");
			
			ideaName.text = "“" + GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].GetTitle() + "”";
			
			iconSprite.Play( "icons_" + _item.type);

			// Default text, overwritten below for maxed lots and level-ups.
			levelsLeftText.text = String.Format(Localization.GetMessage("Main.TillNVisitor"), (currentLot.availableLevel+2).ToString());
			
			if (_item.isMaxed)
			{//Show stuff for max level
				hideWhenCreated.SetActive(true);
				levelsLeftText.text = Localization.GetMessage("Main.MaxVisiotrs");
			}
			else if(currentLot.itemCount!=0)
			{//Show stuff for lot that was already created
				// A level was just completed. Income and duration gains are the differences
				// between the previous and current level table entries, so availableLevel must be
				// at least 1. Example: cpm 3 to 5 shows "+2.0/" followed by the minutes text.
				if(levelsLeft==GameData.Tables.LotItemsPerLevel)
				{
					hideWhenCreated.SetActive(true);
					levelsLeftText.gameObject.SetActive(false);
					float lastLevelCmp = GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].levels[currentLot.availableLevel-1].cpm;
					float currLevelCmp = GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].levels[currentLot.availableLevel].cpm;
					float diffCmp = currLevelCmp - lastLevelCmp;
					int lastLevelDur = GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].levels[currentLot.availableLevel-1].awake;
					int currLevelDur = GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].levels[currentLot.availableLevel].awake;
					float diffDur = currLevelDur - lastLevelDur;
					
					levelUpStatsObjects.SetActive(true);
					
					levelUpIncomeText.text = "+" + diffCmp.ToString() + ".0/" + Localization.GetMessage("Main.Minutes");
					levelUpDurationText.text = "+" + diffDur.ToString() + Localization.GetMessage("Main.Minutes");
					
					boyLwf.opacity = 1f;
					ideaCreatedText.text = Localization.GetMessage("Main.NewVisitor") + "!";
					StartCoroutine(BoyDrink());
				}
				else//Show upgrade text only
				{
					hideWhenCreated.SetActive(true);
					ideaCreatedText.text = Localization.GetMessage("Main.YouUpgrading");
				}
			}
			else//Show stuff for just created lot
			{
				lotNameCreated.text = GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].GetTitle();
				showWhenCreated.SetActive(true);
			}

			// Particles play for a new lot, or for a completed level that is not the Max level on
			// a non-maxed item.
			if (currentLot.itemCount == 0)
				StartCoroutine(PlayParticle());
			else if(levelProgress == 0  && currentLot.availableLevel != (int)GameData.Levels.Max && !_item.isMaxed)
				StartCoroutine(PlayParticle());
	
			// update fill bar:

			if (_item.isMaxed) {
				
				// A maxed item shows the bar full at once.
				yield return StartCoroutine(UpdateFillBar(levelProgress, _item.isMaxed, false));
				
			}
			else if(levelProgress==0 &&  currentLot.itemCount != 0)	{
				// The visitor cap is reached once the total items reach MaxLotItems.
				bool maxLevelJustReached = currentLot.itemCount>=GameData.Tables.MaxLotItems;
				yield return StartCoroutine(UpdateFillBar(levelProgress, _item.isMaxed, maxLevelJustReached));
				if(maxLevelJustReached)
				{
					boyLwf.opacity = 1f;
					levelsLeftText.text = Localization.GetMessage("Main.MaxVisiotrs");
				}
			}
			else
			{
				// A new lot gets no fill-bar update. A partial step is animated without waiting
				// for it to finish.
				if(currentLot.itemCount != 0) {
					StartCoroutine(UpdateFillBar(levelProgress, _item.isMaxed, false));
				}	
			}
		}
		
		/// <summary>
		/// Loops while the boy still exists. It plays the drink state at a random speed, then
		/// returns to a still idle frame and waits 8 or 9 seconds; the integer Range excludes 10.
		/// </summary>
		public IEnumerator BoyDrink()
		{
			while(boyLwf)
			{
				using(ManState drink = boyLwf.SetStateAndWatch("drink"))
				{
					boyLwf.lwfObject.PlayMovie("movie_root");
					Utilities.RandomizeSpeed(boyLwf);
					while(!drink.isFinished)
						yield return null;
				}
				if(boyLwf)
				{
					boyLwf.SetState("idle");
					boyLwf.lwfObject.AddMovieLoadHandler("movie_root", (movie) => movie.StepFrames(4));
					boyLwf.lwfObject.StopMovie("movie_root"); 
				}
				yield return new WaitForSeconds(UnityEngine.Random.Range(8, 10));
			}
		}
			
			
		/// <summary>
		/// The bar particle goes on the boy at half scale. The boy also gets a pulsing scale from
		/// its current size up to 1.2 times, with one-second pauses.
		/// </summary>
		public override IEnumerator PlayParticle()
		{
			yield return StartCoroutine(WaitScaleEnd());
			
			Transform boy = boyLwf.transform;
			
			GameObject particle = Instantiate(newLevelParticle);
			
			particle.transform.parent = iconSprite.transform;
			
			particle.transform.localPosition = new Vector3(0, 0, -3);
			particle = Instantiate(newLevelBarParticle);

			particle.transform.parent = boy;
			particle.transform.localPosition = Vector3.zero;
			particle.transform.localScale = new Vector3(0.5f, 0.5f, 1);

			AnimateionScaleWithPause anim = boy.gameObject.AddComponent<AnimateionScaleWithPause> ();
			anim.shouldStop = false;
			anim.scaleMin = boy.localScale.x;
			anim.scaleMax = anim.scaleMin * 1.2f;
			anim.speedInSec = 0.5f;
			anim.pauseSeconds = 1;
		}
		
		public IEnumerator UpdateFillBar(int levelProgress, bool isMaxed, bool maxLevelJustReached)
		{
			// The first completed level before the upgrades tutorial is passed blocks the continue
			// button until the tutorial is summoned below.
			if (!GameCore.current.tutorialData.upgradesPassed && levelProgress == 0) {
				this.continueButton.enabled = false;
			}

			// Same cropping and fill arithmetic as the maxed popup, but per LotItemsPerLevel.
			int partPerProgLevel = (int)fillBar.width/GameData.Tables.LotItemsPerLevel;
			int crop = 0;
			int baseCrop = 0;

			if(isMaxed)
			{
				crop = baseCrop = 0;
			}
			else if(levelProgress==0)
			{
				crop = 0;
				baseCrop = partPerProgLevel;
			}
			else
			{
				baseCrop = (GameData.Tables.LotItemsPerLevel - levelProgress + 1)*partPerProgLevel;
				crop = (GameData.Tables.LotItemsPerLevel - levelProgress)*partPerProgLevel;
			}

			fillBar.crop = new RectOffset(0, baseCrop, 0, 0);
			fillBar.UpdateCrop();
			
			float fillSpeed = partPerProgLevel * 3;

			yield return StartCoroutine(WaitScaleEnd());
			
			float right = fillBar.crop.right;
			while(fillBar.crop.right > crop)
			{
				right -= fillSpeed*Time.deltaTime;
				fillBar.crop = new RectOffset(
						0, 
						(int)right, 
						0, 
						0
						);
				fillBar.UpdateCrop();
				yield return null;
			}
				
				// Captured before the tutorial switches stages, so the wait below ends only when
				// the tutorial returns to this stage.
				int lastStage = GameCore.current.tutorialData.stage;

		if (
				!GameCore.current.tutorialData.upgradesPassed &&
				levelProgress == 0)
			{
				GameCore.current.tutorialData.StoreStage();
				
				GameCore.current.tutorialData.stage = Tutorial.TUTORIAL_UPGRADES;
				GameCore.current.tutorialData.subStage = 0;

				StartCoroutine(MiniGame.current.tutorial.SummonAnna());

				this.continueButton.enabled = true;
			}

			// If no tutorial was started, the stage is unchanged and this returns at once.
			while (GameCore.current.tutorialData.stage!=lastStage) {
				yield return null;
			}
		}
	}
}
