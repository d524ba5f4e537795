/*
 * Runs the UI for the empty lot, where an architect stands and repeatedly shows a what-to-build
 * bubble. Awake spawns the builder on the child island and makes a tap on it open a staff-info
 * popup. CreateControl subscribes to the scroller's lot-index changes. Like that handler, it
 * starts the bubble coroutine when the area after all built lots and special areas is visible.
 * Scrolling that area out of view, or destroying this object, stops the coroutine.
 */
using ObvaLin.Core;
using RalteNex;
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
    public class EmptyLotUI : LotUIBase
    {
        public LotUIEndOverlay overlayPrototype;
        private LotUIEndOverlay _overlay;
        /// <summary>
        /// Handle of the running bubble loop. Non-null means a loop is active. It is cleared on
        /// stop so a later visibility change can start a new loop.
        /// </summary>
        private IEnumerator _bubbleCoroutine;
        private ManBubble _bubble;

        private void Awake()
        {
            ManIslandBase island = this.GetComponentInChildren<ManIslandBase>();
            PPButtonBase buttonBase = island.SpawnMan(new SingleManSpawnHelper("ManBuilder").Create, null, null).GetComponent<PPButtonBase>();
            // The tap is wired only when the spawned man has a PPButtonBase.
            if (buttonBase)
                buttonBase.Tap = this.OnArchitectTap;
        }

        public void LoadOverlay(LotAreaUI area)
        {
            this.lotArea = area;
            // The overlay is created once; later calls only update lotArea.
            if (this._overlay)
                return;
            this._overlay = Instantiate(this.overlayPrototype);
            this._overlay.Configure(this);
        }

        public override LotUIControlBase CreateControl(LotAreaUI area)
        {
            MainGame.current.scroller.CurrentLotIndexChanged.AddListener(this.OnCurrentLotIndexChanged);
            // Index of the empty lot: built lots plus the special areas at the start plus one;
            // e.g. 4 lots and 2 special areas give 7.
            bool isVisible = MainGame.current.scroller.IsVisible(GameCore.current.lots.Count + MainGame.SpecialAreasStartCount + 1);
            if (isVisible && this._bubbleCoroutine == null)
            {
                this._bubbleCoroutine = this.ShowWhatToBuildBubble();
                this.StartCoroutine(this._bubbleCoroutine);
            }
            // This lot supplies no control object, so null is returned.
            return null;
        }

        private void OnCurrentLotIndexChanged(MainGameScroller scroller)
        {
            bool isVisible = scroller.IsVisible(GameCore.current.lots.Count + MainGame.SpecialAreasStartCount + 1);
            if (isVisible && this._bubbleCoroutine == null)
            {
                this._bubbleCoroutine = this.ShowWhatToBuildBubble();
                this.StartCoroutine(this._bubbleCoroutine);
            }
            else
            {
                // Stops the loop only when the area has left view while a loop runs. Being visible
                // with a loop already running, or hidden with none, changes nothing.
                if (isVisible || this._bubbleCoroutine == null)
                    return;
                this.StopCoroutine(this._bubbleCoroutine);
                this._bubbleCoroutine = null;
            }
        }

        private IEnumerator ShowWhatToBuildBubble()
        {
            // Waits while a previous bubble is still recorded in _bubble.
            while (this._bubble != null)
                yield return null;
            ManIslandArchitect island = this.gameObject.GetComponentInChildren<ManIslandArchitect>();
            ManBase architect = island ? island.man : null;
            yield return new WaitForSeconds(1f);
            // Each cycle shows one bubble, waits for ShowBubble to finish, then pauses 8 s. The
            // loop ends once this object or the architect is destroyed.
            while (this.gameObject && architect)
            {
                architect.SetBubblePosition(ManIslandStand.BubblePosition, false);
                this._bubble = architect.CreateBubble(island.GetBubbleConfig());
                yield return this.StartCoroutine(architect.ShowBubble(this._bubble, UnityEngine.Random.Range(3, 3)));
                if (this.gameObject && architect)
                {
                    this._bubble = null;
                    yield return new WaitForSeconds(8f);
                }
            }
        }

        private void OnArchitectTap(PPButtonBase button)
        {
            NewVisitorPopup newVisitorPopup = Instantiate(MainGame.current.newVisitorPopupPrototype, new Vector3(0.0f, 0.0f, 20f), Quaternion.identity);
            // Fills the popup with the builder's localized name, profession and two hobbies, using
            // ManBuilder as the man identifier.
            newVisitorPopup.SetData(new ManInfo(Localization.GetMessage("Main.Man.Ted.Name"), Localization.GetMessage("Main.Man.Ted.Profession"), new string[2]
            {
        Localization.GetMessage("Main.Man.Ted.Hobby.1"),
        Localization.GetMessage("Main.Man.Ted.Hobby.2")
            }, "ManBuilder"));
            newVisitorPopup.closeButton.Tap = newVisitorPopup.Close;
            newVisitorPopup.yourVisitorLabel.text = Localization.GetMessage("Main.YourEmployee");
            // The rename and hat buttons are hidden for this character.
            newVisitorPopup.nameChangeButtonContainer.SetActive(false);
            newVisitorPopup.hatButtonContainer.SetActive(false);
        }

        protected override void OnDestroy()
        {
            if (this._bubbleCoroutine != null)
            {
                this.StopCoroutine(this._bubbleCoroutine);
                this._bubbleCoroutine = null;
            }
            base.OnDestroy();
        }
    }
}
