/*
 * Drives the mini-game screen: it scales the layout to the camera and mirrors game state into
 * stickers, field cells, attempt text and currency text. It also shows the end-of-game popups.
 * Start waits for GameCore to load, then subscribes handlers to MiniGame events (attempts changed,
 * next attempt, open, end condition) and to GameCore's coin and pearl changes. Each next attempt
 * replays the cell and sticker entrance animations, and each open refreshes the stickers and
 * gathers fully opened items, which can show an idea popup. Most sequences are coroutines that
 * disable MiniGame controls while they run, and the end popup waits on the shared flags
 * ideaCreatedPopupIsActive and pearlIsMoving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ObvaLin
{
	public class UIJob : MonoBehaviour{
		public GameObject cup;

		public PPTextMesh attemptsText;
		public PPTextMesh attemptsShadowText;
		public Color attemptsHighColor;
		public Color attemptsLowColor;
		public float pauseBeforeOpenCells;

		public Transform gatherSpot;
		public Transform gatherSpotPearl;
		public Transform gatherSpotGold;
		public float gatherTravelTime = 0.4f;
		public StickersUI[] stickers;
		public float stickerMargin;
		public Transform stickerZoneCenter;
		public PPSprite dotPrototype;

		public PPTextMesh pearlsText;
		public PPTextMesh coinsText;
		public GameObject pearlsObject;
		public GameObject attemptsEndText;

		public PPSprite keepSearchingCoins;
		public PPTextMesh keepSearchingCoinsText;

		public PPSpriteBundle spriteBundle;
		public PPSpriteBundle[] zonesSpriteBundles;

		[PPSpriteProperty("@spriteBundle")]
		[SerializeField]
		public string cloudSprite;
		public int emptyNoPickChance;
		[SerializeField]
		[PPSpriteProperty("@spriteBundleObjects")]
		public string[] emptyPickSprites;
		/// <summary>
		/// Refilled with every entry of emptyPickSprites at start and on each next attempt.
		/// </summary>
		public List<string> emptyPickSpritesUnused;
		public GameObject cellOpenParticle;

		public AttempsEndPopup attemptsEndPopupPrototype;
		public GameEndPopup gameEndPopupPrototype;
		public IdeaCreatePopup ideaCreatePopupPrototype;
		public IdeaCreateMaxedPopup ideaCreateMaxedPopupPrototype;
		/// <summary>
		/// Set while an idea popup is showing and cleared 0.2 s after it closes. The
		/// end-of-attempts sequence waits while it is true.
		/// </summary>
		public bool ideaCreatedPopupIsActive;

		public FieldCellUI[] fieldCells;

		public Camera mainCamera;
		public PPBackground background;
		/// <summary>
		/// Each of these receives the uniform scale factor computed in ScaleUI.
		/// </summary>
		public Transform[] objectsToScale;
		public Transform moveToTop;
		public Transform moveToBottom;

		public GameObject flyCoinPrototype;
		/// <summary>
		/// Multiplied by the ScaleUI factor, so after Start it is in scaled units.
		/// </summary>
		public float coinsAndPearlsSpeed = 200f;
		/// <summary>
		/// Not set in this class. The end-of-attempts sequence waits while it is true.
		/// </summary>
		[HideInInspector]
		public bool pearlIsMoving = false;

		public PPAudioClipAlias panelOpenSound;

		public IEnumerator Start()
		{
			// The loader is hidden only after setup is done and textures have loaded, so the
			// screen is not seen half built.
			Loader loader = Loader.FinishLoading();

			GlobalSingleton<PPTextureManager>.current.UnloadUnusedTextures();
			// Everything below reads GameCore or MiniGame.current, so nothing runs until GameCore
			// reports that it has loaded.
			while(!GlobalSingleton<ObvaLin.Core.GameCore>.current.isLoaded)
			{
				yield return null;
			}

			ScaleUI();

			emptyPickSpritesUnused = new List<string>(emptyPickSprites.Length);
			RefreshEmptySpritesUnused(0, null);

			// onNextAttempt replays the cell and sticker entrances and refills the empty sprite
			// pool. onOpen refreshes the stickers and gathers completed items.
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.onAttemptsChanged, UpdateAttemptsText);
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.onNextAttempt, StartFieldCellsAnimation);
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.onNextAttempt, UpdateStickersWithAnimation);
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.onNextAttempt, RefreshEmptySpritesUnused);
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.onOpen, UpdateStickers);
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.onOpen, CheckAllCollectedCells);
			MiniGame.current.events.AddEventListener((int)MiniGame.Event.gameEndConditionMet, ShowAttemptsEndPopup);

			GlobalSingleton<ObvaLin.Core.GameCore>.current.CoinsChanged.AddListener(UpdateCurrencies);
			GlobalSingleton<ObvaLin.Core.GameCore>.current.PearlsChanged.AddListener(UpdateCurrencies);

			UpdateCurrencies(GlobalSingleton<ObvaLin.Core.GameCore>.current);

			for(int i = 0; i < stickers.Length; ++i)
			{
				stickers[i].AddEvent(StickersUI.StickerGoneAwayEvent, ChangeStickersPosition);
			}

			// Must run before the first yield, so that the first rendered frame shows no cells or
			// stickers.
			SetInitialStatesStickersAndCells();

			yield return null;

			// Fills in the sticker contents now, but holds back their entrance animation until the
			// loader is gone.
			UpdateStickersWithoutAnimation(MiniGame.current);

			do
			{
				yield return null;
			}
			while(GlobalSingleton<PPTextureManager>.current.isLoading); //Wait until all textures are loaded (if necessary)

			yield return loader.Hide();

			// Entrance animations start only after the loader hides, so that they are visible.
			UpdateStickersAnimate(MiniGame.current);
			StartFieldCellsAnimation(0, MiniGame.current);

			yield return null;
		}

		public void ScaleUI()
		{
			// Pins the top and bottom anchors to the camera's visible edges, which lie at plus and
			// minus orthographicSize.
			Vector3 newTopPos = moveToTop.position;
			newTopPos.y = mainCamera.orthographicSize;
			moveToTop.position = newTopPos;

			newTopPos = moveToBottom.position;
			newTopPos.y = -mainCamera.orthographicSize;
			moveToBottom.position = newTopPos;

			float scaleFactor = 1f;
			float backgroundRatio = background.size.x / background.size.y;
			float cameraHeight = 2f * mainCamera.orthographicSize;
			// The width is rounded to whole units before it is compared.
			float cameraWidth = Mathf.Round(cameraHeight * mainCamera.aspect);
			// A camera wider than the background fits the width; otherwise the height is fitted.
			// Example: orthographicSize 5, aspect 0.5 and a 6 by 12 background give a ratio of
			// 0.5, which is not below 0.5. So the height of 10 is compared with 12, giving a
			// factor of about 0.833.
			if(backgroundRatio < mainCamera.aspect)
			{
				if(!Mathf.Approximately(cameraWidth, background.size.x))
				{
					scaleFactor = cameraWidth / background.size.x;
				}
			}
			else
			{
				if(!Mathf.Approximately(cameraHeight, background.size.y))
				{
					scaleFactor = cameraHeight / background.size.y;
				}
			}

			for (int i = 0; i < objectsToScale.Length; ++i)
			{
				objectsToScale[i].localScale = new Vector3(scaleFactor, scaleFactor, 1f);
			}

			// Makes the speed of flying coins and pearls scale along with the layout.
			coinsAndPearlsSpeed *= scaleFactor;

			// The cup is hidden when the screen's width-to-height ratio is above 0.7.
			if(mainCamera.aspect > 0.7f)
			{
				cup.SetActive(false);
			}
			
		}

		public void OnDestroy()
		{
			// GameCore is reached through a global singleton rather than through this scene, so
			// its listeners are removed here to stop calls into a destroyed UI.
			GlobalSingleton<ObvaLin.Core.GameCore>.current.CoinsChanged.RemoveListener(UpdateCurrencies);
			GlobalSingleton<ObvaLin.Core.GameCore>.current.PearlsChanged.RemoveListener(UpdateCurrencies);
		}

		public void ShowAttemptsEndPopup(int id, MiniGame game)
		{
			StartCoroutine(ShowAttemptsEndPopupCoroutine());
		}

		public IEnumerator ShowAttemptsEndPopupCoroutine()
		{
			MiniGame.current.DisableControls();

			// Waits until the tutorial's anna is cleared, no idea popup is open and no pearl is
			// moving, so the end screen does not cover any of them.
			while(MiniGame.current.tutorial.anna != null)
			{
				yield return null;
			}

			while(ideaCreatedPopupIsActive)
			{
				yield return null;
			}

			while(pearlIsMoving)
			{
				yield return null;
			}

			bool showEnd = true;
			// showEnd stays true only when every non-pearl item is fully opened. Unopened pearls
			// do not count.
			for(int i = 0; i < MiniGame.current.itemsAtField.Count; ++ i)
			{
				if(MiniGame.current.itemsAtField[i].notOpenedCount > 0 && MiniGame.current.itemsAtField[i].type != "pearl")
				{
					showEnd = false;
				}
			}
			// The attempts-end popup is skipped when all non-pearl items are done or when the
			// pearl tutorial has not been passed.
			if(showEnd || GlobalSingleton<ObvaLin.Core.GameCore>.current.tutorialData.pearlsPassed == false)
			{
				// smthIsLeft counts pearls too, so pearls that remain are revealed before the
				// game-end popup.
				bool smthIsLeft = false;
				foreach(ItemAtField item in MiniGame.current.itemsAtField)
				{
					if(item.notOpenedCount > 0)
					{
						smthIsLeft = true;
						break;
					}
				}
				if(smthIsLeft)
				{
					StartCoroutine(ShowAttemptsEndText());
					// The text animation runs alongside, and the cells start opening after
					// pauseBeforeOpenCells.
					yield return new WaitForSeconds(pauseBeforeOpenCells);
					StartCoroutine(ShowLeftSlots());
				}
				else
				{
					GameEndPopup popup = Instantiate(gameEndPopupPrototype, new Vector3(0f, 0f, -6f), Quaternion.identity);
					popup.gameObject.SetActive(true);

					keepSearchingCoins.opacity = 0f;
					keepSearchingCoinsText.opacity = 0f;
				}
			}
			else
			{
				AttempsEndPopup popup = Instantiate(attemptsEndPopupPrototype, new Vector3(0f, 0f, -6f), Quaternion.identity);
				popup.gameObject.SetActive(true);
				// Closing this popup reveals the remaining cells and then shows the game-end
				// popup.
				popup.events.AddEventListener(AttempsEndPopup.AttemptsEndPopupClose, ShowLeftSlotsAndEnd);
			}

			// Controls return as soon as a popup is up or the reveal has started. ShowLeftSlots
			// disables them again by itself.
			MiniGame.current.EnableControls();
		}

		public void ShowLeftSlotsAndEnd(int id, AttempsEndPopup popup)
		{
			StartCoroutine(ShowLeftSlots());
		}

		public IEnumerator ShowAttemptsEndText()
		{
			// Grows at 2 per second, about half a second from zero to full size. It then holds for
			// one second and shrinks at 4 per second.
			while(attemptsEndText.transform.localScale.x < 1f)
			{
				attemptsEndText.transform.localScale = new Vector3(attemptsEndText.transform.localScale.x + 2f * Time.deltaTime, 
				                                                   attemptsEndText.transform.localScale.y + 2f * Time.deltaTime,
				                                                   1f);
				yield return null;
			}

			yield return new WaitForSeconds(1.0f);

			while(attemptsEndText.transform.localScale.x > 0f)
			{
				attemptsEndText.transform.localScale = new Vector3(attemptsEndText.transform.localScale.x - 4f * Time.deltaTime,
				                                                   attemptsEndText.transform.localScale.y - 4f * Time.deltaTime,
				                                                   1f);
				yield return null;
			}

			// The last shrink step can go below zero, so the scale is set to exactly zero.
			attemptsEndText.transform.localScale = Vector3.zero;
		}

		public IEnumerator ShowLeftSlots()
		{
			MiniGame.current.DisableControls();

			for (int i = 0; i < fieldCells.Length; ++i)
			{
				// All cells open in parallel, and the fixed two-second wait gives them time before
				// the game-end popup appears.
				StartCoroutine(fieldCells[i].OpenIfNotEmpty());
			}

			yield return new WaitForSeconds(2);

			GameEndPopup popup = Instantiate(gameEndPopupPrototype, new Vector3(0f, 0f, -6f), Quaternion.identity);
			popup.gameObject.SetActive(true);

			// Hides the keep-searching hint so it does not show behind the popup.
			keepSearchingCoins.opacity = 0f;
			keepSearchingCoinsText.opacity = 0f;

			MiniGame.current.EnableControls();
		}

		public void UpdateCurrencies(ObvaLin.Core.GameCore core)
		{
			pearlsText.text = core.pearls.ToString("N0", ObvaLin.GameData.Tables.numberFormat);

			string valueSuffix = string.Empty;
			int value = core.displayCoins;
			// Coins above one million are shown in thousands with a K: 2,345,678 becomes 2345
			// followed by K, grouped according to numberFormat. Exactly 1,000,000 is shown in
			// full.
			if(value > 1000000)
			{
				value /= 1000;
				valueSuffix = "K";
			}
			coinsText.text = value.ToString("N0", ObvaLin.GameData.Tables.numberFormat) + valueSuffix;
		}

		public Transform PickGatherSpotByType(string type)
		{
			// Pearls and coins have their own gather spots. Any other type, including null, uses
			// gatherSpot.
			switch(type)
			{
				case "pearl":
					return gatherSpotPearl;
				case "coin":
					return gatherSpotGold;
				default:
					return gatherSpot;
			}
		}

		public void ChangeStickersPosition(StickersUI sticker)
		{
			// Only stickers that are active and not gone are repacked, so the row closes the gap
			// left by the sticker that slid away.
			List<StickersUI> newStikerList = new List<StickersUI>(stickers.Length);

			for (int i = 0; i < stickers.Length; i++)
			{
				if (!stickers[i].isGone && stickers[i].gameObject.activeSelf)
				{
					newStikerList.Add(stickers[i]);
				}
			}

			int nStickers = newStikerList.Count;

			float x;
			int halfCount;
			
			// World positions are used here, so the margin is multiplied by the x scale of the
			// first sticker's grandparent. That scale can come from ScaleUI. The stickers array
			// must not be empty.
			float appliedStickerMargin =
				stickerMargin * stickers[0].transform.parent.parent.localScale.x;
			
			// Uses the same centring as CenterStickersHorizontal. Example: with 2 stickers, the
			// first is half a margin left of centre.
			if(nStickers%2 == 0)
			{
				halfCount = nStickers/2;
				
				x = stickerZoneCenter.position.x - (halfCount*appliedStickerMargin - 0.5f*appliedStickerMargin);
			}
			else
			{
				halfCount = Mathf.FloorToInt(nStickers/2);
				
				x = stickerZoneCenter.position.x - halfCount*appliedStickerMargin;
			}

			for(int i = 0; i < nStickers; ++i)
			{
				Vector3 newPosition = new Vector3( x + i*appliedStickerMargin, stickerZoneCenter.position.y, -1f );

				// Each move adds a new AnimationTranslateTo component and runs it over 0.4 s.
				AnimationTranslateTo animation = newStikerList[i].gameObject.AddComponent<AnimationTranslateTo>();
				
				animation.target = newPosition;
				animation.travelTime = 0.4f;

				StartCoroutine(animation.Animate());
			}
		}

		public void RefreshEmptySpritesUnused(int id, MiniGame game)
		{
			// Resets the pool to the full set. game is not read, so Start can pass null.
			emptyPickSpritesUnused.Clear();
			emptyPickSpritesUnused.AddRange(emptyPickSprites);
		}

		//Устанавливаем стейты анимаций скейла на нулевое значение в первом кадре, чтобы не было моментального появления
		public void SetInitialStatesStickersAndCells()
		{
			for(int i = 0; i < fieldCells.Length; ++i)
			{
				AnimationScaleUp animation = fieldCells[i].GetComponent<AnimationScaleUp>();
				if(animation)
				{
					animation.SetInitialState();
				}
			}

			for(int i = 0; i < stickers.Length; ++i)
			{
				AnimationVerticalTranslate animation = stickers[i].GetComponent<AnimationVerticalTranslate>();
				if(animation)
				{
					animation.SetInitialState();
				}
			}
		}

		public void StartFieldCellsAnimation(int id, MiniGame game)
		{
			StartCoroutine(AnimateFieldCells());
		}

		public IEnumerator AnimateFieldCells()
		{
			// Controls stay disabled until every cell has finished.
			MiniGame.current.DisableControls();

			//Устанавливаем стейты анимаций скейла на нулевое значение в первом кадре, чтобы не было моментального появления
			for(int i = 0; i < fieldCells.Length; ++i)
			{
				AnimationScaleUp animation = fieldCells[i].GetComponent<AnimationScaleUp>();
				if(animation)
				{
					animation.SetInitialState();
				}
			}

			// Each yield waits for one cell to finish, so cells scale up one after another.
			for(int i = 0; i < fieldCells.Length; ++i)
			{
				AnimationScaleUp animation = fieldCells[i].GetComponent<AnimationScaleUp>();
				if(animation)
				{
					yield return StartCoroutine(animation.Animate());
				}
			}

			MiniGame.current.EnableControls();
		}

		public void UpdateStickersWithAnimation(int id, MiniGame game)
		{
			// Contents are refreshed before the positions and the entrance, so new items appear
			// already filled in.
			UpdateStickersWithoutAnimation(game);
			UpdateStickersAnimate(game);
		}

		public void UpdateStickersWithoutAnimation(MiniGame game)
		{
			// Setting the hint's opacity to 0 also ends any ShowKeepSearch fade that is running.
			keepSearchingCoins.opacity = 0f;
			keepSearchingCoinsText.opacity = 0f;

			UpdateStickers(0, game);
		}

		public void UpdateStickersAnimate(MiniGame game)
		{
			int nStickers = game.itemsAtField.Count;
			
			// Places the first N stickers, where N is the field item count, before they animate
			// in.
			CenterStickersHorizontal(nStickers);
			
			StartCoroutine(AnimateStickers());
		}

		public void UpdateStickers(int id, MiniGame game)
		{
			// There must be no more field items than stickers. Stickers beyond the item count stay
			// inactive.
			for (int i = 0; i < stickers.Length; ++i)
			{
				stickers[i].gameObject.SetActive(false);
			}

			int count = game.itemsAtField.Count;
			
			for(int i = 0; i < count; ++i)
			{
				stickers[i].gameObject.SetActive(true);

				stickers[i].SetFromFieldItem(game.itemsAtField[i]);
			}

			int notGoneStickers = 0;
			for(int i = 0; i < stickers.Length; ++i)
			{
				if(!stickers[i].isGone && stickers[i].gameObject.activeSelf)
				{
					notGoneStickers++;
				}
			}
			// When every shown sticker is gone and more than one attempt remains, the
			// keep-searching hint fades in.
			if(notGoneStickers == 0 && MiniGame.current.attemptsLeft > 1)
			{
				StartCoroutine(ShowKeepSearch());
			}
		}

		public IEnumerator ShowKeepSearch()
		{
			yield return new WaitForSeconds(1f);
			// Starting at 0.01 lets the loop tell a running fade from a cancelled one: if opacity
			// is reset to 0, the loop stops. At 3 per second, the fade takes about a third of a
			// second.
			keepSearchingCoins.opacity = 0.01f;
			while(keepSearchingCoins.opacity < 1f && keepSearchingCoins.opacity != 0f)
			{
				keepSearchingCoins.opacity += 3f * Time.deltaTime;
				keepSearchingCoinsText.opacity += 3f * Time.deltaTime;
				yield return null;
			}
		}

		public void CheckAllCollectedCells(int id, MiniGame game)
		{
			StartCoroutine(GatherPossibleCells());
		}

		public IEnumerator GatherPossibleCells()
		{
			MiniGame.current.DisableControls();

			bool smthIsCollected = false;
			ItemAtField itemCollected = null;
			for(int i = 0; i < fieldCells.Length; ++i)
			{
				FieldCellUI cellUi = fieldCells[i];
				// Cells that have already been gathered are skipped, so they do not move twice.
				if(cellUi.isGathered)
				{
					continue;
				}

				foreach(ItemAtField item in MiniGame.current.itemsAtField)
				{
					// A cell moves when any item of its type has no unopened pieces left. If
					// several items are complete, itemCollected ends up as the last one matched.
					if(item.notOpenedCount == 0 && item.type == cellUi.type)
					{
						smthIsCollected = true;
						itemCollected = item;

						StartCoroutine(cellUi.MoveToGatherPoint());
					}
				}
			}

			// Pearls never get an idea popup, and a maxed item gets the maxed variant.
			if(smthIsCollected && itemCollected.type != "pearl")
			{
				IdeaCreatePopupBase prototype = itemCollected.isMaxed ? (IdeaCreatePopupBase)ideaCreateMaxedPopupPrototype : ideaCreatePopupPrototype;
				IdeaCreatePopupData data;
				prototype.MakeData(itemCollected, out data);
				// The spin reward goes to the roulette when the data is made, before the popup is
				// shown.
				if(data.hasSpin)
				{
					Roulette.AddResource(data.spin.resultReward);
				}
				// Set before the wait, so the end-of-attempts sequence cannot start in between.
				ideaCreatedPopupIsActive = true;
				// Waits slightly less than the gather travel time, so the popup appears as the
				// cells arrive.
				yield return new WaitForSeconds(gatherTravelTime - 0.1f);

				IdeaCreatePopupBase popup = Instantiate(prototype, new Vector3(0f, 0f, -6f), Quaternion.identity);
				popup.SetData(ref data);
				popup.gameObject.SetActive(true);
				popup.SetItem(itemCollected);
				popup.events.AddEventListener(IdeaCreatePopupBase.IdeaCreatePopupClose, ChangeIdeaPopupActive);
			}

			MiniGame.current.EnableControls();
		}

		public void ChangeIdeaPopupActive(int id, IdeaCreatePopupBase popup)
		{
			StartCoroutine(ChangeIdeaPopupActiveWithDelay());
		}

		public IEnumerator ChangeIdeaPopupActiveWithDelay()
		{
			// The flag is cleared 0.2 s after the popup closes, which holds back the
			// end-of-attempts sequence a little longer.
			yield return new WaitForSeconds(0.2f);
			ideaCreatedPopupIsActive = false;
		}

		public void CenterStickersHorizontal(int stickersCount)
		{
			float x;
			int halfCount;

			// Uses local positions and the unscaled margin, unlike ChangeStickersPosition.
			// Example: 3 stickers with a margin of 2 sit at centre -2, 0 and +2, and 4 stickers
			// sit at -3, -1, +1 and +3.
			if(stickersCount%2 == 0)
			{
				halfCount = stickersCount/2;

				x = stickerZoneCenter.localPosition.x - (halfCount*stickerMargin - 0.5f*stickerMargin);
			}
			else
			{
				halfCount = Mathf.FloorToInt(stickersCount/2);

				x = stickerZoneCenter.localPosition.x - halfCount*stickerMargin;
			}

			for(int i = 0; i < stickersCount; ++i)
			{
				stickers[i].gameObject.transform.localPosition = new Vector3( x + i*stickerMargin, stickerZoneCenter.localPosition.y, -1f );
			}
		}

		public IEnumerator AnimateStickers()
		{
			// Every entrance state is reset first, and then the stickers slide in one after
			// another.
			for(int i = 0; i < MiniGame.current.itemsAtField.Count; ++i)
			{
				AnimationVerticalTranslate animation = stickers[i].GetComponent<AnimationVerticalTranslate>();
				if(animation)
				{
					animation.SetInitialState();
				}
			}

			for(int i = 0; i < MiniGame.current.itemsAtField.Count; ++i)
			{
				AnimationVerticalTranslate animation = stickers[i].GetComponent<AnimationVerticalTranslate>();
				if(animation)
				{
					yield return StartCoroutine(animation.Animate());
				}
			}
		}

		public void UpdateAttemptsText(int id, MiniGame game)
		{
			attemptsText.text = game.attemptsLeft.ToString();
			attemptsShadowText.text = game.attemptsLeft.ToString();
			
			// Zero or fewer attempts switch the text to the low colour.
			if(MiniGame.current.attemptsLeft <= 0)
			{
				attemptsText.color = attemptsLowColor;
			}
			else
			{
				attemptsText.color = attemptsHighColor;
			}
		}

		public IEnumerator FadeAttemptsText()
		{
			float scaleValue = 2;
			float opacityValue = 0.5f;
			float maxScale = 2;
			PPTextMesh clone = Instantiate(attemptsText);
			clone.gameObject.transform.parent = attemptsText.transform.parent;
			clone.gameObject.transform.localScale = Vector3.one;
			clone.gameObject.transform.localPosition = new Vector3(attemptsText.transform.localPosition.x, attemptsText.transform.localPosition.y, -5);

			// The clone grows from scale 1 to 2 at 2 per second, about half a second, losing 0.5
			// opacity per second. It is then destroyed.
			while (clone.transform.localScale.x < maxScale)
			{
				float scale = clone.transform.localScale.x + scaleValue * Time.deltaTime;
				float opacity = clone.opacity - opacityValue * Time.deltaTime;

				clone.transform.localScale = new Vector3(scale, scale, 0f);
				clone.opacity = opacity;
				yield return null;
			}
			DestroyObject(clone.gameObject);
		}
	}
}
