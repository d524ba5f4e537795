/*
 * Drives the on-screen panel for one game lot. Configure binds it to a core lot, subscribes to the
 * lot's state, upgrade and hat events, and sets the titles, medal, stars and panel positions.
 * OnStateChanged is the central switch: it picks which opacity groups show, fills the cpm and
 * countdown labels, and starts or stops the countdown coroutine. A second coroutine, UpdateFill,
 * lights coin-fill parts from the lot's coinsToGather while the lot is Active, and spawns a coin
 * fly-out when the fill drains. The _timerCoroutine and _fillCoroutine fields hold the running
 * coroutines, so the countdown can be stopped and the fill is not started twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ObvaLin.GameData;
using RalteNex;
using LitJson;
using ObvaLin.Core;

namespace ObvaLin
{
	/// <summary>
	/// Ui container representing available for new visitors or built lot.
	/// </summary>
	public class LotUIControl : GameLotUIControl
	{

		/// <summary>
		/// Start reads _lot.state without a null check, so this must be called before Start runs,
		/// for example right after instantiation.
		/// </summary>
		public override void Configure (ObvaLin.Core.Lot coreLot, LotAreaUI area)
		{
			_lot = coreLot;

			// Applies the current state once before subscribing, so a lot that is already building
			// or active is shown correctly at once.
			OnStateChanged(_lot);
			_lot.StateChanged.AddListener(OnStateChanged);
            // An upgrade redraws the stars through the one-argument overload, which shows
            // particles, and refreshes cpm through the Lot overload, which also spawns the bubble
            // effects.
            _lot.Upgraded.AddListener(ProcessStars);
            _lot.Upgraded.AddListener(UpdateCpm);
            // Subscribes only the men listed in mansInfo at this moment.
            SetHatListeners();

            titleBuidlingLabel.text = Tables.zones[coreLot.zoneIndex].lots[coreLot.lotIndex].GetTitle();
            titleLabel.text = Tables.zones[coreLot.zoneIndex].lots[coreLot.lotIndex].GetTitle();

            MainGame mainGame = SingletonBehaviour<MainGame>.current;
            // Horizontal travel used by Position: half the visible world width (orthographicSize ×
            // aspect) plus a fixed extra. For example, size 5 and aspect 1.6 give 8 plus the
            // extra.
            _controlOffset = mainGame.worldCamera.orthographicSize * mainGame.worldCamera.aspect + MainGameScroller.ExtraHorizontalControlOffset;


			Vector3 position = topTransform.localPosition;
			// One full view height up (twice orthographicSize), at depth 60.
			position.y = 2 * mainGame.worldCamera.orthographicSize;
            position.z = 60;



            topTransform.position = position;

            // While the lot waits or builds, the building variant of the top panel is shown at
            // that position instead.
            if ( coreLot.state == LotState.WaitingToBuild || coreLot.state == LotState.Building)
            {
                this.topTransform.gameObject.SetActive(false);
                this.topBuildingTransform.gameObject.SetActive(true);
                this.topBuildingTransform.position = position;
            }
            else
            {
                this.topBuildingTransform.gameObject.SetActive(false);
                this.topTransform.gameObject.SetActive(true);
            }

            // The clamp keeps any medal value inside the five sprite names: a medal cast to 7 uses
            // index 4, and a negative one uses index 0.
            medalSprite.Play(_medalSprites[Mathf.Clamp((int)_lot.medal, 0, _medalSprites.Length - 1)]);

            ProcessStars(_lot, false);

			// OnStateChanged above may already have started the fill for an Active lot, so it is
			// only started when none is running.
			if(_fillCoroutine==null)
			{
				StartCoroutine(_fillCoroutine = UpdateFill());
			}

            // A change in general cleaning reruns OnStateChanged, which sets the cpm colour and
            // whether the working countdown ticks.
            GlobalSingleton<GameCore>.current.GeneralCleanStateChanged.AddListener(OnGeneralCleanStateChanged);
        }
        public void OnGeneralCleanStateChanged(GameCore core)
        {
            OnStateChanged(_lot);//switch Cpm Color
        }
        public void SetHatListeners()
        {
            foreach(var man in _lot.mansInfo)
            {
                man.HatChanged.AddListener(UpdateCpm);
            }
        }
        /// <summary>
        /// The hat-change overload only rewrites the cpm text, with no effects.
        /// </summary>
        public void UpdateCpm(ManInfo man)
        {
            cpmLabel.text = Localization.GetMessageFormat("Main.Cpm", _lot.cpm.ToString("0.0", GameData.Tables.numberFormat));
        }
        /// <summary>
        /// Upgrade handler. It spawns two manAppearEffectPrototype copies at local z -1 under the
        /// cpm and working-countdown labels, colours cpm while a general cleaning runs, and
        /// rewrites the text.
        /// </summary>
        public void UpdateCpm(Core.Lot lot)
        {
            //bubble
            var bubble = GameObject.Instantiate(SingletonBehaviour<MainGame>.current.manAppearEffectPrototype);
            bubble.transform.parent = this.cpmLabel.transform;
            bubble.transform.localPosition = new Vector3(0, 0, -1);

            var bubbleTimer = GameObject.Instantiate(SingletonBehaviour<MainGame>.current.manAppearEffectPrototype);
            bubbleTimer.transform.parent = this.workingCountdownLabel.transform;
            bubbleTimer.transform.localPosition = new Vector3(0, 0, -1);

            cpmLabel.color = GlobalSingleton<GameCore>.current.generalCleaningTime > 0 ? SingletonBehaviour<MainGame>.current.moneyBubbleTextColor : Color.white;//maybe not our place
            cpmLabel.text = Localization.GetMessageFormat("Main.Cpm", lot.cpm.ToString("0.0", GameData.Tables.numberFormat));
            if (lot.level == 0)
            {
                // The coroutine is stored in _timerCoroutine so that OnStateChanged can stop it
                // later.
                StartCoroutine(_timerCoroutine = CountdownCoroutine(workingCountdownLabel));//just started working
            }
        }
        public void ProcessStars(ObvaLin.Core.Lot lot)
        {
            ProcessStars(lot, true);
        }
        /// <summary>
        /// Rebuilds all stars from scratch each call: the objects created earlier are destroyed
        /// before six new ones are made.
        /// </summary>
        public void ProcessStars(ObvaLin.Core.Lot lot, bool showParticle)
        {
            for(int i=0;i<_starsObj.Count;i++)
            {
                GameObject.Destroy(_starsObj[i].gameObject);
            }
            _starsObj.Clear();

            Vector3 position = topTransform.localPosition;
            position = Vector3.zero;
            position.x = -75;
            Star star = GameObject.Instantiate(starPrototype);
            _starsObj.Add(star.gameObject);
            var star_transform = star.transform;
            star_transform.parent = stars;
            star_transform.localPosition = position;
            // The leading star depends only on whether lot.level is above -1, with a fixed 5 of 5.
            star.DoCrop(false, lot.level > -1,5,5);

            position.x += StarSpace;

            // Five more stars follow StarSpace apart, so the six stars sit at x = -75, -45, -15,
            // 15, 45 and 75.
            for (int i = 0; i != 5; ++i)
            {
                star = GameObject.Instantiate(starPrototype);
                _starsObj.Add(star.gameObject);
                star_transform = star.transform;
                star_transform.parent = stars;
                star_transform.localPosition = position;
                // Each star covers up to five items. For example, itemCount 12 gives 5, 5, 2, 0
                // and 0 for i = 0 to 4.
                int c = Mathf.Clamp(lot.itemCount - i*5, 0, 5);
                // The first flag is the same for every star: true only when the lot is maxed and
                // at its available level.
                star.DoCrop(lot.isMaxed && lot.level == lot.availableLevel, lot.level > i,c,5);
                position.x += StarSpace;
            }
        }

        /// <summary>
        /// The offset scaled by t is rounded to whole units. For example, offset 8.4 and t 0.5 give
        /// 4. The bottom panel shares x but is pinned at y 0 and z 10.
        /// </summary>
        public override void Position(float t)
        {
            Vector3 position = topTransform.localPosition;
            position.x = Mathf.Round(t*_controlOffset);
            topTransform.localPosition = position;
            topBuildingTransform.localPosition = position;
            position.y = 0;
            position.z = 10;
            bottomTransform.localPosition = position;
        }

        private void Start()
        {
            if (_lot.state == LotState.Building)
            {
                // Centres the hurry layout from its current snapshot only for a lot that is
                // already building when Start runs.
                hurryLayout.LayoutCenter(hurryLayout.Snapshot());
            }
        }

        private void OnDestroy()
        {
            if(_lot!=null)
            {
                _lot.StateChanged.RemoveListener(OnStateChanged);
            }
        }

        /// <summary>
        /// Coin-fill loop. All parts are hidden first, then it idles while the lot is Active at a
        /// negative level, and then updates every frame until the lot leaves Active.
        /// </summary>
        private IEnumerator UpdateFill()
        {
			for(int i=0;i<fillCoinParts.Length;i++)
			{
				fillCoinParts[i].opacity = 0.0f;
			}

			while(_lot.state==LotState.Active && _lot.level < 0)
			{
				yield return null;
			}

			int fillPartsLength = fillCoinParts.Length;
			// With four parts, valuePerPart is 0.25, so the parts need coinsToGather of 0, 0.25,
			// 0.5 and 0.75.
			float valuePerPart = 1.0f / fillPartsLength;

			bool needFlyOut = false;

            // Starts true, so a fill that is already empty on the first frame spawns no fly-out.
            bool aldreadySummonedThatCycle = true;

			while(_lot.state==LotState.Active)
			{                
                needFlyOut = true;

                for (int i=0;i<fillCoinParts.Length;i++)
				{
					float neededValue = valuePerPart * i;

					if(neededValue<=_lot.coinsToGather)
					{
						fillCoinParts[i].opacity = 1.0f;
                        // Any lit part past the first means the fill is not empty, and it re-arms
                        // the fly-out.
                        if(i!=0)
                        {
                            needFlyOut = false;
                            aldreadySummonedThatCycle = false;
                        }
                    }
					else
					{
						fillCoinParts[i].opacity = 0.0f;
					}
				}

                // With four parts, coins at 0.6 light parts 0 to 2 and re-arm the fly-out. When
                // coins drop to 0.1 only part 0 stays lit, so one CoinFlyOut spawns, and later
                // frames at that level spawn none.
                if (needFlyOut && !aldreadySummonedThatCycle)//only one cycle, not even every circle
                {
                    CoinFlyOut coinFlyOut = GameObject.Instantiate(SingletonBehaviour<MainGame>.current.coinFlyOutPrototype);

                    coinFlyOut.transform.parent = flyOutParent;
                    coinFlyOut.transform.localPosition = Vector3.zero; 

                    aldreadySummonedThatCycle = true;
                }

				yield return null;
			}

			// Cleared when the lot leaves Active, so OnStateChanged can start a fresh fill later.
			_fillCoroutine = null;
		}

        public void CalculateHurryCost()
        {
            int hurTimeSec = 300;
            float totalTime = Tables.zones[_lot.zoneIndex].lots[_lot.lotIndex].buildingTime;
            // One pearl per started 300 seconds of building time. For example, 650 s gives 2.17,
            // which rounds up to 3.
            _hurryCost = Mathf.CeilToInt(totalTime / hurTimeSec);
        }


		private void OnStateChanged(ObvaLin.Core.Lot lot)
		{
			// Stops the running countdown so it no longer writes its label before a branch below
			// may start another.
			if(_timerCoroutine!=null)
			{
				StopCoroutine(_timerCoroutine);
				_timerCoroutine = null;
			}

            cpmLabel.color = Color.white;//maybe not our place

            // Hurry is offered only while building and once the pearls tutorial has passed.
            // Otherwise its tap handler is removed and it is hidden.
            if (lot.state == LotState.Building && GlobalSingleton<GameCore>.current.tutorialData.pearlsPassed)
            {
                hurryButton.Tap = OnHurryTap;
                CalculateHurryCost();
                hurryCostLabel.text = Localization.GetMessageFormat("Main.SpeedUp", _hurryCost.ToString());

                hurryOpacity.opacity = 1.0f;
			}
			else
			{
                hurryButton.Tap = null;
				hurryOpacity.opacity = 0.0f;
			}
			
			// The sleeping branch sets placeholders but leaves bottomOpacity and workingOpacity as
			// they were.
			if(lot.state == LotState.Sleeping)
			{
				cpmLabel.text = "--";
				buildingOpacity.opacity = 0.0f;
				hurryOpacity.opacity = 0.0f;
				workingCountdownLabel.text = "--";
			}
			else if(lot.state==LotState.Building)
			{
				bottomOpacity.opacity = 1.0f;
				buildingOpacity.opacity = 1.0f;
				workingOpacity.opacity = 0.0f;
				StartCoroutine(_timerCoroutine = CountdownCoroutine(buildingCountdownLabel));
			}
			else if(lot.state == LotState.Active)
			{
                topBuildingTransform.gameObject.SetActive(false);
                topTransform.gameObject.SetActive(true);

                bottomOpacity.opacity = 1.0f;
				buildingOpacity.opacity = 0.0f;
				workingOpacity.opacity = 1.0f;
                
				// A negative level shows "--" for both cpm and the countdown.
				if(lot.level>=0)
				{
					cpmLabel.text = Localization.GetMessageFormat("Main.Cpm",_lot.cpm.ToString("0.0", GameData.Tables.numberFormat));
                    // During general cleaning, cpm is coloured and the countdown shows "--"
                    // instead of ticking.
                    if (GlobalSingleton<GameCore>.current.generalCleaningTime > 0)
                    {
                        cpmLabel.color=SingletonBehaviour<MainGame>.current.moneyBubbleTextColor;//maybe not our place
                        workingCountdownLabel.text = "--";
                    }
                        else
                        StartCoroutine(_timerCoroutine = CountdownCoroutine(workingCountdownLabel));
				}
				else
				{
					cpmLabel.text = "--";
					workingCountdownLabel.text = "--";
				}

				if(_fillCoroutine==null)
                {
					StartCoroutine(_fillCoroutine = UpdateFill());
				}
			}

			else
			{
				// Any other state, WaitingToBuild among them, hides the bottom, building and
				// working groups.
				bottomOpacity.opacity = 0.0f;
				buildingOpacity.opacity = 0.0f;
				workingOpacity.opacity = 0.0f;
			}

		}

        private void OnHurryTap(PPButtonBase button)
        {
            // Ignores a tap that arrives after the lot has left Building.
            if (_lot.state != LotState.Building)
            {
                return;
            }

            // If the pearls can't be spent, a purchase offer opens and the lot keeps building.
            if (!GlobalSingleton<GameCore>.current.SpendPearls(_hurryCost, "hurry", _lot.name))
			{
				PearlBuyPopup.Offer(20);
				return;
			}

			_lot.FinishBuilding();
		}

		IEnumerator CountdownCoroutine(PPTextMesh countdownLabel)
		{
			ObvaLin.Core.Lot lot = _lot;
			// int.MinValue can't match a floored time, so the first frame always writes the label.
			int seconds = int.MinValue;

			while(true)
			{
				int newSeconds = Mathf.FloorToInt(lot.timeLeft);

				// The label is rewritten only when the whole-second value changes. For example,
				// 59.7 and 59.2 both show 59.
				if(newSeconds!=seconds)
				{
					seconds = newSeconds;
					countdownLabel.text = Utilities.MakeTime(seconds);
				}
				
				yield return null;
			}
		}

		private const float StarSpace = 30.0f;

		public PPSprite medalSprite;
		public Transform topTransform;
        public Transform topBuildingTransform;
        public Transform bottomTransform;
		public Transform flyOutParent;

		public PPOpacityController bottomOpacity;

		public PPButtonBase hurryButton;
		public PPOpacityController hurryOpacity;
		public PPHorizontalLayout hurryLayout;
		public	PPTextMesh buildingCountdownLabel;
		public	PPTextMesh workingCountdownLabel;

		public PPOpacityController buildingOpacity;
		public PPOpacityController workingOpacity;

		public PPTextMesh titleLabel;
		public PPTextMesh titleBuidlingLabel;
		public PPTextMesh hurryCostLabel;

		public PPSpriteBundle starsBundle;
		public Transform stars;

		public PPSprite icon;
		public PPTextMesh cpmLabel;

		public Star starPrototype;
		private ObvaLin.Core.Lot _lot;

		private	IEnumerator _timerCoroutine;
		private	IEnumerator _fillCoroutine;
		public PPSprite[] fillCoinParts;
		private	float _controlOffset;

		private	int _hurryCost;

		private string[] _medalSprites = new string[] {string.Empty, "medal_bronze", "medal_silver", "medal_gold","medal_platina"};
		private List<GameObject> _starsObj = new List<GameObject>(5);
        
    }
}
