/*
 * Presents one game lot on screen and keeps it in step with its core Lot, reacting to the lot's
 * state changes, upgrades and scroll visibility. Depending on the state, it swaps in a
 * build-ground lot, spawns residents or cleaners with trash on their islands, and shows sleep or
 * upgrade overlays. Spawning and removal run as coroutines that coordinate through the shared
 * _addCoroutine and _removeCoroutine fields: adders wait until removal finishes, removal stops any
 * running adder, and the upgrade overlay waits for both. While the lot is visible and not
 * sleeping, a bubble coroutine makes random residents speak and sometimes drop coins or pearls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ObvaLin;
using ObvaLin.Core;

using RalteNex;

namespace ObvaLin
{
	public class LotUI : LotUIBase
	{
		public static bool FillAllAvailableSpots = true;

		/// <summary>
		/// Sprite names played from the trash bundle; SelectTrashSprites picks 7 of these 12 at
		/// random, one per selected trash spot.
		/// </summary>
		public static string[] TrashSprites = new string[] 
		{
			"trash_banana",
			"trash_orange",
			"trash_apple",
			"trash_bottle",
			"trash_box",
			"trash_box_open",
			"trash_can",
			"trash_can_lay",
	
			"trash_cup",
			"trash_paper",
			"trash_flyer",
			"trash_snickers"
		};
		
		private const float BubbleProbabilty = 0.3f;
		private const float BubbleWaitMin = 2.0f;
		private const float BubbleWaitMax = 6.5f;
		/// <summary>
		/// Min and max are equal, so every bubble is shown for 6 seconds.
		/// </summary>
		private const float BubbleShowMin = 6.0f;
		private const float BubbleShowMax = 6.0f;

		public PPOpacityController lotOpacityController;
		
		public ObvaLin.Core.Lot coreLot;
		/// <summary>
		/// Residents still to be placed; its count sets how many free islands the add methods fill,
		/// and removal resets it to the full mansInfo list.
		/// </summary>
		public List<ObvaLin.Core.ManInfo> mansNotSummoned;
		
		public PPSprite[] trashSpots;
	
	    private BuildGroundLotUI _buildGround;
	    private EmptyLotUI _emptyGround;
		private LotUISleepOverlay _sleepOverlay;
		private LotUIUpgradeOverlay _upgradeOverlay;
		private LotUIStartBuildOverlay _startBuildOverlay;

		protected IEnumerator _addCoroutine;
	    protected IEnumerator _removeCoroutine;
		
		private int _scrollIndex;
		/// <summary>
		/// Islands this lot has populated, in spawn order; removal, bubbles and counting walk it
		/// and stop at the first destroyed entry.
		/// </summary>
		protected List<ManIslandBase> _peopleIslands = new List<ManIslandBase>();
		
		/// <summary>
		/// Stays false during the OnStateChanged call made from Configure, so the initial build is
		/// instant; later state changes run the animated coroutines.
		/// </summary>
		private bool _isConfigured;

		/// <summary>
		/// Non-null while a bubble is on screen.
		/// </summary>
		private ManBubble _bubble;
		/// <summary>
		/// The running bubble coroutine, or null when none runs, so OnCurrentLotIndexChanged never
		/// starts a second one.
		/// </summary>
		private IEnumerator _bubbles;
		/// <summary>
		/// Set from the scroller's visibility of this lot; the bubble loop exits once it turns
		/// false.
		/// </summary>
		private bool _allowBubbles;
		
		/// <summary>
		/// Builds the interactive control from the shared prototype and binds it to this lot's core
		/// data and the given area.
		/// </summary>
		public override LotUIControlBase CreateControl(LotAreaUI area)
		{
			GameLotUIControl control = Instantiate<GameLotUIControl>(
				MainGame.current.lotUIControlPrototype);
			control.Configure(this.coreLot, area);
			return control;
		}
		
		/// <summary>
		/// Calls OnStateChanged while _isConfigured is still false, so the first layout is built at
		/// once; _isConfigured is set last so that later changes animate. A level of -1 counts as 0
		/// when hiding levels above the current one, so only level-0 parts start visible.
		/// </summary>
		public void Configure(ObvaLin.Core.Lot coreLot, int scrollIndex)
		{
			this.coreLot = coreLot;
			this._scrollIndex = scrollIndex;
			this.mansNotSummoned = new List<ManInfo>(coreLot.mansInfo);
			this._peopleIslands = new List<ManIslandBase>();
			
			coreLot.StateChanged.AddListener(OnStateChanged);
		    coreLot.Upgraded.AddListener(OnUpgraded);

            OnStateChanged(coreLot);

		    LotUILevel[] levels = GetComponentsInChildren<LotUILevel>();
            int level = coreLot.level > -1 ? coreLot.level : 0;
		    for (int i = 0; i < levels.Length; i++)
		    {
		        if (levels[i].levelRequired > level && levels[i].opacityController)
		        {
		            levels[i].opacityController.opacity = 0f;
		        }
		    }

			MainGame.current.scroller.CurrentLotIndexChanged.AddListener(OnCurrentLotIndexChanged);
			this.OnCurrentLotIndexChanged(MainGame.current.scroller);

		    _isConfigured = true;
		}

	    /// <summary>
	    /// Treats the last mansInfo entry as the resident the upgrade added, fades in every level
	    /// part now allowed, replaces the upgrade overlay, and starts adding people. A new upgrade
	    /// overlay is queued only if more levels are still available.
	    /// </summary>
	    public void OnUpgraded(ObvaLin.Core.Lot lot)
	    {
	        var man = lot.mansInfo[lot.mansInfo.Count - 1];
            mansNotSummoned.Add(man);

            LotUILevel[] levels = GetComponentsInChildren<LotUILevel>();
	        for (int i = 0; i < levels.Length; i++)
	        {
	            if (levels[i].levelRequired <= coreLot.level && levels[i].opacityController)
	            {
	                StartCoroutine(ShowLotLevelFromOpacity(levels[i]));
	            }
	        }

	        if (_upgradeOverlay != null)
	        {
	            Destroy(_upgradeOverlay.gameObject);
	            _upgradeOverlay = null;
	        }

	        StartCoroutine(_addCoroutine = AddPeopleCoroutine());

            if (coreLot.availableLevel > coreLot.level)
            {
                StartCoroutine(ShowUpgradeOverlay());
            }
        }

	    /// <summary>
	    /// Raises opacity by 2 per second, so a hidden level takes about half a second to appear.
	    /// </summary>
	    private IEnumerator ShowLotLevelFromOpacity(LotUILevel lotLevel)
	    {
            float speed = 2.0f;

	        while (lotLevel.opacityController.opacity < 1)
	        {
	            lotLevel.opacityController.opacity += Time.deltaTime * speed;
                yield return null;
	        }
        }

		/// <summary>
		/// The scroller listener is removed only when the game and its scroller still exist, since
		/// either may already be destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			if (MainGame.current && MainGame.current.scroller)
			{
				MainGame.current.scroller.CurrentLotIndexChanged.RemoveListener(
					OnCurrentLotIndexChanged);
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Bubbles start only when the lot becomes visible, none are running, and the lot is not
		/// sleeping.
		/// </summary>
		void OnCurrentLotIndexChanged(MainGameScroller scroller)
		{
		    _allowBubbles = scroller.IsVisible(this._scrollIndex);
		    if (this._allowBubbles && this._bubbles == null && coreLot.state != LotState.Sleeping)
			{
				StartCoroutine(_bubbles = BubbleCoroutine());
			}
		}
		
		/// <summary>
		/// Building swaps the lot's own visuals for a BuildGround lot and returns early. Any other
		/// state first removes any build ground with a cross-fade and clears the residents,
		/// instantly before configuration and animated after it. Sleeping then adds cleaners, trash
		/// and the sleep overlay. Normal adds residents, when the level is at least 0, and may
		/// queue the upgrade overlay; every non-sleeping state drops the sleep overlay.
		/// </summary>
		void OnStateChanged(ObvaLin.Core.Lot lot)
		{
		    if (lot.state == LotState.Building)
		    {
                if (_startBuildOverlay)
                {
                    Destroy(_startBuildOverlay.gameObject);
                    _startBuildOverlay = null;
                }

		        if (_emptyGround)
		        {
		            Destroy(_emptyGround.gameObject);
		            _emptyGround = null;
		        }

		        if (!_buildGround)
		        {
                    lotOpacityController.gameObject.SetActive(false);
		            _buildGround = (BuildGroundLotUI)LotUIBase.Create(BuildGround);
		            _buildGround.StartCoroutine(_buildGround.ShowFromOpacity());
		            _buildGround.StartCoroutine(_buildGround._addCoroutine = _buildGround.AddWorkersCoroutine());
		            // Parenting to this lot with zero local position and unit scale places the
		            // build ground exactly over it; the property setter keeps world placement, so
		            // moving it up to this lot's parent leaves it there as a sibling.
		            var transform = _buildGround.transform;
		            transform.parent = this.transform;
		            transform.localPosition = Vector3.zero;
		            transform.localScale = Vector3.one;
		            transform.parent = this.transform.parent;
		        }

		        return;
		    }

            if (_buildGround)
            {
                StartCoroutine(_buildGround.removeCoroutine = _buildGround.RemovePeopleCoroutine());
                StartCoroutine(ShowBuildLot());
            }
            else
            {
                lotOpacityController.gameObject.SetActive(true);
            }

            if (this._isConfigured)
		    {
		        StartCoroutine(_removeCoroutine = RemovePeopleCoroutine());
		    }
		    else
		    {
                // Not configured yet, so people are cleared at once, with no fade, before the
                // initial state is built.
                RemovePeople();
		    }

		    if (lot.state == LotState.Sleeping)
		    {
		        if (_upgradeOverlay)
		        {
		            Destroy(_upgradeOverlay.gameObject);
		            _upgradeOverlay = null;
		        }

				if (!this._isConfigured)
				{
					AddCleaners();

					if (!this._sleepOverlay)
					{
						this._sleepOverlay =
							Instantiate(MainGame.current.lotUISleepOverlayPrototype);
						this._sleepOverlay.Configure(this);
					}
				}
				else
				{
                    StartCoroutine(_addCoroutine = AddCleanersAndOverlayCoroutine());
				}
			}
			else
			{
			    if (lot.state == LotState.Normal)
			    {
                    if (coreLot.level > -1)
                    {
                        if (!_isConfigured)
                        {
                            AddPeople();
                        }
                        else
                        {
                            StartCoroutine(_addCoroutine = AddPeopleCoroutine());
                        }
                    }

			        if (coreLot.availableLevel > coreLot.level)
			        {
			            StartCoroutine(ShowUpgradeOverlay());
			        }
			        
			        // Returning to Normal may need bubbles restarted, since the bubble loop ends
			        // while sleeping.
			        OnCurrentLotIndexChanged(MainGame.current.scroller);
			    }
			    
				if (this._sleepOverlay)
				{
					Destroy(this._sleepOverlay.gameObject);
					this._sleepOverlay = null;
				}
			}
		}

	    /// <summary>
	    /// Waits until adding people and the build ground's removal have both finished, so the
	    /// overlay appears over a settled lot.
	    /// </summary>
	    public IEnumerator ShowUpgradeOverlay()
	    {
	        while (this._addCoroutine != null)
	        {
	            yield return null;
	        }

	        while (_buildGround && _buildGround.removeCoroutine != null)
	        {
	            yield return null;
	        }
            
            this._upgradeOverlay = Instantiate(MainGame.current.lotUIUpgradeOverlayPrototype);
            this._upgradeOverlay.Configure(this);
        }

	    /// <summary>
	    /// Waits for any removal, then fills randomly chosen free islands one by one, each fading
	    /// in over 0.25 seconds after textures finish loading. _addCoroutine is cleared before the
	    /// tutorial step, so a waiting upgrade overlay can appear during that one-second delay.
	    /// </summary>
	    private IEnumerator AddPeopleCoroutine()
		{
		    while (this._removeCoroutine != null)
		    {
		        yield return null;
		    }
            
			List<ManIslandBase> islands;
			PreparePeople(out islands);

		    GameObject manAppertEffect = MainGame.current.manAppearEffectPrototype;

			ManSpawnHelper spawnHelper = ManBase.AcquireSpawnHelper();
			ManSpawnDelegate spawner = spawnHelper.Create;
			
			// Picks as many free islands as there are residents in mansNotSummoned, or every free
			// island if there are fewer islands than that.
			List<int> pickedIdx = PickRandomIndexes(0, islands.Count, mansNotSummoned.Count);
			for (int islandIndex = 0; islandIndex < islands.Count; islandIndex++)
			{
				if (!pickedIdx.Contains(islandIndex))
				{
					continue;
				}
				
				ManIslandBase island = islands[islandIndex];
				
				this._peopleIslands.Add(island);

				ManBase man = island.SpawnMan(spawner, lotOpacityController, this);
				man.opacity = 0;
				
				// Keeps the resident invisible until pending textures have loaded, so the fade
				// starts on a drawn sprite.
				while (PPTextureManager.current.isLoading)
				{
					yield return null;
				}

				Transform trans;
			    var effect = Instantiate(manAppertEffect);
			    trans = effect.transform;

			    trans.parent = man.transform;
				trans.localPosition = Vector3.zero;
				trans.localScale = Vector3.one;
				
				var beginTime = 0f;
				var duration = 0.25f;
				while (beginTime < duration)
                {
                    yield return null;

				    beginTime += Time.deltaTime;
				    man.opacity = beginTime / duration;
				}
				
				man.opacity = 1.0f;

				island.Activate();
			}

			ManBase.ReleaseSpawnHelper(spawnHelper);

			_addCoroutine = null;

            if (GameCore.current.tutorialData.stage == 4 && GameCore.current.tutorialData.subStage == 3)
            {
                yield return new WaitForSeconds(1.0f);
                MainGame.current.tutorial.NextStep();
            }
		}

		/// <summary>
		/// Walks the range [from, to) and keeps each index on a coin flip, but forces a pick once
		/// the remaining need equals the indexes left. With 0..5 and 2 to pick, if nothing is
		/// picked by i=3, indexes 3 and 4 are both forced. If countToPick is larger than the range,
		/// every index is returned.
		/// </summary>
		public List<int> PickRandomIndexes(int from, int to, int countToPick)
		{
			if (countToPick == 0)
			{
				return new List<int>();
			}
			
			List<int> picked = new List<int>(countToPick);
			for (int i = from; i < to; i++)
			{
				int coinFlip = UnityEngine.Random.Range(0, 2);
				if (coinFlip == 0 || countToPick - picked.Count >= (to - i))
				{
					picked.Add(i);
					if (picked.Count == countToPick)
					{
						break;
					}
				}
			}
			return picked;
		}
		
		/// <summary>
		/// The instant form of AddPeopleCoroutine, with no waiting, effect or fade; it is used only
		/// before configuration.
		/// </summary>
		private void AddPeople()
		{
			List<ManIslandBase> islands = new List<ManIslandBase>();
			PreparePeople(out islands);

			ManSpawnHelper spawnHelper = ManBase.AcquireSpawnHelper();
			ManSpawnDelegate spawner = spawnHelper.Create;
			
			List<int> pickedIdx = PickRandomIndexes(0, islands.Count, mansNotSummoned.Count);
			for (int islandIndex = 0; islandIndex < islands.Count; islandIndex++)
			{
				if (!pickedIdx.Contains(islandIndex))
				{
					continue;
				}
				
				ManIslandBase island = islands[islandIndex];

				this._peopleIslands.Add(island);

				island.SpawnMan(spawner, lotOpacityController, this);
				island.Activate();
			}
			
			ManBase.ReleaseSpawnHelper(spawnHelper);
		}
		
		/// <summary>
		/// Keeps only islands usable at the current level that are empty and are not cleaner
		/// islands. A maxLevel of -1 means no cap; with maxLevel 1 and level 2 the island is
		/// skipped. An island under a LotUILevel that needs a higher level is also skipped.
		/// </summary>
		private void PreparePeople(out List<ManIslandBase> islands)
		{
			islands = new List<ManIslandBase>();
			ManIslandBase[] allIslands = GetComponentsInChildren<ManIslandBase>();
			for (int i = 0; i < allIslands.Length; i++)
            {
                if (allIslands[i].maxLevel >= 0 && coreLot.level > allIslands[i].maxLevel)
                {
                    continue;
                }

                Transform parent = allIslands[i].transform.parent;
                LotUILevel lotUILevel = parent ? parent.GetComponent<LotUILevel>() : null;
                if (lotUILevel && lotUILevel.levelRequired > coreLot.level)
                {
                    continue;
                }

			    if (allIslands[i] is ManIslandCleaner || allIslands[i].man != null)
				{
					continue;
				}

				islands.Add(allIslands[i]);
			}
		}

		/// <summary>
		/// Removes random spots until trashCount remain; with fewer spots than that, removeCount is
		/// negative and all spots are kept.
		/// </summary>
		public List<PPSprite> SelectTrashSpots(int trashCount)
		{
            var trashSpotsSelected = new List<PPSprite>(trashSpots);
            var removeCount = trashSpotsSelected.Count - trashCount;
            for (int i = 0; i < removeCount; i++)
                trashSpotsSelected.RemoveAt(UnityEngine.Random.Range(0, trashSpotsSelected.Count));

		    return trashSpotsSelected;
		}

        public List<string> SelectTrashSprites(int trashCount)
        {
            var trashSpritesSelected = new List<string>(TrashSprites);

            var removeCount = trashSpritesSelected.Count - trashCount;
            for (int i = 0; i < removeCount; i++)
                trashSpritesSelected.RemoveAt(UnityEngine.Random.Range(0, trashSpritesSelected.Count));

		    return trashSpritesSelected;
		}
		
		/// <summary>
		/// Shows 7 random trash sprites on 7 random spots at once; used when the lot starts out
		/// sleeping.
		/// </summary>
		private void AddTrash()
		{
			const int trashCount = 7;

		    var trashSpotsSelected = SelectTrashSpots(trashCount);
		    var trashSpritesSelected = SelectTrashSprites(trashCount);
            
		    for (int i = 0; i < trashSpotsSelected.Count; i++)
            {
			    trashSpotsSelected[i].ChangeBundle(MainGame.current.trashBundle);
			    trashSpotsSelected[i].Play(trashSpritesSelected[i]);
                trashSpotsSelected[i].gameObject.SetActive(true);
            }
		}

	    /// <summary>
	    /// The 0.4-second wait matches the fade in ShowTrashSpriteFromOpacity, so callers that
	    /// yield on this resume once the trash is visible.
	    /// </summary>
	    public IEnumerator AddTrashWithAnimation()
	    {
			const int trashCount = 7;

            var trashSpotsSelected = SelectTrashSpots(trashCount);
            var trashSpritesSelected = SelectTrashSprites(trashCount);

            for (int i = 0; i < trashSpotsSelected.Count; i++)
            {
                trashSpotsSelected[i].ChangeBundle(MainGame.current.trashBundle);
                trashSpotsSelected[i].Play(trashSpritesSelected[i]);
                trashSpotsSelected[i].opacity = 0;
                trashSpotsSelected[i].gameObject.SetActive(true);

                StartCoroutine(ShowTrashSpriteFromOpacity(trashSpotsSelected[i]));
            }

            yield return new WaitForSeconds(0.4f);
        }

		/// <summary>
		/// Fades every trash spot, even inactive ones, so all end hidden; it waits 0.25 seconds,
		/// the fade time, only if some trash was showing.
		/// </summary>
		public IEnumerator RemoveTrashWithAnimation()
		{
		    bool gotAnyTrash = false;
		    foreach (var sprite in trashSpots)
		    {
		        if (sprite.gameObject.activeSelf)
		        {
		            gotAnyTrash = true;
		        }

                StartCoroutine(HideTrashSprite(sprite));
		    }

		    if (gotAnyTrash)
		    {
		        yield return new WaitForSeconds(0.25f);
		    }
		}

	    public IEnumerator ShowTrashSpriteFromOpacity(PPSprite sprite)
	    {
            float appearTime = 0.4f;
		    float time = 0;
            while (time < appearTime)
            {
                yield return null;
                time += Time.deltaTime;
                sprite.opacity = time / appearTime;
            }
        }

        /// <summary>
        /// Opacity drops from 1 to 0 over 0.25 seconds; it is then forced to exactly 0 and the
        /// object is deactivated, since the last step can overshoot.
        /// </summary>
        public IEnumerator HideTrashSprite(PPSprite sprite)
	    {
            float hideTime = 0.25f;
            float time = hideTime;
            while (time > 0)
            {
                yield return null;
                time -= Time.deltaTime;
                sprite.opacity = time / hideTime;
            }

	        sprite.opacity = 0.0f;
	        sprite.gameObject.SetActive(false);
        }

		/// <summary>
		/// The instant form of AddCleanersCoroutine: fills every cleaner island and scatters trash.
		/// </summary>
		private void AddCleaners()
		{
			ManIslandBase[] islands;
			PrepareCleaners(out islands);

			ManSpawnDelegate spawner = new SingleManSpawnHelper("ManCleaner").Create;

			for (int islandIndex = 0; islandIndex < islands.Length; islandIndex++)
			{
				ManIslandBase island = islands[islandIndex];
				
				_peopleIslands.Add(island);

				island.SpawnMan(spawner, lotOpacityController, this);
				island.Activate();
			}

			AddTrash();
		}

        /// <summary>
        /// The sleep overlay is created only after the cleaners have finished appearing.
        /// </summary>
        private IEnumerator AddCleanersAndOverlayCoroutine()
	    {
	        yield return StartCoroutine(AddCleanersCoroutine());
	        this._sleepOverlay = Instantiate(MainGame.current.lotUISleepOverlayPrototype);
	        this._sleepOverlay.Configure(this);
	    }

        /// <summary>
        /// After any removal ends, trash fades in first, then each cleaner island gets a ManCleaner
        /// that fades in over 0.25 seconds.
        /// </summary>
        private IEnumerator AddCleanersCoroutine()
		{
		    while (this._removeCoroutine != null)
		    {
		        yield return null;
		    }

            yield return this.StartCoroutine(AddTrashWithAnimation());

            ManIslandBase[] islands;
			PrepareCleaners(out islands);

		    GameObject prefab = MainGame.current.manAppearEffectPrototype;
			ManSpawnDelegate spawner = new SingleManSpawnHelper("ManCleaner").Create;
			
			for (int islandIndex = 0; islandIndex < islands.Length; islandIndex++)
			{
				ManIslandBase island = islands[islandIndex];
				
				_peopleIslands.Add(island);

				ManBase man = island.SpawnMan(spawner, lotOpacityController, this);
				man.opacity = 0;
				
				while (PPTextureManager.current.isLoading)
				{
					yield return null;
				}
				
				Transform trans;
			    var effect = Instantiate(prefab);
			    trans = effect.transform;

			    trans.parent = man.transform;
				trans.localPosition = Vector3.zero;
				trans.localScale = Vector3.one;
				
				var beginTime = 0.0f;
				var duration = 0.25f;
				while (beginTime < duration)
                {
                    yield return null;

				    beginTime += Time.deltaTime;
				    man.opacity = beginTime / duration;
				}
				
				man.opacity = 1.0f;

				island.Activate();
			}
			
			this._addCoroutine = null;
		}
		
		private void PrepareCleaners(out ManIslandBase[] islands)
		{
			islands = GetComponentsInChildren<ManIslandCleaner>();
		}
		
		/// <summary>
		/// Stops any adder first, so its islands are not filled while they are being cleared. Trash
		/// fades out, then residents fade at speed 2, about half a second each, one after another,
		/// and are destroyed. Resetting mansNotSummoned lets the next add fill the full count
		/// again.
		/// </summary>
		protected virtual IEnumerator RemovePeopleCoroutine()
		{
		    if (this._addCoroutine != null)
		    {
		        this.StopCoroutine(this._addCoroutine);
		        this._addCoroutine = null;
		    }

		    yield return this.StartCoroutine(RemoveTrashWithAnimation());

            if (this._peopleIslands != null)
		    {
                for (int i = 0; i < this._peopleIslands.Count; i++)
                {
                    if (!this._peopleIslands[i])
                    {
                        break;
                    }

                    var effect = Instantiate(MainGame.current.manAppearEffectPrototype);
                    var trans = effect.transform;
                    trans.parent = this._peopleIslands[i].man.transform;
                    trans.localPosition = Vector3.zero;
                    trans.localScale = Vector3.one;
                    var speed = 2.0f;
                    while (this._peopleIslands[i].man.opacity > 0)
                    {
                        this._peopleIslands[i].man.opacity -= Time.deltaTime * speed;
                        yield return null;
                    }

                    this._peopleIslands[i].DestroyMan();
                }

                this._peopleIslands.Clear();
            }

			this._removeCoroutine = null;
            if (coreLot != null)
            {
                this.mansNotSummoned = new List<ManInfo>(coreLot.mansInfo);
            }
        }
		
		/// <summary>
		/// Same clean-up as RemovePeopleCoroutine, with no effect, fade or trash removal.
		/// </summary>
		protected void RemovePeople()
		{
		    if (this._addCoroutine != null)
		    {
		        this.StopCoroutine(this._addCoroutine);
		        this._addCoroutine = null;
		    }

            if (this._peopleIslands != null)
		    {
                for (int i = 0; i < this._peopleIslands.Count; i++)
                {
                    if (!this._peopleIslands[i])
                    {
                        break;
                    }

                    this._peopleIslands[i].DestroyMan();
                }
				
				this._peopleIslands.Clear();
			}

            if (coreLot != null)
            {
                this.mansNotSummoned = new List<ManInfo>(coreLot.mansInfo);
            }
        }

	    /// <summary>
	    /// Waits for the build ground's workers to leave, hides levels above the current one, and
	    /// waits for textures to load. It then cross-fades over 0.5 seconds, so at 0.25 seconds
	    /// both lots are at opacity 0.5, and finally destroys the build ground.
	    /// </summary>
	    private IEnumerator ShowBuildLot()
	    {
            while (_buildGround.removeCoroutine != null)
            {
                yield return null;
            }
	        
            lotOpacityController.gameObject.SetActive(true);
	        lotOpacityController.opacity = 0f;

	        LotUILevel[] lotLevels = GetComponentsInChildren<LotUILevel>();
            int level = coreLot.level > -1 ? coreLot.level : 0;
	        for (int i = 0; i < lotLevels.Length; i++)
	        {
	            if (lotLevels[i].levelRequired > level && lotLevels[i].opacityController)
	            {
                    lotLevels[i].opacityController.opacity = 0f;
                }
	        }

	        yield return null;

            while (PPTextureManager.current.isLoading)
            {
                yield return null;
            }

	        float timer = 0.5f;
            float time = 0;
            while (time < timer)
            {
                lotOpacityController.opacity = time / timer;
                _buildGround.lotOpacityController.opacity = 1f - (time/timer);
                yield return null;
                time += Time.deltaTime;
            }
	        
            lotOpacityController.opacity = 1f;
            Destroy(_buildGround.gameObject);
	        _buildGround = null;

	        yield break;
        }

        /// <summary>
        /// Each round waits 2–6.5 seconds, then picks a random resident from the live prefix of
        /// _peopleIslands. It shows a bubble whose message differs from the last one shown anywhere
        /// in the game. One random value decides drops: a pearl if it is below pearlChance and
        /// pearls are unlocked, otherwise a coin if it is below coinChance and the island is not a
        /// swim island.
        /// </summary>
        private IEnumerator BubbleCoroutine()
		{
			while (this._removeCoroutine != null)
		    {
		        yield return null;
		    }
			
			while (coreLot.state != LotState.Sleeping &&_allowBubbles)
			{
				float waitTime = UnityEngine.Random.Range(BubbleWaitMin, BubbleWaitMax);
				float time = 0;
				while (time < waitTime)
				{
					yield return null;
					time += Time.deltaTime;
				}

				if (coreLot.state == LotState.Sleeping || !_allowBubbles)
				{
					break;
				}
				
				// A bubble still showing, or no island list, skips this round but keeps the loop
				// running.
				if (this._bubble || this._peopleIslands == null)
				{
					continue;
				}

                int count = 0;
			    for (int i = 0; i < this._peopleIslands.Count; i++)
			    {
			        if (!this._peopleIslands[i])
			        {
			            break;
			        }
			        count++;
			    }

			    if (count == 0)
			    {
			        continue;
			    }

                ManIslandBase island = this._peopleIslands[UnityEngine.Random.Range(0, count)];

                ManBubbleConfig config;
				if (island.man && 
				    !String.IsNullOrEmpty((config = island.GetBubbleConfig()).message))
				{
				    while (config.message == MainGame.current.lastBubbleMessage)
				    {
                        config = island.GetBubbleConfig();
				    }

                    this._bubble = island.man.CreateBubble(config);

				    float randValue = UnityEngine.Random.Range(0.0f, 1.0f);

				    bool moneyDrop = false;

				    if (randValue < MainGame.current.pearlChance && GameCore.current.tutorialData.pearlsPassed)
				    {
				        moneyDrop = true;

				        GameObject island_man = island.man.gameObject;

                        GameObject dropPearl =
                            Instantiate(MainGame.current.dropPearlPrototype);
                        dropPearl.transform.parent = island_man.transform.parent;

                        dropPearl.transform.position = new Vector3(island_man.transform.position.x, island_man.transform.position.y,
                            island_man.transform.position.z - 0.2f);
                        dropPearl.GetComponent<DropPearl>().targetTranslateTo = MainGame.current.translateCoinsToTarget;

                        this._bubble.label.color = MainGame.current.moneyBubbleTextColor;
                    }
				    else
				    {
				        if (randValue < MainGame.current.coinChance && !(island is ManIslandSwim))
				        {
				            moneyDrop = true;

				            GameObject island_man = island.man.gameObject;

                            GameObject dropCoin =
                                Instantiate(MainGame.current.dropCoinPrototype);
                            dropCoin.transform.parent = island_man.transform.parent;

                            dropCoin.transform.position = new Vector3(island_man.transform.position.x, island_man.transform.position.y,
                                island_man.transform.position.z - 50.0f);
                            dropCoin.GetComponent<DropCoin>().targetTranslateTo = MainGame.current.translateCoinsToTarget;

                            this._bubble.label.color = MainGame.current.moneyBubbleTextColor;

                            MainGame.current.coinDropSound.Play();
                        }
				    }
				    if(moneyDrop)
				    {
                        // A money drop replaces the message with a random localized money phrase,
                        // wrapped at 15 characters.
                        int rndPhrase = UnityEngine.Random.Range(0, GameData.Tables.moneyBubblePhrases.Length);
                        this._bubble.label.text = PPText.Wrap(RalteNex.Localization.GetMessage(GameData.Tables.moneyBubblePhrases[rndPhrase]), 15);
                    }
				    else
				    {
				        TryGetBubbleTextForLotZone(island);
					}

                    MainGame.current.lastBubbleMessage = config.message;

					// The nested bubble enumerator is stepped by hand, so this loop waits until
					// the bubble is done before _bubble is cleared.
					IEnumerator bubbleCoroutine = island.man.ShowBubble(this._bubble, UnityEngine.Random.Range(BubbleShowMin, BubbleShowMax));
					while (bubbleCoroutine.MoveNext())
					{
						yield return bubbleCoroutine.Current;
					}

					this._bubble = null;
				}
			}

			// Clearing this lets OnCurrentLotIndexChanged start a fresh loop later.
			_bubbles = null;
		}

        /// <summary>
        /// Swim islands never get lot phrases; sleeping islands use the lying chance and others the
        /// walking chance. On success, the current bubble's text becomes a random special phrase
        /// for this zone and lot.
        /// </summary>
        public void TryGetBubbleTextForLotZone(ManIslandBase island)
	    {
            var chance = 0.0f;
	        if (!(island is ManIslandSwim))
	        {
                chance = MainGame.current.lotSpecialBubbleWalking;
                if (island is ManIslandSleep)
	                chance = MainGame.current.lotSpecialBubbleLying;

				float randValue = UnityEngine.Random.Range(0.0f, 1.0f);
				if (randValue < chance)
				{
                    var phrases = GameData.Tables.zones[coreLot.zoneIndex].lots[coreLot.lotIndex].specialPhrases;
				    int rndPhrase = UnityEngine.Random.Range(0, phrases.Length);
						this._bubble.label.text = PPText.Wrap(RalteNex.Localization.GetMessage(phrases[rndPhrase]), 15);
				}
			}
		}
	}
}
