/*
 * Runs the end-of-round popup for the minigame. Awake wires the two buttons and disables minigame
 * controls. Start waits for the base popup start, then picks a coin or medal retry price and fills
 * the warning line. It then shows either a row of collected lot icons or a centred coin total, and
 * blinks the finish button when a tutorial is active or the beach needs attention. Finish saves
 * and returns to the main game. Again pays the price and restarts, or sends the player to buy gold
 * or shows an alert.
 */
using UnityEngine;
using System.Collections;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
	public class GameEndPopup : Popup 
	{
		public PPSpriteBundle iconsBundle;
		public PPSpriteButton finishButton, againButton;
		public PPTextMesh coinsCollectedText, goodTryText, youCollectedText, priceText, priceMedalsText, warningText;
		public GameObject fishSprite, coinsPriceContainer, medalsPriceContainer;
		public PPSprite coinsContainer, coinsIcon;
		public Color newBuildingColor;
		public Transform centerObject;
		public float iconMargin = 50f;
		public PPAudioClipAlias sound;

		/// <summary>
		/// Retry cost read in Start from the current zone; it is counted in coins or in medals
		/// depending on _isMedalPrice.
		/// </summary>
		private int _price;
		/// <summary>
		/// Set by SetWarningText when any warning applies; it picks warning text over the fish
		/// sprite and triggers the button blinking in Start.
		/// </summary>
		private bool _needBeachAction;
		private bool _isMedalPrice;

		protected override void Awake()
		{
			base.Awake();
			
			finishButton.Tap = FinishGame;
			againButton.Tap = RestartGame;
			
			MiniGame.current.DisableControls();
		}
		
		protected override IEnumerator Start()
		{
			yield return StartCoroutine(base.Start());
			
			// Zone index 5 charges the retry in medals; every other zone charges coins.
			_isMedalPrice = MiniGame.ZoneIndex == 5;
		
			_price = GameCore.current.GetZone(MiniGame.ZoneIndex).GetPrice();
			
			// Must run before the blink check below, because it is the only place that sets
			// _needBeachAction.
			SetWarningText();
			
			if(_isMedalPrice == false)
			{
				priceText.text = _price.ToString();
				medalsPriceContainer.SetActive(false);
			}
			else
			{
				priceMedalsText.text = _price.ToString();
				coinsPriceContainer.SetActive(false);
			}
				
			if(MiniGame.current.lotsCollectedLastGame.Count>0)//If we have lots that we collected last time we just place them
			{
				coinsContainer.gameObject.SetActive(false);//Coins not needed here
				PlaceIcons();
				goodTryText.text = Localization.GetMessage("Main.GoodJob");
				youCollectedText.text = Localization.GetMessage("Main.Imagined");
			}
			else
			{
				coinsContainer.gameObject.SetActive(true);
				coinsCollectedText.text = MiniGame.current.coinsCollectedLastGame.ToString();
				goodTryText.text = Localization.GetMessage("Main.GoodTry");
				youCollectedText.text = Localization.GetMessage("Main.YouFound");
				PlaceCoinContainer();
			}
			
			// The button blinks if a tutorial stage is running, tutorial steps are queued, or a
			// warning was raised.
			if(GameCore.current.tutorialData.stage!=Tutorial.TUTORIAL_NONE || GameCore.current.tutorialData.queue.Count>0 || _needBeachAction == true)
			{
				StartCoroutine(StartBlinkingFinishButton());
			}
		}
		
		protected override void OnOpen()
		{
			base.OnOpen();
			
			GlobalSingleton<PPSoundManager>.current.PlaySound(sound);
		}
		
		/// <summary>
		/// The three checks run in a fixed order and each match overwrites the text. A pending
		/// visitor therefore wins over an affordable building, which wins over a sleeping lot. Only
		/// the last two set newBuildingColor.
		/// </summary>
		public void SetWarningText()
		{
			warningText.text = string.Empty;
			
			for(int i=0; i<GameCore.current.lots.Count; i++)
			{
				if(GameCore.current.lots[i].state == LotState.Sleeping)
				{
					warningText.text = Localization.GetMessage("Main.BuildingHasClosed");
					_needBeachAction = true;
					break;
				}
			}
			
			if(GameCore.current.lotsWaitingToBuild.Count>0)
			{
				// The warning is raised if at least one waiting lot's table building cost is
				// within the current coins.
				bool canBuild = false;
				
				foreach(Lot lot in GameCore.current.lotsWaitingToBuild)
				{
					if(GameData.Tables.zones[lot.zoneIndex].lots[lot.lotIndex].buildingCost<=GameCore.current.coins)//If we have enough coins to build new lot - show warning
					{
						canBuild = true;
						break;
					}
				}
				
				if(canBuild==true)
				{
					warningText.text = Localization.GetMessage("Main.NewBuildingAvailable");
					warningText.color = newBuildingColor;
					_needBeachAction = true;
				}
			}
			
			for(int i=0; i<GameCore.current.lots.Count; i++)
			{
				// A lot has a new visitor when its level is below its availableLevel and it is not
				// currently in the Building state.
				if(GameCore.current.lots[i].level<GameCore.current.lots[i].availableLevel && GameCore.current.lots[i].state!=LotState.Building)
				{
					warningText.text = Localization.GetMessage("Main.YouHaveNewVisitor");
					warningText.color = newBuildingColor;
					_needBeachAction = true;
					break;
				}
			}
			
			if(_needBeachAction == true)
			{
				warningText.gameObject.SetActive(true);//Need beach action
			}
			else
			{
				fishSprite.gameObject.SetActive(true);//Everithing good, let him go
			}
		}
		
		/// <summary>
		/// Alternates the hover and normal sprite states every 0.2 seconds plus a frame. It loops
		/// until the button object is destroyed, which the null checks detect.
		/// </summary>
		public IEnumerator StartBlinkingFinishButton()
		{
			while(true)
			{
				if(finishButton == null)
				{
					yield break;
				}
				finishButton.GetComponent<PPSprite>().Play(finishButton.HoverState);
				yield return new WaitForSeconds(0.2f);
				
				if(finishButton == null)
				{
					yield break;
				}
				finishButton.GetComponent<PPSprite>().Play(finishButton.NormalState);
				yield return new WaitForSeconds(0.2f);
				yield return null;
			}
		}
		
		/// <summary>
		/// Centres the coin icon, an 18-unit gap and the number inside the box, computed around
		/// world x 0. Example: icon 40, text 60, box 200 gives boxWidth 218, leftover 100, side
		/// margins 50, icon x -39 and text x -1.
		/// </summary>
		public void PlaceCoinContainer()
		{
			float iconWidth = Mathf.Round(coinsIcon.renderer.bounds.size.x);
			float collectedTextWidth = Mathf.Round(coinsCollectedText.renderer.bounds.size.x);
			float iconCoinsMargin = 18f;
			// The margin is added to the box width as well as to the content, so it cancels out of
			// the leftover space.
			float boxWidth = Mathf.Round(coinsContainer.renderer.bounds.size.x) + iconCoinsMargin;
			float leftoverWidth = boxWidth - (iconWidth + collectedTextWidth + iconCoinsMargin);
			float sideMargins = leftoverWidth/2;
			
			float newIconPosX = sideMargins - boxWidth/2 + iconWidth/2;
			
			coinsIcon.transform.position = new Vector3(newIconPosX, coinsIcon.transform.position.y, coinsIcon.transform.position.z);
			
			float newCoinsPosX = newIconPosX + iconWidth/2 + iconCoinsMargin;
			
			coinsCollectedText.transform.position = new Vector3(newCoinsPosX, coinsCollectedText.transform.position.y, coinsCollectedText.transform.position.z);
		}
		
		//Places icons in a row
		public void PlaceIcons()
		{
			// Example with iconMargin 50: four icons give startX = centre - 75, placing them at
			// -75, -25, 25, 75. Three icons give centre - 50, placing them at -50, 0, 50.
			float startX;
			int count = MiniGame.current.lotsCollectedLastGame.Count;
			int div;
			
			if(count%2==0)
			{
				div = count/2;
				startX = centerObject.localPosition.x - (div*iconMargin - 0.5f*iconMargin);
			}
			else
			{
				// count/2 is already integer division, so this is floor of half the count.
				div = Mathf.FloorToInt(count/2);
				startX = centerObject.localPosition.x - div*iconMargin;
			}
			
			for(int i=0; i<count; i++)
			{
				GameObject iconObj = new GameObject("Icon");
				Transform iconTrans = iconObj.transform;
				iconTrans.parent = transform;
				iconTrans.localScale = Vector3.one;
				iconTrans.localPosition = new Vector3(startX + i*iconMargin, centerObject.localPosition.y, -1f);
				PPSprite iconSprite = iconObj.AddComponent<PPSprite>();
				iconSprite.opacityController = opacityController;
				iconSprite.spriteBundle = iconsBundle;
				// Each collected entry picks its icon by the name "icons_" plus that entry.
				iconSprite.startSprite = "icons_"+MiniGame.current.lotsCollectedLastGame[i];
			}
		}
		
		public void FinishGame(PPButtonBase button)
		{
			// Progress is saved before leaving for the main game.
			GameCore.current.Save();
			MainGame.Open();
		}
		
		public void RestartGame(PPButtonBase button)
		{
			if(_isMedalPrice == false)
			{
				// On a successful spend the restart starts, the popup closes, and the controls
				// disabled in Awake are turned back on.
				if(GameCore.current.SpendCoins(_price) == true)
				{
					StartCoroutine(MiniGame.current.RestartGame(false));
					Close();
					MiniGame.current.EnableControls();
				}
				else
				{
					// Without enough coins the popup offers gold instead, placed 5 units nearer
					// than this popup on z.
					GoldBuyPopup.Offer(transform.position.z - 5f);
				}
			}
			else
			{
				if(GameCore.current.SpendMedals(_price) == true)
				{
					StartCoroutine(MiniGame.current.RestartGame(false));
					Close();
					MiniGame.current.EnableControls();
				}
				else
				{
					// A medal shortfall only shows an alert; the popup stays open.
					AlertPopup.Create(-11f, Localization.GetMessage("Main.NotEnoughMedals"));
				}
			}
		}
	}
}
