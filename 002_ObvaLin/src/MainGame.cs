/*
 * Runs the main game scene. Start waits for the game core to load, settles the tutorial state, and
 * sizes the bottom bar and its wood tiles to the camera width. It binds the coin and pearl
 * counters and buttons, then configures the scroller with the area count and a starting index.
 * Scroll indices are laid out as special areas first, then one per core lot, then an End area;
 * CreateArea turns an index into its area at a given position. The static returnlotIndex carries a
 * scroll position across a scene reload and is cleared once used, and DoDestroy removes the
 * listeners that Start adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ObvaLin.Core;
using ObvaLin.GameData;

using UnityEngine;

namespace ObvaLin
{
    public class MainGame : SingletonBehaviour<MainGame>
    {
        /// <summary>
        /// Scene loaded by Open; the debug level keys instead reload whatever scene is currently
        /// loaded.
        /// </summary>
        public const string SceneNameVertical = "main_vertical";

        public PopupBase currentFullScreenPopup { get; set; }

        // configuration

        public const int EndArea = 0;
        /// <summary>
        /// Added to CentralOfficeArea only when debug UI is off, so both modes end up with
        /// CentralOfficeArea + 1 special areas.
        /// </summary>
        public const int SpecialAreasEndCount = 1;

        public static int UtilitiesArea
        {
            get { return 0; }
        }

        /// <summary>
        /// With debug UI off this equals UtilitiesArea (both 0); CreateArea then builds Parking at
        /// index 0, because the Utilities branch requires allowDebugUI.
        /// </summary>
        public static int ParkingArea
        {
            get { return GameCore.allowDebugUI ? UtilitiesArea + 1 : UtilitiesArea; }
        }

        public static int CentralOfficeArea
        {
            get { return ParkingArea + 1; }
        }

        /// <summary>
        /// Debug on: Utilities 0, Parking 1, CentralOffice 2, count 3. Debug off: Parking 0,
        /// CentralOffice 1, count 1 + 1 = 2. Building lots start at this index.
        /// </summary>
        public static int SpecialAreasStartCount
        {
            get { return GameCore.allowDebugUI ? CentralOfficeArea + 1 : CentralOfficeArea + SpecialAreasEndCount; }
        }

        /// <summary>
        /// Horizontal spacing between areas: CreateLot places an area at BottomBarWidth * position.
        /// </summary>
        private const float BottomBarWidth = 450f;
        private const float BottomBarHeight = 78f;

        public float coinChance = 0.4f;
        public float pearlChance = 0.01f;
        public float maxCoinValueCoef = 0.1f;

        public float weightsCoef = 5f;

        public Camera worldCamera;
        public Transform bottomTransform;
        public PPSpriteBundle mainBundle;
        public PPSpriteBundle trashBundle;
        public Transform lotContainer;
        public LotAreaUI lotUIPrototype;
        public GameLotUIControl lotUIControlPrototype;
        public LotUISleepOverlay lotUISleepOverlayPrototype;
        public LotUIStartBuildOverlay lotUIStartBuildOverlayPrototype;
        public LotUIUpgradeOverlay lotUIUpgradeOverlayPrototype;
        public MainGameScroller scroller;
        public PPTextMesh coinsText;
        public PPTextMesh pearlsText;
        public ZoneSelectPopup zoneSelectPopupPrototype;
        public BuildSelectPopup buildSelectPopupPrototype;
        public MenuPopup menuPopupPrototype;
        public CoinFlyOut coinFlyOutPrototype;
        public YouHaveEarnedPopup youHaveEarnedPopupPrototype;
        public NewVisitorPopup newVisitorPopupPrototype;
        public HatPopup hatPopupPrototype;
        public GameObject manAppearEffectPrototype;
        public TouchLayerArea bottomTouchLayer;
        public PPSpriteButton homeButton;
        public GameObject dropCoinPrototype;
        public GameObject dropPearlPrototype;
        public Transform translateCoinsToTarget;
        public PPSpriteBundle[] preloadBundles;
        public Tutorial tutorial;

        public GameObject coinsObject;
        public GameObject pearlsObject;

        public PPSpriteButton buyButton;

        public PPSpriteButton menuButton;

        public Color moneyBubbleTextColor;

        public string lastBubbleMessage;

        public PPAudioClipAlias coinDropSound;
        public PPAudioClipAlias coinClickSound;

        /// <summary>
        /// Static, so it survives the scene reload done by DebugCoroutine; -1 means no position to
        /// restore, and Start resets it to -1 after use.
        /// </summary>
        public static int returnlotIndex = -1;

        /// <summary>
        /// Pairs of lot index and its men; AddManInfo keeps a single entry per lot index when all
        /// updates go through it.
        /// </summary>
        public List<KeyValuePair<int, List<ManBase>>> mansInLots = new List<KeyValuePair<int, List<ManBase>>>();

        public float lotSpecialBubbleWalking = 0.7f;
        public float lotSpecialBubbleLying = 0.7f;

        public int levelPlusCountMaxPeople = 3;

        // runtime members

        public static void Open()
        {
            Loader.LoadLevel(MainGame.SceneNameVertical);
        }

        /// <summary>
        /// Removes the handlers that Start subscribed, so the core's change events no longer reach
        /// this destroyed instance.
        /// </summary>
        protected override void DoDestroy()
        {
            GlobalSingleton<PPTextureManager>.current.IncrementBatch();
            GlobalSingleton<GameCore>.current.CoinsChanged.RemoveListener(UpdateCoins);
            GlobalSingleton<GameCore>.current.PearlsChanged.RemoveListener(UpdatePearls);
        }

        /// <summary>
        /// Linear search for an existing entry with this lot index; if found it is removed and the
        /// new list appended, so a re-added lot moves to the end of mansInLots.
        /// </summary>
        public void AddManInfo(int lotIndex, List<ManBase> mans)
        {
            bool find = false;
            int findIndex = 0;

            for (int i = 0; i < this.mansInLots.Count; ++i)
            {
                if (this.mansInLots[i].Key == lotIndex)
                {
                    find = true;
                    findIndex = i;
                    break;
                }
            }

            if (find)
            {
                this.mansInLots.RemoveAt(findIndex);
            }

            this.mansInLots.Add(new KeyValuePair<int, List<ManBase>>(lotIndex, mans));
        }

        protected override void DoAwake()
        {
            base.DoAwake();
            Screen.fullScreen = true;
        }

        /// <summary>
        /// Runs as a coroutine so it can wait for the core and the texture manager across frames;
        /// the loader stays visible until the end.
        /// </summary>
        IEnumerator Start()
        {
            Loader loader = Loader.FinishLoading();

            GlobalSingleton<PPSoundManager>.current.PlayMusic("Music/ambient", true);

            // Polls once per frame; everything below reads core data such as tutorialData and
            // lots.
            while (GlobalSingleton<GameCore>.current.isLoaded == false) {
                yield return null;
            }

            GlobalSingleton<SocialManager>.Initialize();

            // Inactive means the tutorial has not begun: the tutorial coroutine is started and the
            // bottom controls are not enabled here. Otherwise controls are enabled, a Done stage
            // becomes Finished with subStage reset, and a leading Done entry is dropped from the
            // queue.
            if (GlobalSingleton<GameCore>.current.tutorialData.stage == (int)TutorialData.Stage.Inactive) {
                StartCoroutine(tutorial.SummonAnna());
            } else {
                EnableBottomControls();

                if (GlobalSingleton<GameCore>.current.tutorialData.stage == (int)TutorialData.Stage.Done) {
                    GlobalSingleton<GameCore>.current.tutorialData.stage = (int)TutorialData.Stage.Finished;
                    GlobalSingleton<GameCore>.current.tutorialData.subStage = 0;
                }

                if (GlobalSingleton<GameCore>.current.tutorialData.queue.Count > 0 &&
                    GlobalSingleton<GameCore>.current.tutorialData.queue[0] == (int)TutorialData.Stage.Done) {
                    GlobalSingleton<GameCore>.current.tutorialData.queue.RemoveAt(0);
                }

                tutorial.ShowAnnaIfNeeded();
            }

            for (int i = 0; i < preloadBundles.Length; ++ i) {
                preloadBundles[i].Preload();
            }

            // Visible height is twice orthographicSize and width is aspect times height; e.g. size
            // 5 and aspect 0.5 give height 10 and width 5.
            float orthoHeight = 2f * worldCamera.orthographicSize;
            float orthoWidth = worldCamera.aspect * orthoHeight;

            // Puts the bottom bar at the bottom edge and stretches its touch area over the full
            // visible width, centred on x = 0.
            bottomTransform.position = new Vector3(0f, -0.5f * orthoHeight, 50f);
            bottomTouchLayer.TouchArea.x = -0.5f * orthoWidth;
            bottomTouchLayer.TouchArea.width = orthoWidth;
            bottomTouchLayer.RefreshLayer();

            Vector3 newPos = coinsText.transform.position;
            newPos.z = -5f; // hack for camera
            coinsText.transform.position = newPos;
            newPos = pearlsText.transform.position;
            newPos.z = -5f; // hack for camera
            pearlsText.transform.position = newPos;

            PPSpriteAnimation anim;

            // Tiles panel_wood sprites to cover the width. E.g. width 1000 and tile width 450:
            // CeilToInt gives 3, the first tile sits at -450, then 0 and 450, a centred row
            // spanning -675 to 675.
            if (mainBundle.FindAnimation("panel_wood", out anim)) {
                float barWidth = anim.atlas.sprites[anim.startIndex].spriteArea.width;
                int createCount = Mathf.CeilToInt(orthoWidth / barWidth);
                Vector3 pos = new Vector3(-0.5f * barWidth * (createCount - 1), 0f, 0f);
                for (int i = 0; i < createCount; ++ i) {
                    GameObject wood = new GameObject("bottom");
                    Transform tr = wood.transform;
                    tr.parent = bottomTransform;
                    tr.localPosition = pos;
                    PPSprite sp = wood.AddComponent<PPSprite>();
                    sp.spriteBundle = mainBundle;
                    sp.startSprite = "panel_wood";
                    pos.x += barWidth;
                }
            }

            LotAreaUI.ConfigureDimensions(BottomBarHeight, orthoHeight, lotContainer);

            // Refreshes both counters once before subscribing, so they show current values before
            // any change event fires.
            GameCore core = GlobalSingleton<GameCore>.current;
            UpdateCoins(core);
            UpdatePearls(core);
            core.CoinsChanged.AddListener(UpdateCoins);
            core.PearlsChanged.AddListener(UpdatePearls);

            homeButton.Tap = OnHomeTap;
            buyButton.Tap = OnBuyTap;
            menuButton.Tap = OnMenuTap;


            // The extra 1 in the count is the End area. A first entry starts on the first building
            // lot (CentralOfficeArea + 1), a debug reload returns to the saved index, and
            // otherwise play starts on the central office.
            if (GlobalSingleton<GameCore>.current.tutorialData.stage == (int)TutorialData.Stage.Inactive) {
                //first enter into game
                scroller.Configure(this, core.lots.Count + SpecialAreasStartCount + 1, CentralOfficeArea + 1);

            } else if (MainGame.returnlotIndex >= 0) {
                //return from normal
                scroller.Configure(this, core.lots.Count + SpecialAreasStartCount + 1, MainGame.returnlotIndex);

            } else {
                //start game : default building
                scroller.Configure(this, core.lots.Count + SpecialAreasStartCount + 1, CentralOfficeArea);
            }

            MainGame.returnlotIndex = -1;

            scroller.enabled = true;

            // Waits one frame after setup, then unloads unused textures and waits for the texture
            // manager to finish before hiding the loader.
            yield return null;

            // let the system reclaim all loaded resources
            GlobalSingleton<PPTextureManager>.current.UnloadUnusedTextures();

            while (GlobalSingleton<PPTextureManager>.current.isLoading)
            {
                yield return null;
            }

            int coinsFromLastSession = core.GetCoinsFromLastSession();

            // Offers the earned popup only for a positive amount from the previous session.
            if (coinsFromLastSession > 0) {
                YouHaveEarnedPopup earnedPopup = Popup.Spawn(youHaveEarnedPopupPrototype);
                earnedPopup.coins = coinsFromLastSession;
            }

            loader.Hide();

            StartCoroutine(DebugCoroutine());
        }

        /// <summary>
        /// Called from Start when the tutorial is not Inactive; the tutorial path leaves these
        /// objects as they are.
        /// </summary>
        public void EnableBottomControls()
        {
            homeButton.gameObject.SetActive(true);
            coinsObject.SetActive(true);
            pearlsObject.SetActive(true);
            buyButton.gameObject.SetActive(true);
            menuButton.gameObject.SetActive(true);
        }

        void OnHomeTap(PPButtonBase button)
        {
            scroller.ScrollTo(CentralOfficeArea);
        }

        /// <summary>
        /// Toggles the menu: ignored while scrolling is disabled. Any open full-screen popup is
        /// closed first; if it was the main menu the slot is cleared, otherwise a new menu is
        /// created at z 55 and stored.
        /// </summary>
        void OnMenuTap(PPButtonBase b)
        {
            if (scroller.scrollDisabled) {
                return;
            }

            if (currentFullScreenPopup != null) {
                currentFullScreenPopup.Close();
            }

            if (currentFullScreenPopup is MenuPopup && (currentFullScreenPopup as MenuPopup).isMainMenu) {
                currentFullScreenPopup = null;
            } else {
                currentFullScreenPopup = Instantiate(menuPopupPrototype, new Vector3(0f, 0f, 55f), Quaternion.identity);
            }
        }
        void OnBuyTap(PPButtonBase button)
        {
            if (scroller.scrollDisabled) {
                return;
            }

            PearlBuyPopup.Create(20f);
        }

        void UpdatePearls(GameCore core)
        {
            int pearls = core.pearls;

            pearlsText.text = pearls.ToString( "N0", Tables.numberFormat );
        }

        /// <summary>
        /// Totals above 1,000,000 are shown in thousands with a K suffix; e.g. 2,345,678 becomes
        /// 2345 formatted with N0 plus K. Exactly 1,000,000 is shown in full.
        /// </summary>
        void UpdateCoins(GameCore core)
        {
            string suffix = string.Empty;
            int coins = core.displayCoins;

            if( coins > 1000000 ) {
                coins /= 1000;
                suffix = "K";
            }

            coinsText.text = coins.ToString( "N0", Tables.numberFormat ) + suffix;
        }

        IEnumerator DebugCoroutine()
        {
            while (true) {
                yield return null;

                bool up = false;

                // PageUp is read only when PageDown is not pressed, so pressing both counts as
                // PageDown.
                if (!Input.GetKeyDown(KeyCode.PageDown) && !(up = Input.GetKeyDown(KeyCode.PageUp))) {
                    continue;
                }

                // Converts the scroll index to a core lot index; special areas and the End area
                // give values outside the lot range and are ignored.
                int currentLot = scroller.currentLotIndex - SpecialAreasStartCount;

                if (currentLot < 0 || currentLot >= GlobalSingleton<GameCore>.current.lots.Count) {
                    continue;
                }

                Lot lot = GlobalSingleton<GameCore>.current.lots[currentLot];

                // Levels are clamped to 0..5; at either bound the level is unchanged and nothing
                // is reloaded.
                int newLevel = Mathf.Clamp((up ? lot.level + 1 : lot.level - 1), 0, 5);

                if (lot.level == newLevel) {
                    continue;
                }

                lot.DebugSetLevel(newLevel);
                // Saves the scroll position so Start returns to this lot after the scene reloads
                // with the new level.
                returnlotIndex = scroller.currentLotIndex;
                Loader.LoadLevel(Application.loadedLevelName);
            }
        }

        /// <summary>
        /// Instantiates an area under lotContainer at x = 450 * position; e.g. position 3 gives x =
        /// 1350.
        /// </summary>
        LotAreaUI CreateLot(int position, LotUIBase lot)
        {
            LotAreaUI areaUI = Instantiate(lotUIPrototype);
            Transform tr = areaUI.transform;
            tr.parent = lotContainer;
            tr.localPosition = new Vector3( BottomBarWidth * position, 0f, 0f );

            areaUI.Configure( position, lot );

            return areaUI;
        }

        /// <summary>
        /// Builds the lot UI by the core lot's name, then configures it with the lot and the
        /// position value.
        /// </summary>
        LotAreaUI CreateBuildingLot(int index, Lot coreLot)
        {
            var ui = CreateLot(index, LotUIBase.Create(coreLot.name));
            (ui.lot as LotUI).Configure(coreLot, index);
            return ui;
        }

        /// <summary>
        /// index chooses the content and position the x offset. Debug off with 4 lots: 0 Parking, 1
        /// CentralOffice, 2..5 lots 0..3, 6 gives endIndex 0 and End, 7 and above are empty areas.
        /// </summary>
        public LotAreaUI CreateArea(int index, int position)
        {
            if (index < SpecialAreasStartCount) {
                if (GameCore.allowDebugUI && index == UtilitiesArea) {
                    return CreateLot(position, LotUIBase.Create("Utilities"));
                }

                if (index == ParkingArea) {
                    return CreateLot(position, LotUIBase.Create("Parking"));
                }

                if (index == CentralOfficeArea) {
                    CentralOfficeLotUI office = LotUIBase.Create("CentralOffice") as CentralOfficeLotUI;
                    office.Configure();
                    return CreateLot(position, office);
                }

                // Any special index that matches no named area becomes an empty area.
                return CreateEmptyArea(position);
            }

            int endIndex = (index - SpecialAreasStartCount) - GlobalSingleton<GameCore>.current.lots.Count;

            //End Logic
            if (EndArea == endIndex)
            {
                LotUIBase end = LotUIBase.Create("End");
                LotAreaUI area = CreateLot(position, end);
                (end as EmptyLotUI).LoadOverlay(area);
                return area;
            }

            if (endIndex < 0) {
                return CreateBuildingLot(position, GlobalSingleton<GameCore>.current.lots[index - SpecialAreasStartCount]);
            } else {
                return CreateEmptyArea(position);
            }
        }

        public LotAreaUI CreateEmptyArea(int position) { return CreateLot(position, null); }

        /// <summary>
        /// Alternates the home button between hover and normal every 0.2 seconds until the scroller
        /// reaches the central office. The button is rechecked after each wait and the coroutine
        /// stops if it is gone; the extra null yield adds one frame per cycle.
        /// </summary>
        public virtual IEnumerator StartBlinkingHomeButton(){
            while(this.scroller.currentLotIndex != MainGame.CentralOfficeArea){

                if(this.homeButton == null)
                    yield break;

                this.homeButton.GetComponent<PPSprite>().Play(this.homeButton.HoverState);

                yield return  new WaitForSeconds(0.2f);

                if(this.homeButton == null)
                    yield break;

                this.homeButton.GetComponent<PPSprite>().Play(this.homeButton.NormalState);

                yield return  new WaitForSeconds(0.2f);

                yield return null;
            }
        }
    }
}
