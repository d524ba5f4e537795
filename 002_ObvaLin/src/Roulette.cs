/*
 * Shows a roulette popup. A spin is either rolled here or handed in through SetSpin, and its
 * reward is added at once. The panel then animates the arrow to the spin's precomputed final
 * angle, after which the player can reroll for pearls or collect. A reroll takes back the previous
 * reward and adds the new one, and its cost doubles each time. Collecting either closes straight
 * away or first flies the winning sprite to its top-bar counter, unhiding the resource when it
 * lands. The top banner is cropped to the camera's clamped width and fades in once the popup has
 * appeared.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using ObvaLin.Core;

namespace ObvaLin
{
    public class Roulette : Popup
    {
        /// <summary>
        /// Medal and Gold are handled apart from the four resources passed to GameCore's resource
        /// methods: Medal goes through medal calls, and Gold reaches those methods as all zeros.
        /// </summary>
        public enum ResourceType
        {
            Medal = 0,
            Seashell,
            Seastar,
            Turtle,
            Amber,
            Gold
        }

	    public RoulettePanel panel;
        public PPSpriteButton againButton;
        public PPSpriteButton okButton;
        public PPTextMesh costLabel;
        public PPCroppedSprite top;

	    public Transform shellTopPanel;
        public Transform starTopPanel;
        public Transform turtleTopPanel;
        public Transform amberTopPanel;

        private PPSprite _againSprite = null;
        private PPSprite _okSprite = null;

        /// <summary>
        /// Coins added by Collect when the result is Gold.
        /// </summary>
        [HideInInspector] public int goldToGive = 0;

        /// <summary>
        /// Pearl price of the next reroll. It starts at 5 and doubles after each paid reroll: 5,
        /// 10, 20, 40.
        /// </summary>
        private int _rerollCost = 5;
        /// <summary>
        /// Set by SetSpin; tells Start whether a spin was supplied before it ran.
        /// </summary>
        private bool _spinSet = false;
        private RouletteSpin _spin = new RouletteSpin();
        /// <summary>
        /// Opacity units per second for the top banner fade; at 3, going from 0 to 1 takes about a
        /// third of a second.
        /// </summary>
        public float topPanelAppearSpeed = 3;



        /// <summary>
        /// Reward of the current spin; it changes after each successful reroll.
        /// </summary>
        public ResourceType rewardType
        {
            get { return _spin.resultReward; }
        }

        /// <summary>
        /// Adds one unit of the given type. Medal goes to the rolled-medal count, and the others go
        /// to GameCore.AddResources with a single 1 in the matching slot. Gold matches no slot, so
        /// it sends four zeros; coins for Gold are added in Collect instead.
        /// </summary>
        public static void AddResource(ResourceType type)
        {
            if (type == ResourceType.Medal)
            {
                GlobalSingleton<GameCore>.current.AddRolledMedals(1);
            }
            else
            {
                GlobalSingleton<GameCore>.current.AddResources(
                    type == ResourceType.Seashell ? 1 : 0,
					type == ResourceType.Seastar ? 1 : 0,
					type == ResourceType.Turtle ? 1 : 0,
                    type == ResourceType.Amber ? 1 : 0,
                    true
				);
            }
        }

        /// <summary>
        /// Reverse of AddResource, used to take back the previous reward on a reroll; Gold again
        /// maps to four zeros.
        /// </summary>
        public static void SpendResource(ResourceType type)
        {
            if (type == ResourceType.Medal)
            {
                GlobalSingleton<GameCore>.current.SpendMedals(1);
            }
            else
            {
                GlobalSingleton<GameCore>.current.SpendResources(
					type == ResourceType.Seashell ? 1 : 0,
					type == ResourceType.Seastar ? 1 : 0,
					type == ResourceType.Turtle ? 1 : 0,
					type == ResourceType.Amber ? 1 : 0
				);
            }
        }

        /// <summary>
        /// Medal has nothing to unhide, so only the four resource slots reach GameCore. Called
        /// after a collected reward lands, and for the previous reward on a reroll.
        /// </summary>
        public static void UnhideResource(ResourceType type)
        {
            if (type == ResourceType.Medal)
            {

            }
            else
            {
                GlobalSingleton<GameCore>.current.UnhideResources(
	                type == ResourceType.Seashell ? 1 : 0,
					type == ResourceType.Seastar ? 1 : 0,
					type == ResourceType.Turtle ? 1 : 0,
					type == ResourceType.Amber ? 1 : 0
				);
            }
        }

        /// <summary>
        /// Rolls a fresh spin from a random start angle in 0 to 360; the result is fixed by the
        /// spin's numbers before any animation runs.
        /// </summary>
        public void MakeSpin(out RouletteSpin spin)
        {
            panel.MakeSpin(UnityEngine.Random.Range(0f, 360f), out spin);
        }

        /// <summary>
        /// Start uses this spin only if it is set before Start checks _spinSet, and in that path
        /// Start does not call AddResource.
        /// </summary>
        public void SetSpin(ref RouletteSpin spin)
        {
            _spin = spin;
            _spinSet = true;
        }

        protected override void OnPreConfigure()
        {
            // Wired during configuration; Start wires only the reroll button.
            okButton.Tap = (b) => Collect(b);
        }

        protected override IEnumerator Start()
        {
            // The base popup setup finishes before the buttons and the spin are wired.
            yield return StartCoroutine(base.Start());

            againButton.Tap = SpinAgain;
            _againSprite = againButton.GetComponent<PPSprite>();
            _okSprite = okButton.GetComponent<PPSprite>();

            costLabel.text = _rerollCost.ToString();

            // Without a supplied spin, one is rolled here and its reward is added at once, before
            // the arrow has moved.
            if (!_spinSet)
            {
                Debug.LogWarning("spin not set, generating new");

                RouletteSpin spin;
                MakeSpin(out spin);
                _spin = spin;
                AddResource(spin.resultReward);
            }

            SetTopPanel();

            // The arrow starts at the spin's start angle, which is where GetAngleAtTime begins, so
            // the first frame does not jump.
            panel.arrow.localRotation = Quaternion.Euler(0, 0, _spin.startAngle);
            StartCoroutine(SpinArrow());
        }


        /// <summary>
        /// Sizes and positions the top banner for the screen seen by the camera that renders this
        /// popup's layer.
        /// </summary>
        public void SetTopPanel()
        {
            // The last camera in allCameras whose culling mask includes this object's layer wins;
            // Camera.main is the fallback.
            var cameras = Camera.allCameras;
            Camera camera = null;
            int layerMask = 1 << gameObject.layer;
            for (int i = 0; i < cameras.Length; ++i)
            {
                if ((cameras[i].cullingMask & layerMask) != 0)
                {
                    camera = cameras[i];
                }
            }

            if (camera == null)
            {
                camera = Camera.main;
            }

            // Visible size in world units. Width is clamped to 640–768 and height is scaled by the
            // same factor: orthographicSize 480 and aspect 0.5625 give 960 by 540, shrink 0.84375,
            // so 640 by round(1137.8) = 1138.
            float height = 2 * camera.orthographicSize;
            float width = Mathf.Round(camera.aspect * height);
            float shrink = 1f;
            if (width < 640)
            {
                shrink = width / 640;
                width = 640;
                height = Mathf.Round(height / shrink);
            }
            else if (width > 768)
            {
                shrink = width / 768;
                width = 768;
                height = Mathf.Round(height / shrink);
            }
            // Crops equal amounts from both sides so the banner's visible width matches: a
            // 768-wide sprite area with width 640 gives 64 per side.
            int ofs = Mathf.FloorToInt(0.5f * (top.GetSpriteArea().width - width));
            top.crop = new RectOffset(ofs, ofs, 0, 0);
            top.UpdateCrop();
            // Placed at the top edge, half the adjusted height above the centre, and at z -1.
            top.transform.localPosition = new Vector3(0, Mathf.Floor(0.5f * height), -1f);
            
            // Starts invisible; the coroutine fades it in once the popup has appeared.
            top.opacity = 0;
            PPOpacityController controller = top.GetComponent<PPOpacityController>();
            controller.opacity = 0;

            StartCoroutine(WaitForAppearAndShowTop(controller));
        }


        public IEnumerator WaitForAppearAndShowTop(PPOpacityController controller)
        {
            while (!isAppeared)
                yield return null;

            // Opacity rises by topPanelAppearSpeed per second, and the controller is kept equal to
            // top.opacity on every frame.
            while (top.opacity < 1)
            {
                top.opacity += topPanelAppearSpeed * Time.deltaTime;
                controller.opacity = top.opacity;

                yield return null;
            }
        }

        /// <summary>
        /// Fades the popup's opacity linearly from 1 to 0 over 0.3 seconds between BeginDisappear
        /// and EndDisappear. Time advances after each yield, so the first frame is drawn at full
        /// opacity.
        /// </summary>
        protected override IEnumerator DisappearCoroutine()
        {
            BeginDisappear();

            float time = 0.0f;
            while (time < 0.3f)
            {
                float t = time / 0.3f;
                opacityController.opacity = Mathf.Lerp(1.0f, 0.0f, t);
                yield return null;
                time += Time.deltaTime;
            }
            EndDisappear();
        }


		public IEnumerator SpinArrow()
        {
            // Both buttons are dimmed to 0.6 and disabled, so neither a reroll nor a collect can
            // start mid-spin.
            _againSprite.opacity = 0.6f;
            _okSprite.opacity = 0.6f;
            againButton.GetComponent<PPOpacityController>().opacity = 0.6f;
            okButton.IsEnabled = false;
            againButton.IsEnabled = false;

            yield return StartCoroutine(panel.SpinArrow(_spin));

            _okSprite.opacity = 1f;
            okButton.IsEnabled = true;

            // Read after the spin ends, so after a reroll it shows the doubled cost, which was set
            // once SpinAgain's StartCoroutine call returned.
            costLabel.text = _rerollCost.ToString();
            _againSprite.opacity = 1f;
            againButton.GetComponent<PPOpacityController>().opacity = 1f;
            againButton.IsEnabled = true;
        }

		/// <summary>
		/// Pays the current reroll price in pearls. If that fails, it offers a pearl purchase popup
		/// at this popup's z minus 5.
		/// </summary>
		public void SpinAgain(PPButtonBase b)
        {
            if(GlobalSingleton<GameCore>.current.SpendPearls(_rerollCost, "maingame", "reroll")) {
                RouletteSpin prevSpin = _spin;
                // The new spin starts where the previous arrow stopped, so the arrow continues
                // without a jump.
                panel.MakeSpin(prevSpin.finalAngle, out _spin);

                // The previous reward is spent and unhidden before the new one is added, so only
                // the latest spin's reward stays added.
                SpendResource(prevSpin.resultReward);
                UnhideResource(prevSpin.resultReward);

                AddResource(_spin.resultReward);
                StartCoroutine(SpinArrow());
                // Doubled after the spin coroutine has started; the label picks up the new value
                // when that spin ends.
                _rerollCost *= 2;
            } else {
                PearlBuyPopup.Offer(transform.position.z - 5.0f);
            }
		}

        /// <summary>
        /// Handles the ok button. The reward was already added when the spin was rolled, so this
        /// only adds coins for Gold and plays the collect animation.
        /// </summary>
        public void Collect(PPButtonBase b)
        {
            // Disabled at once so a second tap cannot start another fly animation, nor a respin
            // swap the reward being collected.
            b.enabled = false;
            againButton.IsEnabled = false;

            ResourceType reward = _spin.resultReward;
            Transform flyTo = null;
            int addShells = 0;
            int addStars = 0;
            int addTurles = 0;
            int addAmber = 0;
            switch (reward)
            {
                case ResourceType.Seastar:
                    flyTo = starTopPanel;
                    break;
                case ResourceType.Seashell:
                    flyTo = shellTopPanel;
                    break;
                case ResourceType.Turtle:
                    flyTo = turtleTopPanel;
                    break;
                case ResourceType.Amber:
                    flyTo = amberTopPanel;
                    break;
                // Gold's coins are added here, not through AddResource.
                case ResourceType.Gold:
                    GlobalSingleton<GameCore>.current.AddCoins(goldToGive);
                    break;
                default:
                    break;
            }
            
            // Medals and gold have no top bar target, so they are unhidden and the popup closes
            // without animation.
            if (flyTo == null)
            {
                UnhideResource(_spin.resultReward);
                Close();
            }
            else
                StartCoroutine(FlyToPanelCoroutine(flyTo, addShells, addStars, addTurles, addAmber));
        }


		/// <summary>
		/// Shrinks the winning sprite to the target counter's scale and moves it to the counter's
		/// world position. It then unhides the resource and closes half a second later.
		/// </summary>
		public IEnumerator FlyToPanelCoroutine(Transform flyTo, int shells, int stars, int turtles, int ambers)
        {
            const float travelTime = 0.8f;
            const float scaleSpeed = 3;
            const float timeBeforeClose = 0.5f;

            // Flags the bounce animation that the panel added to break, since this coroutine now
            // drives the sprite's scale.
            panel.BreakBounce();

            float endScale = flyTo.localScale.x;
            PPSprite sprite = panel.objects[_spin.resultIndex];
            Transform spriteT = sprite.transform;

            // Shrinks at 3 scale units per second, so going from 1.2 to 0.6 takes 0.2 seconds. A
            // sprite already at or below the target skips the loop and is set to the target on the
            // next line.
            while(spriteT.localScale.x > endScale)
            {
                float newScale = spriteT.localScale.x - scaleSpeed * Time.deltaTime;
                spriteT.localScale = new Vector3(newScale, newScale, 1);

                yield return null;
            }

            spriteT.localScale = new Vector3(endScale, endScale, 1);
            // The translation takes 0.8 seconds toward the counter's world position.
            AnimationTranslateTo animation = sprite.gameObject.AddComponent<AnimationTranslateTo>();
            animation.target = flyTo.position;
            animation.travelTime = travelTime;
            yield return StartCoroutine(animation.Animate());

            // The resource is unhidden only once the sprite reaches the counter.
            UnhideResource(_spin.resultReward);

            yield return new WaitForSeconds(timeBeforeClose);

            Close();
        }
	}
}
