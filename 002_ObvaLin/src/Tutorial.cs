/*
 * Runs a staged, tap-driven tutorial whose position is the shared stage/subStage pair on
 * GameCore.current.tutorialData. ShowAnnaIfNeeded takes the next queued stage when none is running
 * and calls SummonAnna, which fades the guide popup in, sets its opening text and shows the speech
 * bubble. Taps on the popup button or the full-screen fade go through NextStep(PPButtonBase),
 * which drops them while text or bubble is animating. Otherwise NextStep advances the state
 * machine: it swaps text with ChangeText, spawns hint arrows, grants rewards, or removes the popup
 * with FadeAnna. Most stages finish by setting stage to TUTORIAL_NONE so the queue can supply the
 * next one.
 */
using ObvaLin.Core;
using RalteNex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObvaLin
{
	public class Tutorial : MonoBehaviour
	{
		/// <summary>
		/// Stage ids stored in tutorialData.stage. There is no constant for 3, and TUTORIAL_NONE
		/// (99) marks that no stage is running.
		/// </summary>
		public const int TUTORIAL_INTRO = 0;
		public const int TUTORIAL_SWIPE_AND_BUILD = 1;
		public const int TUTORIAL_INTRO_MINI = 2;
		public const int TUTORIAL_LOTS_STORY = 4;
		public const int TUTORIAL_PEARL = 5;
		public const int TUTORIAL_NEW_CATEGORY = 6;
		public const int TUTORIAL_UPGRADES = 7;
		public const int TUTORIAL_CLEANING = 8;
		public const int TUTORIAL_HATS = 9;
		public const int TUTORIAL_NONE = 99;

		/// <summary>
		/// Dim level passed to the fader's Show when AddFade first creates the overlay.
		/// </summary>
		private const float FadeOpacity = 0.5f;

		public float ySpawnPoint = 0;
		/// <summary>
		/// SummonAnna places the popup at (xSpawnPoint, yEndPoint, zSpawnPoint) in parentObj's
		/// local space and re-applies that position every frame of the fade-in.
		/// </summary>
		public float xSpawnPoint;
		public float zSpawnPoint = 0;
		public float yEndPoint;
		public Transform parentObj;
		/// <summary>
		/// Update divides by this transform's local x and y scale, so the popup cancels that scale.
		/// </summary>
		public Transform scaleFrom;
		public float summonSpeed = 50;
		/// <summary>
		/// Z depth of the fade overlay, used both when it is created and when an existing one is
		/// repositioned.
		/// </summary>
		public float faderZ = 52;

		public AnimationSwipeFinger fingerPrototype;
		public AnimationRightLeftMove movingArrowRightPrototype;
		public AnimationUpDownMove movingArrowUpPrototype;

		public TutorialPop AnnaPrototype;
		/// <summary>
		/// Live popup instance. While it exists, ShowAnnaIfNeeded does nothing. FadeAnna destroys
		/// its GameObject, after which Unity's null checks treat it as null.
		/// </summary>
		public TutorialPop anna;

        /// <summary>
        /// Read at hats subStage 2 to find the ManLWF children that get arrows, so it must be set
        /// before that tap.
        /// </summary>
        public LotUI lastLotUi { get; set; }

		public GameObject addMoneyParticle = null;

		/// <summary>
		/// Taps are ignored while either flag is set. FadeAnna sets _bubbleIsAnimating and leaves
		/// it set; the next SummonAnna clears it once the bubble is shown.
		/// </summary>
		bool _textIsAnimating = false;
		bool _bubbleIsAnimating = false;
		Transform _annaTransform;
		Transform _scaleFromTransform;
		AnimationRightLeftMove _arrow;
		/// <summary>
		/// Arrows hung over characters at hats subStage 2; each is hidden at subStage 3.
		/// </summary>
		List<AnimationUpDownMove> _arrowsUpDown = new List<AnimationUpDownMove>();
		AnimationSwipeFinger _finger;
		public bool needCleaningBlink = false;
		public bool needBuildingBlink = false;

		/// <summary>
		/// The overlay is created lazily by AddFade and released by RemoveFade. Its tap also
		/// advances the tutorial.
		/// </summary>
		Transform _fadeTransform;
		AnimatedFader _fade;

		/// <summary>
		/// Each frame the popup is shown, its scale is set to the reciprocal of scaleFrom's x/y.
		/// For example, a scaleFrom of 0.5 gives the popup a scale of 2, so it keeps a constant
		/// size on screen.
		/// </summary>
		public void Update()
		{
			if (anna != null)
			{
				_annaTransform.localScale = new Vector3(1 / _scaleFromTransform.localScale.x, 1 / _scaleFromTransform.localScale.y, 1);
			}
		}

		/// <summary>
		/// Creates the popup and blocks taps until it is fully shown. StartCoroutine runs this
		/// synchronously up to the first yield, so anna and _annaTransform are already set when the
		/// caller's next line runs.
		/// </summary>
		public IEnumerator SummonAnna()
		{
			_bubbleIsAnimating = true;
			anna = Instantiate (AnnaPrototype);
			anna.transform.parent = parentObj;
			anna.transform.localPosition = new Vector3(xSpawnPoint, yEndPoint, zSpawnPoint);
			AddFade(anna.transform);
			var spriteAnna = anna.Anna.GetComponent<PPSprite>();
			_annaTransform = anna.transform;
			_scaleFromTransform = scaleFrom.transform;
			// The do-while waits at least one frame even when no textures are loading.
			do
			{
				yield return null;
			}
			while (PPTextureManager.current.isLoading);
			// At 2 per second, a sprite starting at 0 opacity reaches 1 in about half a second.
			while (spriteAnna.opacity < 1)
			{
				spriteAnna.opacity += 2 * Time.deltaTime;
				_annaTransform.localPosition = new Vector3(xSpawnPoint, yEndPoint, zSpawnPoint);
				yield return null;
			}
			yield return null;
			_annaTransform.localPosition = new Vector3 (xSpawnPoint, yEndPoint, zSpawnPoint);
			anna.buttonNext.Tap = NextStep;

			anna.buttonNext.enabled = true;
			// This runs after the waits, so it overwrites text a caller set right after starting
			// the coroutine. Stage/subStage pairs with no case there keep the caller's text, for
			// example hats subStage 6 or any swipe-and-build step.
			SetStartTextForStage ();
			yield return StartCoroutine(ShowBubble ());
			_bubbleIsAnimating = false;
		}


		/// <summary>
		/// Picks the opening message for the current stage and subStage and logs an analytics event
		/// for some of them. Pairs not matched leave the text unchanged.
		/// </summary>
		public void SetStartTextForStage()
		{
			switch (GameCore.current.tutorialData.stage) 
			{
				case TUTORIAL_INTRO:
					GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_hello");
					anna.text.text = Localization.GetMessage ("Tutorial.Intro.0");
					break;
				case TUTORIAL_HATS:
					switch (GameCore.current.tutorialData.subStage)
					{
					case 0:
						anna.text.text = Localization.GetMessage ("Tutorial.Hats.0");
						break;
					case 3:
						anna.text.text = Localization.GetMessage ("Tutorial.Hats.3");
						break;
					}
					break;
				case TUTORIAL_INTRO_MINI:
					anna.text.text = Localization.GetMessage ("Tutorial.IntroMini.0");
					break;
				case TUTORIAL_LOTS_STORY:
					switch (GameCore.current.tutorialData.subStage)
					{
					case 0:
						GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_first_building");
						anna.text.text = Localization.GetMessage ("Tutorial.LotsStory.0");
						break;
						case 2:
						GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_new_visitor");
							anna.text.text = Localization.GetMessage ("Tutorial.NewVisitor.0");
							break;
						}
					break;
					case TUTORIAL_PEARL:
					anna.text.text = Localization.GetMessage ("Tutorial.Pearl.0");
						GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_pearls");
					break;
					case TUTORIAL_NEW_CATEGORY:
						anna.text.text = Localization.GetMessageFormat("Tutorial.NewCategory.0", GameCore.current.GetTotalItems().ToString());
						GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_ideas");
					break;
					case TUTORIAL_CLEANING:
						anna.text.text = Localization.GetMessage ("Tutorial.Cleaning.0");
						GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_cleaning");
					break;
				    case TUTORIAL_UPGRADES:
					// Each loop keeps the last lot with availableLevel above 0, since it never
					// breaks. Built lots are searched first, and lotsWaitingToBuild only if none
					// matched. "XX" in the message becomes that lot's title, or an empty string if
					// no lot qualifies.
					string lotName = string.Empty;
					foreach (var l in GameCore.current.lots)
					{
						if (l.availableLevel > 0)
						{
							lotName = ObvaLin.GameData.Tables.zones[l.zoneIndex].lots[l.lotIndex].GetTitle();
						}
					}
					if (lotName == string.Empty)
					{
						foreach (var l in GameCore.current.lotsWaitingToBuild)
						{
							if (l.availableLevel > 0)
							{
								lotName = ObvaLin.GameData.Tables.zones[l.zoneIndex].lots[l.lotIndex].GetTitle();
							}
						}
					}
					var str = Localization.GetMessage ("Tutorial.Upgrades.0");
					anna.text.text = str.Replace("XX", lotName);
					break;
			}
		}

		/// <summary>
		/// Advances the tutorial by one tap. Each case either swaps the text, or fades the popup
		/// out, and then writes the next stage/subStage. The next tap, or a later ShowAnnaIfNeeded,
		/// picks up from that state.
		/// </summary>
		public void NextStep()
		{
			switch (GameCore.current.tutorialData.stage) {
			case TUTORIAL_INTRO:
				// Intro moves straight into swipe-and-build subStage 0 while the popup stays on
				// screen.
				if (GameCore.current.tutorialData.subStage == 0)
				{
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Intro.1")));
					GameCore.current.tutorialData.stage = TUTORIAL_SWIPE_AND_BUILD;
					GameCore.current.tutorialData.subStage = 0;
				}
				break;
			case TUTORIAL_HATS:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Hats.1")));
					GameCore.current.tutorialData.subStage = 1;
					break;
				case 1:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Hats.2")));
					GameCore.current.tutorialData.subStage = 2;
					break;
				// Fades the popup out and puts a bobbing arrow 100 units above each ManLWF under
				// lastLotUi. ShowAnnaIfNeeded summons the popup again at subStage 3.
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 3;
					var manLwfs = lastLotUi.GetComponentsInChildren<ManLWF>();
					foreach (var man in manLwfs)
					{
						var arrow = Instantiate (movingArrowUpPrototype);
						arrow.transform.parent = man.transform;
						arrow.transform.localPosition = new Vector3 (0, 100, -3);
						StartCoroutine(arrow.StartAnimation (0f));
						_arrowsUpDown.Add (arrow);
					}
					break;
				case 3:
					var hatMan = ObvaLin.GameData.Tables.GetHatByName("PanamaMan");
					var hatWoman = ObvaLin.GameData.Tables.GetHatByName("PanamaWoman");
					// Grants, per resource, the larger of the two hats' costs. For example, shell
					// costs of 30 and 50 grant 50 shells.
					GameCore.current.AddResources (Mathf.Max (hatMan.shellsCost, hatWoman.shellsCost), 
						Mathf.Max (hatMan.starsCost, hatWoman.starsCost), 
						Mathf.Max (hatMan.turtleCost, hatWoman.turtleCost), 
						Mathf.Max (hatMan.amberCost, hatWoman.amberCost));
					GameCore.current.tutorialData.hatsPassed = true;
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Hats.4")));
					GameCore.current.tutorialData.subStage = 4;
					foreach(var item in _arrowsUpDown)
					{
						StartCoroutine(item.Hide());
					}
					break;
				case 4:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 5;
					break;
				case 5:
					StartCoroutine(SummonAnna());
					// anna already refers to the new popup here, because SummonAnna ran to its
					// first yield.
					anna.text.text = Localization.GetMessage ("Tutorial.Hats.5");
					GameCore.current.tutorialData.subStage = 6;
					break;
				case 6:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Hats.6")));
					GameCore.current.tutorialData.subStage = 7;
					break;
				// Ends the hats stage: re-enables scrolling and closes the current full-screen
				// popup.
				case 7:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					GameCore.current.tutorialData.subStage = 0;
					MainGame.current.scroller.scrollDisabled = false;
					MainGame.current.currentFullScreenPopup.Close();
					MainGame.current.currentFullScreenPopup = null;
					break;
				}
				break;
			case TUTORIAL_SWIPE_AND_BUILD:
				switch (GameCore.current.tutorialData.subStage) 
				{
				case 0:
					StartCoroutine(FadeAnna ());
					GameCore.current.tutorialData.subStage = 1;
					var spotSwipe = GameObject.Find ("SpotSwipe");
					if (spotSwipe != null) 
					{
						
						// The finger starts fully transparent and is created only if a "SpotSwipe"
						// object exists.
						_finger = Instantiate (fingerPrototype);
						_finger.sprite.opacity = 0;
						_finger.transform.parent = spotSwipe.transform;
						_finger.transform.localPosition = Vector3.zero;
						StartCoroutine (_finger.StartAnimation (0f));
					}
					break;
				case 1:
					if (_finger != null) 
					{
						StartCoroutine(_finger.Hide ());
					}
					GameCore.current.tutorialData.subStage = 2;
					StartCoroutine(SummonAnna ());
					GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_studio");
					anna.text.text = Localization.GetMessage ("Tutorial.Intro.2");
					break;
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 3;
					break;
				case 3:
					StartCoroutine(SummonAnna ());
					anna.text.text = Localization.GetMessage ("Tutorial.Intro.3");
					GameCore.current.tutorialData.subStage = 4;
					break;
				// Reveals the coin and pearl counters, plays a copy of the money particle at the
				// prototype's local offset under the coins counter, and adds 20000 coins.
				case 4:
					GameCore.current.tutorialData.subStage = 5;
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Intro.4")));
					MainGame.current.coinsObject.SetActive(true);
					MainGame.current.pearlsObject.SetActive(true);
					var particle = Instantiate(addMoneyParticle);
					particle.transform.parent = MainGame.current.coinsObject.transform;
					particle.transform.localPosition = addMoneyParticle.transform.localPosition;
					GameCore.current.AddCoins(20000);
					break;
				case 5:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 6;
					break;
				// Hands off to the mini-game intro at subStage 0 without showing anything.
				// ShowAnnaIfNeeded summons it only while MiniGame.current is non-null.
				case 6:
					GameCore.current.tutorialData.stage = TUTORIAL_INTRO_MINI;
					GameCore.current.tutorialData.subStage = 0;
					break;
				}
				break;
			case TUTORIAL_INTRO_MINI:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.IntroMini.1")));
					GameCore.current.tutorialData.subStage = 1;
					break;
				case 1:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.IntroMini.2")));
					GameCore.current.tutorialData.subStage = 2;
					break;
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 0;
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					break;
				}
				break;
			case TUTORIAL_CLEANING:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Cleaning.1")));
					var spotClean = GameObject.Find ("ArrowSpotClean");
					if (spotClean != null) 
					{

						_arrow = Instantiate (movingArrowRightPrototype);
						_arrow.transform.parent = spotClean.transform;
						_arrow.transform.localPosition = Vector3.zero;
						StartCoroutine (_arrow.StartAnimation (0f));
					}
					GameCore.current.tutorialData.subStage = 1;
					break;
				// Ends cleaning and sets needCleaningBlink.
				case 1:
					StartCoroutine(FadeAnna());
					needCleaningBlink = true;
					GameCore.current.tutorialData.subStage = 0;
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					break;
				}
				break;
			case TUTORIAL_LOTS_STORY:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.LotsStory.1")));
					GameCore.current.tutorialData.subStage = 1;
					break;
				// Fades out and points an arrow at "ArrowSpotBuild". ShowAnnaIfNeeded then handles
				// subStage 2 by waiting for the build.
				case 1:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 2;
					var spotBuild = GameObject.Find ("ArrowSpotBuild");
					if (spotBuild != null) 
					{
						_arrow = Instantiate (movingArrowRightPrototype);
						_arrow.transform.parent = spotBuild.transform;
						_arrow.transform.localPosition = Vector3.zero;
						StartCoroutine (_arrow.StartAnimation (0f));
					}
					break;
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 3;
					break;
				case 3:
					StartCoroutine(SummonAnna ());
					anna.text.text = Localization.GetMessage ("Tutorial.NewVisitor.1");
					GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent ("tutorial_continue_creating");
					GameCore.current.tutorialData.subStage = 4;
					break;
				// Ends the lots story: re-enables scrolling and starts the home button blink.
				case 4:
					MainGame.current.scroller.scrollDisabled = false;
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					GameCore.current.tutorialData.subStage = 0;
					StartCoroutine(FadeAnna());
					StartCoroutine(MainGame.current.StartBlinkingHomeButton());
					break;
				}
				break;
			case TUTORIAL_PEARL:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Pearl.1")));
					GameCore.current.tutorialData.subStage = 1;
					break;
				case 1:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Pearl.2")));
					GameCore.current.tutorialData.subStage = 2;
					break;
				// Ends the pearl stage, marks it passed, shows the pearl counter and buy button,
				// and grants 10 pearls with a particle.
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 0;
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					GameCore.current.tutorialData.pearlsPassed = true;
					MainGame.current.pearlsObject.SetActive(true);
					MainGame.current.buyButton.gameObject.SetActive(true);
					var particle = Instantiate(addMoneyParticle);
					particle.transform.parent = MainGame.current.pearlsObject.transform;
					particle.transform.localPosition = addMoneyParticle.transform.localPosition;
					GameCore.current.GatherPearls(10, "event", "tutorial");
					break;
				}
				break;
			case TUTORIAL_NEW_CATEGORY:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.NewCategory.1")));
					GameCore.current.tutorialData.subStage = 1;
					break;
				// Grants coins equal to the unlock price of zones[1].
				case 1:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.NewCategory.2")));
					var coinsParticle = Instantiate(addMoneyParticle);
					coinsParticle.transform.parent = MainGame.current.coinsObject.transform;
					coinsParticle.transform.localPosition = addMoneyParticle.transform.localPosition;
					GameCore.current.AddCoins(ObvaLin.GameData.Tables.zones[1].unlockPrice);
					GameCore.current.tutorialData.subStage = 2;
					break;
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.subStage = 3;
					GameCore.current.tutorialData.categoryPassed = true;
					break;
				// Reached with no popup showing, so the stage ends silently.
				case 3:
					GameCore.current.tutorialData.subStage = 0;
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					break;
				}
				break;
			case TUTORIAL_UPGRADES:
				switch (GameCore.current.tutorialData.subStage)
				{
				case 0:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Upgrades.1")));
					GameCore.current.tutorialData.subStage = 1;
					break;
				case 1:
					StartCoroutine(ChangeText (Localization.GetMessage ("Tutorial.Upgrades.2")));
					GameCore.current.tutorialData.subStage = 2;
					break;
				// Ends upgrades, marks it passed, and then calls RecoverStage on the tutorial
				// data.
				case 2:
					StartCoroutine(FadeAnna());
					GameCore.current.tutorialData.upgradesPassed = true;
					GameCore.current.tutorialData.subStage = 0;
					GameCore.current.tutorialData.stage = TUTORIAL_NONE;
					GameCore.current.tutorialData.RecoverStage();
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Starts whatever tutorial step is due. Only the first queued stage is taken, and only
		/// when no stage is running. Intro and swipe-and-build have no case here, so this never
		/// summons them.
		/// </summary>
		public void ShowAnnaIfNeeded()
		{
			if (anna) 
			{
				return;
			}
			if (GameCore.current.tutorialData.stage == TUTORIAL_NONE && GameCore.current.tutorialData.queue.Count > 0) 
			{
				GameCore.current.tutorialData.stage = GameCore.current.tutorialData.queue [0];
				GameCore.current.tutorialData.queue.RemoveAt (0);
			}
			switch (GameCore.current.tutorialData.stage) 
			{
				case TUTORIAL_INTRO_MINI:
					if (MiniGame.current == null)
						break;
					if (GameCore.current.tutorialData.subStage == 0)
					{
						StartCoroutine(SummonAnna ());
					}
					break;
				case TUTORIAL_LOTS_STORY:
					switch (GameCore.current.tutorialData.subStage)
					{
						case 0:
							StartCoroutine(SummonAnna ());
							break;
						case 2:
							// With no lots there is nothing to wait for, so the popup is not
							// summoned.
							if (GameCore.current.lots.Count == 0)
							{
								break;
							}
							StartCoroutine(WaitBuildFinishAndSummonAnna ());
							break;
					}
					break;
				case TUTORIAL_HATS:
					switch (GameCore.current.tutorialData.subStage)
					{
					// Hats subStages 0 and 3 also lock scrolling. Stage 7 of NextStep unlocks it.
					case 0:
						StartCoroutine(SummonAnna ());
						MainGame.current.scroller.scrollDisabled = true;
						break;
					case 3:
						StartCoroutine(SummonAnna ());
						MainGame.current.scroller.scrollDisabled = true;
						break;
					}
					break;
					case TUTORIAL_PEARL:
						if (GameCore.current.tutorialData.subStage == 0)
						{
							StartCoroutine(SummonAnna ());
						}
					break;
					case TUTORIAL_NEW_CATEGORY:
						if (GameCore.current.tutorialData.subStage == 0)
						{
							StartCoroutine(SummonAnna ());
						}
					break;
					case TUTORIAL_UPGRADES:
						if (GameCore.current.tutorialData.subStage == 0)
						{
							StartCoroutine(SummonAnna ());
						}
					break;
					case TUTORIAL_CLEANING:
						if (GameCore.current.tutorialData.subStage == 0)
						{
							// Any open full-screen popup is closed before the cleaning guide
							// appears.
							if (MainGame.current.currentFullScreenPopup != null)
							{
								MainGame.current.currentFullScreenPopup.Close();
								MainGame.current.currentFullScreenPopup = null;
							}
							StartCoroutine(SummonAnna ());
						}
					break;
				}
		}

		/// <summary>
		/// Polls every frame until no stage is running, then waits 1.5 s. The call to
		/// ShowAnnaIfNeeded then takes the next queued stage.
		/// </summary>
		public IEnumerator WaitTutorialEndAndStartCleaningTutotrial()
		{
			var core = GameCore.current;
			while (core.tutorialData.stage != TUTORIAL_NONE)
			{
				Debug.Log("waiting for clean tutorial");
				yield return null;
			}
			yield return new WaitForSeconds (1.5f);
			ShowAnnaIfNeeded ();
		}

		/// <summary>
		/// The fader is created once and shown at FadeOpacity; on later calls the existing one is
		/// moved back to (0, 0, faderZ). Its layer copies t's, so the same camera renders both. The
		/// 6000x6000 touch rect centred on the origin lets a tap anywhere advance the tutorial.
		/// </summary>
		public void AddFade (Transform t)
		{
			if (_fade == null)
			{
				_fade = AnimatedFader.Create(faderZ);
				_fade.Show(FadeOpacity);
				_fadeTransform = _fade.transform;
			}
			else
			{
				_fadeTransform.position = new Vector3(0f, 0f, faderZ);
			}
			_fade.gameObject.layer = t.gameObject.layer;
			_fade.UpdateCamera();
			TouchLayerArea touchArea = _fade.gameObject.AddComponent<TouchLayerArea>();
			touchArea.FullScreen = true;
			PPButton button = _fade.gameObject.AddComponent<PPButton>();
			button.TouchArea = new Rect(-3000, -3000, 6000, 6000);
			button.Tap = NextStep;
		}

		/// <summary>
		/// After this, the next AddFade builds a new fader.
		/// </summary>
		public void RemoveFade(Transform t)
		{
			if (_fadeTransform != null)
			{
				_fade.Hide();
				_fade = null;
				_fadeTransform = null;
			}
		}

		/// <summary>
		/// Locks scrolling and waits the build time of zones[0].lots[0] plus 1.5 s before
		/// summoning. For example, a buildingTime of 10 gives an 11.5 s wait.
		/// </summary>
		public IEnumerator WaitBuildFinishAndSummonAnna()
		{
			if (GameCore.current.lots.Count == 0)
			{
				yield break;
			}
			MainGame.current.scroller.scrollDisabled = true;
			yield return new WaitForSeconds (ObvaLin.GameData.Tables.zones[0].lots[0].buildingTime + 1.5f);
			StartCoroutine(SummonAnna ());
		}

		/// <summary>
		/// Removes the fade first so the overlay stops taking taps. Sprite, bubble, text and button
		/// then lose 2 opacity per second, about half a second from 1, before the popup is
		/// destroyed.
		/// </summary>
		public IEnumerator FadeAnna()
		{
			_bubbleIsAnimating = true;
			RemoveFade(anna.transform);
			while (anna.Anna.GetComponent<PPSprite>().opacity > 0)
			{
				anna.Anna.GetComponent<PPSprite>().opacity -= Time.deltaTime * 2;
				anna.bubble.opacity -= Time.deltaTime * 2;
				anna.text.opacity -= Time.deltaTime * 2;
				anna.buttonNext.GetComponent<PPSprite>().opacity -= Time.deltaTime * 2;
				yield return null;
			}
			Destroy (anna.gameObject);
		}

		/// <summary>
		/// Entry point for button and overlay taps. It drops a tap while any fade or text swap is
		/// running, so one tap cannot skip a step mid-animation.
		/// </summary>
		public void NextStep(PPButtonBase button)
		{
			if (_textIsAnimating || _bubbleIsAnimating)
			{
				return;
			}
			NextStep();
		}

		/// <summary>
		/// Text fades out at 3 per second (about 0.33 s), is replaced, and then fades back in at
		/// the same rate.
		/// </summary>
		public IEnumerator ChangeText(string text)
		{
			_textIsAnimating = true;
			while (anna.text.opacity > 0)
			{
				anna.text.opacity -= Time.deltaTime * 3;
				yield return null;
			}
			anna.text.text = text;
			while (anna.text.opacity < 1)
			{
				anna.text.opacity += Time.deltaTime * 3;
				yield return null;
			}
			_textIsAnimating = false;
		}

		/// <summary>
		/// Bubble and text rise at 4 per second (about 0.25 s) from zero. The next button then
		/// appears at full opacity and starts a shake coroutine that runs on the button itself.
		/// </summary>
		public IEnumerator ShowBubble()
		{
			anna.bubble.opacity = 0;
			anna.text.opacity = 0;
			anna.buttonNext.GetComponent<PPSprite> ().opacity = 0;
			while (anna.bubble.opacity < 1) 
			{
				anna.bubble.opacity += Time.deltaTime * 4;
				anna.text.opacity += Time.deltaTime * 4;
				yield return null;
			}
			anna.buttonNext.GetComponent<PPSprite> ().opacity = 1;
			anna.buttonNext.StartCoroutine(anna.buttonNext.GetComponent<ShakingRightLeft> ().ShakeAnimation());
		}
	}
}
