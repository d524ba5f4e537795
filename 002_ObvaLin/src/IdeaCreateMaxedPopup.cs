/*
 * Shows progress toward a lot's next medal and, when a medal completes, leads into a reward
 * roulette. MakeData can work out the outcome ahead of time: whether a medal just completed,
 * whether it is a treasure, the spin, and the gold amount. SetData stores that result so OnOpen,
 * Start and the roulette handlers reuse it. Without stored data they recompute the same values
 * from the lot. When a medal completes, Start rewires the continue button to open a resource
 * roulette or a gold roulette. Closing the roulette collects the reward and finishes the popup.
 */
using UnityEngine;
using System.Collections;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
	public class IdeaCreateMaxedPopup : IdeaCreatePopupBase 
	{

		public PPSprite nextMedalSprite;

		public string[] nextMedalSprites;
	
		public Roulette rouletteResPrototype;

		public Roulette rouletteGoldPrototype;

		public Roulette rouletteGoldTurtlePrototype;
	
		public YouHaveEarnedPopup youHaveEarnedPopupPrototype;

		/// <summary>
		/// Percent chance, out of 100, that the gold reward uses the turtle roulette.
		/// </summary>
		public int turtleChance;

		public PPAudioClipAlias sound;

		public PPAudioClipAlias soundComplete;
	
		private Roulette _roulette;

		/// <summary>
		/// When false, _data is ignored and every value is recomputed from the live lot state.
		/// </summary>
		private bool _dataSet;
		private IdeaCreatePopupData _data;

		/// <summary>
		/// If the lot is not found, data stays at its defaults with no spin. A medal counts as just
		/// completed when medalItemsCount is an exact multiple of LotItemsPerMedal and the lot
		/// already has a medal.
		/// </summary>
		public override void MakeData(ItemAtField item, out IdeaCreatePopupData data)
		{
			data = new IdeaCreatePopupData();
			
			Lot currentLot = GameCore.current.FindLot(item.zoneIndex, item.lotIndex);

			if (currentLot == null)
				return;

			data.justMaxed = (currentLot.medalItemsCount%GameData.Tables.LotItemsPerMedal == 0)
				&& currentLot.medal != Lot.MedalsType.None;
			
			data.treasure = currentLot.medal == Lot.MedalsType.Treasure;
			
		
			if (data.justMaxed) {
				
				if (! data.treasure) {
					
					rouletteResPrototype.MakeSpin (out data.spin);
					data.hasSpin = true;

				} else {
					
					// Range(0,100) returns 0..99, so turtles come turtleChance times in 100.
					data.hasTurtles = Random.Range (0, 100) < turtleChance;
					
					(data.hasTurtles ? rouletteGoldTurtlePrototype : rouletteGoldPrototype).MakeSpin (out data.spin);
					
					data.hasSpin = true;
					
					// Gold is double the zone price rounded to the nearest 100, with a floor of
					// 100. Example: price 740 gives 1480 and then 1500; price 20 gives 40, which
					// rounds to 0 and is raised to 100.
					int basePrice = GameCore.current.GetZone(MiniGame.ZoneIndex).GetPrice() * 2;
				
					data.gold = Mathf.Max(Mathf.RoundToInt(basePrice/100f)*100, 100);
			
				}
			}
		
		}	
		
		public override void SetData(ref IdeaCreatePopupData data) {
			
			_data = data;
			_dataSet = true;

		}

		protected override void OnOpen()
		{
			base.OnOpen();

			var currentLot = GameCore.current.FindLot(_item.zoneIndex, _item.lotIndex);

			if (currentLot == null)
				return;
			
			// Same test as in MakeData, recomputed here when no data was set.
			bool justMaxed = 
				_dataSet ? _data.justMaxed : (
				currentLot.medalItemsCount%GameData.Tables.LotItemsPerMedal == 0
				&& currentLot.medal != Lot.MedalsType.None);
								   
			GlobalSingleton<PPSoundManager>.current.PlaySound( justMaxed ? soundComplete : sound );  
		}

		protected override IEnumerator Start()
		{
			yield return StartCoroutine(base.Start());

			var currentLot = GameCore.current.FindLot(_item.zoneIndex, _item.lotIndex);
			if (currentLot == null)
				yield break;
			
			continueButtonText.text = Localization.GetMessage("Main.Ok");
			
			ideaName.text = "“" + GameData.Tables.zones[currentLot.zoneIndex].lots[currentLot.lotIndex].GetTitle() + "”";
			
			iconSprite.Play( "icons_" + _item.type);
			
			bool justMaxed = 
				_dataSet ? _data.justMaxed : (
				currentLot.medalItemsCount%GameData.Tables.LotItemsPerMedal == 0
				&& currentLot.medal != Lot.MedalsType.None);

			bool treasure =  _dataSet ? _data.treasure : currentLot.medal == Lot.MedalsType.Treasure;
			if(justMaxed)
			{
				if (!treasure) {// just res

					// Clamp keeps the medal value a valid index. The resource case shows the entry
					// one before the current medal; the other cases use the medal value itself.
					nextMedalSprite.Play(nextMedalSprites[Mathf.Clamp((int)currentLot.medal - 1, 0, nextMedalSprites.Length - 1)]);
					StartCoroutine(PlayParticle());
					nextMedalSprite.opacity = 1;
					levelsLeftText.text = Localization.GetMessage("Main.NewMedal");
					continueButtonText.text = Localization.GetMessage("Main.GetReward");
					continueButton.Tap = ShowRouletteRes;
				}
				else {

					nextMedalSprite.Play(nextMedalSprites[Mathf.Clamp((int)currentLot.medal, 0, nextMedalSprites.Length - 1)]);
					StartCoroutine(PlayParticle());
					nextMedalSprite.opacity = 1;
					levelsLeftText.text = Localization.GetMessage("Main.NewReward");
					continueButtonText.text = Localization.GetMessage("Main.GetReward");
					continueButton.Tap = ShowRouletteGold;
				}
			}
			else
			{
				nextMedalSprite.Play(nextMedalSprites[Mathf.Clamp((int)currentLot.medal, 0, nextMedalSprites.Length - 1)]);
				// From the Gold medal upward, the text switches to the until-next-reward message.
				if((int)currentLot.medal >= (int)Lot.MedalsType.Gold)
				{
					levelsLeftText.text = Localization.GetMessage("Main.UntilNextReward");
				}
			}
			
			// Passes progress within the current medal, so a just-completed medal passes 0 and
			// fills the last step.
			StartCoroutine(UpdateFillBar(currentLot.medalItemsCount%GameData.Tables.LotItemsPerMedal, false, false));
		}

		private void ShowRouletteRes(PPButtonBase b) {
			
			// The roulette is placed at world z -10. Applying the stored spin makes it show the
			// outcome decided in MakeData.
			_roulette = Instantiate (rouletteResPrototype, new Vector3 (0, 0, -10), Quaternion.identity);
			
			if (_dataSet && _data.hasSpin) {
				_roulette.SetSpin (ref _data.spin);
			}
			
			_roulette.okButton.Tap = RouleteResCloseTap;

		}

		/// <summary>
		/// The game is finished before the roulette's reward is collected.
		/// </summary>
		private void RouleteResCloseTap(PPButtonBase b) {
			
			FinishGame (b);
			_roulette.Collect (b);

		}

		private void ShowRouletteGold(PPButtonBase b) {
			
			// Stored data decides turtles when present; otherwise a fresh roll against
			// turtleChance is made here.
			if ((_dataSet && _data.hasTurtles) || (! _dataSet && Random.Range (0, 100) < turtleChance)) {//Show turtles
				_roulette = Instantiate (rouletteGoldTurtlePrototype, new Vector3 (0, 0, -10), Quaternion.identity);
			}
			else {//Show good roulette 
				_roulette = Instantiate (rouletteGoldPrototype, new Vector3 (0, 0, -10), Quaternion.identity);
			}	

			if (_dataSet && _data.hasSpin) {
				_roulette.SetSpin (ref _data.spin);
			}

			// Stored gold is reused; otherwise it is recomputed with the same rounding rule as
			// MakeData.
			if (_dataSet) {
				_roulette.goldToGive = _data.gold;
			}
			else {

				int basePrice = GameCore.current.GetZone(MiniGame.ZoneIndex).GetPrice() * 2;
				
				int gold = Mathf.Max(Mathf.RoundToInt(basePrice/100f)*100, 100);

				_roulette.goldToGive = gold;
			}
			
			_roulette.okButton.Tap = RouleteGoldCloseTap;

		}

		private void RouleteGoldCloseTap(PPButtonBase b) {
			
			// Both reward types end the same way: collect, then finish.
			_roulette.Collect (b);
			
			if (_roulette.rewardType == Roulette.ResourceType.Gold) {//Just close game, cause we gives coins
				
				FinishGame (b);

			}else {

				FinishGame (b);
			}
			
		}
		
		
		/// <summary>
		/// Unlike the base version, the bar particle is attached to the medal sprite, at local z -3
		/// and unit scale.
		/// </summary>
		public override IEnumerator PlayParticle()
		{
			yield return StartCoroutine(WaitScaleEnd());
			
			GameObject particle = Instantiate(newLevelParticle);
			
			particle.transform.parent = iconSprite.transform;
			particle.transform.localPosition = new Vector3(0, 0, -3);
			
			particle = Instantiate(newLevelBarParticle);
			
			particle.transform.parent = nextMedalSprite.transform;
			particle.transform.localPosition = new Vector3(0, 0, -3);
			particle.transform.localScale = Vector3.one;
		}
		
		/// <summary>
		/// crop.right hides that many pixels from the right edge. Example: width 300 and 5 items
		/// per medal give 60 per step. Progress 2 starts with 240 hidden and animates to 180.
		/// Progress 0 starts at 60 and fills to 0. Maxed shows the bar full with no animation.
		/// </summary>
		public IEnumerator UpdateFillBar(int levelProgress, bool isMaxed, bool maxLevelJustReached)
		{
			int partPerProgLevel = (int)fillBar.width/GameData.Tables.LotItemsPerMedal;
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
				baseCrop = (GameData.Tables.LotItemsPerMedal - levelProgress + 1)*partPerProgLevel;
				crop = (GameData.Tables.LotItemsPerMedal - levelProgress)*partPerProgLevel;
			}
			
			fillBar.crop = new RectOffset(0, baseCrop, 0, 0);
			fillBar.UpdateCrop();
			
			// The bar fills at three steps per second.
			float fillSpeed = partPerProgLevel * 3;
			
			yield return StartCoroutine(WaitScaleEnd());
			
			// A float is accumulated separately because the crop stores ints; the loop stops once
			// the truncated value reaches the target.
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
		}
	}
}
