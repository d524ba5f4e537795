/*
 * Shows tappable notification bubbles for sleeping lots, lots waiting to be built, upgradable
 * lots, a car upgrade and a general cleaning timer, and turns taps on them into camera scrolls or
 * button pulses. Start subscribes to game-core events and then runs each handler once, so the
 * bubbles match the state at startup. Lot events go through CalculateCounts, which recounts,
 * destroys bubbles whose count dropped to zero and calls ShowBubles to lay out the rest in spot
 * order. The tap handlers share scaleCoroutine: while it is set, a tap on the area already in view
 * starts no new pulse. They convert between lot indices and scroller indices by adding or
 * subtracting MainGame.SpecialAreasStartCount.
 */
using UnityEngine;
using System.Collections;
using System;


namespace ObvaLin {
    public class NotificationBubblesManager : MonoBehaviour {
        /// <summary>
        /// Anchor points for the clean, build, upgrade and car bubbles, filled from index 0 in that
        /// order by ShowBubles; at most four are used in one pass.
        /// </summary>
        public Transform[] spotsTransforms;
        public PPSpriteButton cleanBubblePrototype;
        public PPSpriteButton buildBubblePrototype;
        public PPSpriteButton upgradeBubblePrototype;
        public PPSpriteButton generalCleanBubblePrototype;
        public PPSpriteButton carBubblePrototype;

		public Transform generalCleanSpot;

        /// <summary>
        /// Counts rebuilt from scratch by CalculateCounts on every lot event; a zero count means
        /// that bubble is destroyed or never created.
        /// </summary>
        int _cleanCount;
        int _buildCount;
        int _upgradeCount;

        /// <summary>
        /// Live bubble instances, created from the prototypes when first needed and reused
        /// afterwards; Unity's overloaded null check treats a destroyed bubble as missing, so it is
        /// recreated the next time its count is non-zero.
        /// </summary>
        PPSpriteButton _cleanBubble;
        PPSpriteButton _buildBubble;
        PPSpriteButton _upgradeBubble;
        PPSpriteButton _carBubble;
        PPSpriteButton _generalCleanBubble;

        /// <summary>
        /// Animation component of the current build bubble; CheckIfBuildBubbleNeedBounce starts and
        /// stops it through shouldStop.
        /// </summary>
        AnimateionScaleWithPause _buildBubbleAnimation;

        /// <summary>
        /// Next free entry in spotsTransforms during one ShowBubles pass.
        /// </summary>
        int _spotIndex;
        /// <summary>
        /// Pulse started by the last tap, cleared by ScaleUpObject when it ends; while set, taps on
        /// the area already in view do nothing more.
        /// </summary>
        IEnumerator scaleCoroutine;
        // Use this for initialization
        void Start() {
            // Each lot's state change and its upgrade both lead to the same full recount.
            for (int i = 0; i < GlobalSingleton<Core.GameCore>.current.lots.Count; i++) {
                GlobalSingleton<Core.GameCore>.current.lots[i].StateChanged.AddListener(LotStateChanged);
                GlobalSingleton<Core.GameCore>.current.lots[i].Upgraded.AddListener(LotStateChanged);
            }
            GlobalSingleton<Core.GameCore>.current.CoinsChanged.AddListener(OnCoinsChanged);

            GlobalSingleton<Core.GameCore>.current.GeneralCleanStateChanged.AddListener(OnGeneralCleanChanged);

            GlobalSingleton<Core.GameCore>.current.CarUpgraded.AddListener(OnCarLevelChanged);

            // Initial sync. These handlers ignore their argument, so null is passed. The recount
            // must run before the bounce check because it creates _buildBubble. ShowBubles has no
            // yield before its end, so StartCoroutine runs it to completion right here.
            LotStateChanged(null);

            OnCarLevelChanged(null);

            CheckIfBuildBubbleNeedBounce();

            // This handler reads generalCleaningTime from its argument, so it gets the real core
            // instead of null.
            OnGeneralCleanChanged(GlobalSingleton<Core.GameCore>.current);
        }

        /// <summary>
        /// Only the car bubble depends on the car level, but the whole layout is rerun so the car
        /// bubble takes the spot after whichever other bubbles are showing.
        /// </summary>
        public void OnCarLevelChanged(Core.GameCore core)
        {
            StartCoroutine(ShowBubles());
        }


		/// <summary>
		/// Keeps the timer bubble at generalCleanSpot while cleaning time is above zero and
		/// destroys it otherwise; a zero or negative time counts as finished.
		/// </summary>
		public void OnGeneralCleanChanged(Core.GameCore core)
		{
			if(core.generalCleaningTime > 0f)
			{
				if(!_generalCleanBubble)
				{
					_generalCleanBubble = Instantiate(generalCleanBubblePrototype);
					_generalCleanBubble.Tap = GeneralCleanTap;
					// One countdown per bubble; it ends once the bubble's text is destroyed.
					StartCoroutine(CountdownCoroutine(_generalCleanBubble.GetComponentInChildren<PPTextMesh>()));
				}
				// Reparenting also runs for an existing bubble, keeping it pinned to the spot.
				_generalCleanBubble.transform.parent = generalCleanSpot;
				_generalCleanBubble.transform.localPosition = Vector3.zero;
			}
			else 
			{
				if(_generalCleanBubble)
				{
					Destroy(_generalCleanBubble.gameObject);
				}
			}
		}

        private IEnumerator CountdownCoroutine(PPTextMesh timeText)
        {
            // int.MinValue makes the first comparison differ, so the text is filled on the first
            // frame. After that it is rewritten only when the whole second changes, e.g. 12.9 and
            // 12.1 both floor to 12.
            int seconds = int.MinValue;
            while (timeText)
            {
                var newSeconds = Mathf.FloorToInt(GlobalSingleton<Core.GameCore>.current.generalCleaningTime);
                if (newSeconds != seconds)
                {
                    seconds = newSeconds;
                    timeText.text = Utilities.MakeTime(seconds);
                }
                yield return null;
            }
        }

        public void GeneralCleanTap(PPButtonBase b)
        {
            ShineLeftPopup.Create(20f);
        }

        /// <summary>
        /// A coin change can make a waiting building affordable or unaffordable, so the bounce is
        /// checked again.
        /// </summary>
        public void OnCoinsChanged(Core.GameCore core)
        {
            CheckIfBuildBubbleNeedBounce();
        }

        /// <summary>
        /// Bounces the build bubble while at least one lot waiting to be built costs no more than
        /// the current coins, e.g. 100 coins and a cost of 80 start it; otherwise it tells the
        /// animation to stop.
        /// </summary>
        public void CheckIfBuildBubbleNeedBounce()
        {

            // There is nothing to animate when no build bubble exists or it has been destroyed.
            if (_buildBubble == null)
            {
                return;
            }
            bool needShake = false;
            foreach (var lot in GlobalSingleton<Core.GameCore>.current.lotsWaitingToBuild)
            {
                if (GameData.Tables.zones[lot.zoneIndex].lots[lot.lotIndex].buildingCost <= GlobalSingleton<Core.GameCore>.current.coins)
                {
                    needShake = true;
                    break;
                }
            }
            if (!needShake)
            {
                _buildBubbleAnimation.shouldStop = true;
            }
            else
            {
                // The animation is restarted only after it was told to stop, so repeated coin
                // events do not stack AnimateScale coroutines on the same object.
                if (_buildBubbleAnimation.shouldStop)
                {
                    _buildBubbleAnimation.shouldStop = false;
                    _buildBubbleAnimation.StartCoroutine(_buildBubbleAnimation.AnimateScale(true));
                }
            }
        }

        public void LotStateChanged(Core.Lot lot)
        {
            CalculateCounts();
        }

        /// <summary>
        /// Lays the bubbles out in the fixed order clean, build, upgrade, car and restarts from
        /// spot 0 on each pass, so a vanished bubble leaves no gap; e.g. with no sleeping lots the
        /// build bubble moves to spot 0. There is no yield before the end, so a started coroutine
        /// finishes within the calling frame.
        /// </summary>
        public IEnumerator ShowBubles()
        {
            _spotIndex = 0;
            if (_cleanCount > 0) // sleeping
            {
                if (!_cleanBubble)
                {
                    _cleanBubble = Instantiate(cleanBubblePrototype);
                    _cleanBubble.Tap = CleanTap;
                }
                _cleanBubble.transform.parent = spotsTransforms[_spotIndex];
                _cleanBubble.transform.localPosition = Vector3.zero;
                _cleanBubble.GetComponentInChildren<PPTextMesh>().text = "x" + _cleanCount;
                _spotIndex++;
            }

            if (_buildCount > 0) // builds
            {
                if (!_buildBubble)
                {
                    _buildBubble = Instantiate(buildBubblePrototype);
                    _buildBubble.Tap = BuildTap;
                    _buildBubbleAnimation = _buildBubble.GetComponent<AnimateionScaleWithPause>();
                }
                _buildBubble.transform.parent = spotsTransforms[_spotIndex];
                _buildBubble.transform.localPosition = Vector3.zero;
                _buildBubble.GetComponentInChildren<PPTextMesh>().text = "x" + _buildCount;
                _spotIndex++;
            }

            if (_upgradeCount > 0) // upgrade
            {
                if (!_upgradeBubble)
                {
                    _upgradeBubble = Instantiate(upgradeBubblePrototype);
                    _upgradeBubble.Tap = UpgradeTap;
                }
                _upgradeBubble.transform.parent = spotsTransforms[_spotIndex];
                _upgradeBubble.transform.localPosition = Vector3.zero;
                _upgradeBubble.GetComponentInChildren<PPTextMesh>().text = "x" + _upgradeCount;
                _spotIndex++;
            }

            // car
            GameData.Tables.Car currentCar = GameData.Tables.GetCarByLevel(GlobalSingleton<Core.GameCore>.current.carLevel);
            // The car bubble stays up while the best car reachable with the player's total items
            // has a higher level than the current car; it has no count label.
            bool carUpgraded = GameData.Tables.GetBestCar(GlobalSingleton<Core.GameCore>.current.GetTotalItems()).level <= currentCar.level;
            if (!carUpgraded)
            {
                if (!_carBubble)
                {
                    _carBubble = Instantiate(carBubblePrototype);
                    _carBubble.Tap = CarTap;
                }
                _carBubble.transform.parent = spotsTransforms[_spotIndex];
                _carBubble.transform.localPosition = Vector3.zero;
                _spotIndex++;
            }
            else
            {
                // Otherwise any leftover car bubble is removed so it does not stay at a stale
                // spot.
                if (_carBubble)
                {
                    Destroy(_carBubble.gameObject);
                }
            }

            yield break;
        }

        /// <summary>
        /// Hides the guiding arrow, then either scrolls to the sleeping lot nearest the current
        /// view or, when that lot is already in view, pulses its button.
        /// </summary>
        public void CleanTap(PPButtonBase button)
        {
            GameObject arrow = GameObject.Find("MovingArrowRight(Clone)");
            if (arrow != null)
            {
                StartCoroutine(arrow.GetComponent<AnimationRightLeftMove>().Hide());
            }
            // The result is a scroller index, so the lot index is recovered below by subtracting
            // SpecialAreasStartCount.
            int neededIndex = GetClosestStateIndex(Core.LotState.Sleeping);
            if (neededIndex != MainGame.current.scroller.currentLotIndex)
            {
                MainGame.current.scroller.ScrollTo(neededIndex);
            }
            else
            {
                // Skipped while a previous pulse is still running, so scale animations do not
                // overlap on the same button.
                if (scaleCoroutine != null)
                {
                    return;
                }
                LotUISleepOverlay[] overlays = FindObjectsOfType<LotUISleepOverlay>();
                foreach (var overlay in overlays)
                {
                    // The search also returns upgrade and end overlays; these are skipped so that
                    // only a plain sleep overlay for the target lot is pulsed.
                    if ((overlay is LotUIUpgradeOverlay) || (overlay is LotUIEndOverlay))
                    {
                        continue;
                    }
                    if (overlay.lot == GlobalSingleton<Core.GameCore>.current.lots[neededIndex - MainGame.SpecialAreasStartCount])
                    {
                        var buttonTransform = overlay.transform.FindChild("Button");
                        StartCoroutine(scaleCoroutine = ScaleUpObject(1.2f, buttonTransform));
                    }
                }
            }
        }


        public void BuildTap(PPButtonBase button)
        {
            GameObject arrow = GameObject.Find("MovingArrowRight(Clone)");
            if (arrow != null)
            {
                StartCoroutine(arrow.GetComponent<AnimationRightLeftMove>().Hide());
            }
            // The build area comes just after the last lot in scroller order, at lots.Count +
            // SpecialAreasStartCount; e.g. 8 lots and 2 special areas give index 10.
            int midareaIndex = GlobalSingleton<Core.GameCore>.current.lots.Count + MainGame.SpecialAreasStartCount;
            if (midareaIndex != MainGame.current.scroller.currentLotIndex)
            {
                MainGame.current.scroller.ScrollTo(midareaIndex);
            }
            else
            {
                if (scaleCoroutine != null)
                {
                    return;
                }
                // The Button child of each end overlay is pulsed; scaleCoroutine keeps the last
                // one started.
                LotUIEndOverlay[] overlays = FindObjectsOfType<LotUIEndOverlay>();
                foreach (var overlay in overlays)
                {
                    var buttonTransform = overlay.transform.FindChild("Button");
                    StartCoroutine(scaleCoroutine = ScaleUpObject(1.2f, buttonTransform));
                }
            }
        }

        public void CarTap(PPButtonBase button)
        {
            int parkingIndex = MainGame.ParkingArea;
            if (parkingIndex != MainGame.current.scroller.currentLotIndex)
            {
                MainGame.current.scroller.ScrollTo(parkingIndex);
            }
            else
            {
                if (scaleCoroutine != null)
                {
                    return;
                }
                // Same scroll-or-pulse pattern for the parking area; the pulse goes to the first
                // sprite button found under each parking control.
                ParkingLotControl[] controls = FindObjectsOfType<ParkingLotControl>();
                foreach (var control in controls)
                {
                    PPSpriteButton[] spritesButtons = control.GetComponentsInChildren<PPSpriteButton>();
                    StartCoroutine(scaleCoroutine = ScaleUpObject(1.2f, spritesButtons[0].transform));

                }
            }
        }

        public void UpgradeTap(PPButtonBase button)
        {
            // Picks the lot nearest the current view whose available level exceeds its level and
            // that is not building, the same rule CalculateCounts uses for _upgradeCount. 999 is
            // the starting worst distance. A lot wins only with a strictly smaller distance, so
            // ties keep the lower index. With no match, resultIndex stays 0, which is the first
            // lot.
            int leastDistance = 999;
            int resultIndex = 0;
            int currentIndex = MainGame.current.scroller.currentLotIndex - MainGame.SpecialAreasStartCount;
            for (int i = 0; i < GlobalSingleton<Core.GameCore>.current.lots.Count; i++)
            {
                var lot = GlobalSingleton<Core.GameCore>.current.lots[i];
                if (lot.availableLevel > lot.level && lot.state != Core.LotState.Building)
                {
                    int dist = Math.Abs(currentIndex - i);
                    if (dist < leastDistance)
                    {
                        resultIndex = i;
                        leastDistance = dist;
                    }
                }
            }
            int neededIndex = resultIndex + MainGame.SpecialAreasStartCount;
            if (neededIndex != MainGame.current.scroller.currentLotIndex)
            {
                MainGame.current.scroller.ScrollTo(neededIndex);
            }
            else
            {
                if (scaleCoroutine != null)
                {
                    return;
                }
                LotUISleepOverlay[] overlays = FindObjectsOfType<LotUISleepOverlay>();
                foreach (var overlay in overlays)
                {
                    // resultIndex is already a lot index here, so no offset is subtracted.
                    if (overlay.lot == GlobalSingleton<Core.GameCore>.current.lots[resultIndex])
                    {
                        var buttonTransform = overlay.transform.FindChild("Button");
                        StartCoroutine(scaleCoroutine = ScaleUpObject(1.2f, buttonTransform));
                    }
                }
            }
        }

        /// <summary>
        /// Grows x and y together at one unit per second until x reaches scaleXTimes times its
        /// start, then shrinks back. At the end it snaps to the exact start, because the last frame
        /// overshoots. E.g. from 1 with a factor of 1.2, it takes about 0.2 s up and 0.2 s down.
        /// Each loop checks obj, so a destroyed object ends the pulse early. Clearing
        /// scaleCoroutine lets taps pulse again.
        /// </summary>
        public IEnumerator ScaleUpObject(float scaleXTimes, Transform obj)
        {
            float oldScale = obj.localScale.x;
            float resultScale = oldScale * scaleXTimes;
            float speed = 1f;
            while (obj && obj.localScale.x < resultScale)
            {
                float newScale = obj.localScale.x + Time.deltaTime * speed;
                obj.localScale = new Vector3(newScale, newScale, obj.localScale.z);
                yield return null;
            }
            while (obj && obj.localScale.x > oldScale)
            {
                float newScale = obj.localScale.x - Time.deltaTime * speed;
                obj.localScale = new Vector3(newScale, newScale, obj.localScale.z);
                yield return null;
            }
            if (obj)
            {
                obj.localScale = new Vector3(oldScale, oldScale, obj.localScale.z);
            }
            scaleCoroutine = null;
        }

        /// <summary>
        /// Returns the scroller index of the lot in the given state nearest the current view. E.g.
        /// with the view on lot 4 and sleeping lots 1 and 6, the distances are 3 and 2, so lot 6
        /// wins. With no match it returns the index of lot 0.
        /// </summary>
        public int GetClosestStateIndex(Core.LotState state)
        {
            int leastDistance = 999;
            int resultIndex = 0;
            int currentIndex = MainGame.current.scroller.currentLotIndex - MainGame.SpecialAreasStartCount;
            for (int i = 0; i < GlobalSingleton<Core.GameCore>.current.lots.Count; i++)
            {
                var lot = GlobalSingleton<Core.GameCore>.current.lots[i];
                if (lot.state == state)
                {
                    int dist = Math.Abs(currentIndex - i);
                    if (dist < leastDistance)
                    {
                        resultIndex = i;
                        leastDistance = dist;
                    }
                }
            }
            return resultIndex + MainGame.SpecialAreasStartCount;
        }

        /// <summary>
        /// Recomputes all three counts, removes bubbles whose count dropped to zero and lays out
        /// the rest; destroyed bubbles fail the count checks in ShowBubles, so they are not touched
        /// after Destroy.
        /// </summary>
        public void CalculateCounts()
        {
            _cleanCount = _buildCount = _upgradeCount = 0;

            for (int i = 0; i < GlobalSingleton<Core.GameCore>.current.lots.Count; i++)
            {
                var lot = GlobalSingleton<Core.GameCore>.current.lots[i];
                if (lot.state == Core.LotState.Sleeping)
                {
                    _cleanCount++;
                }

                // An upgrade is offered only when a higher level is unlocked and the lot is not
                // building.
                if (lot.availableLevel > lot.level && lot.state != Core.LotState.Building)
                {
                    _upgradeCount++;
                }
            }

            // Each lot waiting to be built counts once, so _buildCount ends equal to the list's
            // count.
            for (int i = 0; i < GlobalSingleton<Core.GameCore>.current.lotsWaitingToBuild.Count; i++)
            {
                _buildCount++;
            }
            if (_cleanBubble && _cleanCount == 0)
            {
                Destroy(_cleanBubble.gameObject);
            }
            if (_buildBubble && _buildCount == 0)
            {
                Destroy(_buildBubble.gameObject);
            }
            if (_upgradeBubble && _upgradeCount == 0)
            {
                Destroy(_upgradeBubble.gameObject);
            }
            StartCoroutine(ShowBubles());
        }
    }
}
