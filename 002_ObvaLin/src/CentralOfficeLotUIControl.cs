/*
 * Drives the controls on the central office lot: a create button that opens the zone-selection
 * popup, and a general-clean button that is shown only while some lot is sleeping. Configure must
 * run first. It wires both taps, caches the transform and the horizontal offset that Position
 * later scales, and subscribes to each lot's state-change event so the clean button follows lot
 * changes. StartBlinking is a coroutine that flashes the create button while the tutorial is at
 * its swipe-and-build or new-category stage.
 */
using ObvaLin.Core;
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
    public class CentralOfficeLotUIControl : LotUIControlBase
    {
        public PPSpriteButton createButton;
        public PPSpriteButton generalCleanButton;
        public PPOpacityController generalOpacityController;
        public Transform topTransform;
        private Transform _transform;
        /// <summary>
        /// Half the visible world width (orthographic size times aspect) plus the scroller's extra
        /// offset; Position multiplies it by t.
        /// </summary>
        private float _controlOffset;
        /// <summary>
        /// The zone-select popup this control created. Unity's object truthiness is used, so a
        /// destroyed popup is replaced on the next tap.
        /// </summary>
        private UnityEngine.Object _popup;

        public void Configure()
        {
            this.createButton.Tap = this.OnCreateTap;
            this.generalCleanButton.Tap = this.OnGeneralCleanTap;
            this._transform = this.transform;
            MainGame current = MainGame.current;
            this._controlOffset = current.worldCamera.orthographicSize * current.worldCamera.aspect + MainGameScroller.ExtraHorizontalControlOffset;
            // Only lots that exist at this moment get a listener.
            for (int i = 0; i < GameCore.current.lots.Count; i++)
            {
                GameCore.current.lots[i].StateChanged.AddListener(this.LotStateChanged);
            }
            this.SetGeneralCleanButtonState();
        }

        public void LotStateChanged(Lot lot)
        {
            // One lot going to sleep is enough to show the button, so no scan is needed here. Only
            // a lot entering Cleaning can hide it, and that needs a full rescan. Other states
            // leave the button as it is.
            if (lot.state == LotState.Sleeping)
            {
                this.generalOpacityController.opacity = 1f;
                this.generalCleanButton.enabled = true;
            }
            else
            {
                if (lot.state != LotState.Cleaning)
                    return;
                this.SetGeneralCleanButtonState();
            }
        }

        private void SetGeneralCleanButtonState()
        {
            // Stops at the first sleeping lot; e.g. lots in states Cleaning, Sleeping stop at
            // index 1 and the button is shown. With no lots at all the button is hidden.
            bool anySleeping = false;
            for (int index = 0; index < GameCore.current.lots.Count; ++index)
            {
                if (GameCore.current.lots[index].state == LotState.Sleeping)
                {
                    anySleeping = true;
                    break;
                }
            }
            if (anySleeping)
            {
                this.generalOpacityController.opacity = 1f;
                this.generalCleanButton.enabled = true;
            }
            else
            {
                this.generalOpacityController.opacity = 0f;
                this.generalCleanButton.enabled = false;
            }
        }

        public IEnumerator StartBlinking()
        {
            yield return new WaitForSeconds(2f);
            // Waits while the tutorial's anna field is non-null, then starts blinking.
            while (MainGame.current.tutorial.anna != null)
                yield return null;
            // Each pass shows the hover frame for 0.2 s, then the normal frame for 0.2 s plus one
            // frame. The stage is checked once per cycle, and the coroutine ends early if the
            // button has been destroyed.
            while (GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_SWIPE_AND_BUILD || GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY)
            {
                PPSpriteButton tutLoopButton = this.createButton;
                if (tutLoopButton == null)
                    yield break;
                else
                    tutLoopButton.GetComponent<PPSprite>().Play(this.createButton.HoverState);
                yield return new WaitForSeconds(0.2f);
                if (this.createButton == null)
                    yield break;
                else
                    this.createButton.GetComponent<PPSprite>().Play(this.createButton.NormalState);
                yield return new WaitForSeconds(0.2f);
                yield return null;
            }
        }

        public override void Position(float t)
        {
            // Rounds to a whole unit; e.g. t = 0.5 with an offset of 5.4 gives 2.7, which places
            // the control at x = 3. z stays at 10.
            this._transform.localPosition = new Vector3(Mathf.Round(t * this._controlOffset), 0.0f, 10f);
            Vector3 position = this.topTransform.position;
            // Pins the top anchor's world y to the camera's orthographic size, which is the top
            // edge when the camera is centred at y = 0.
            position.y = MainGame.current.worldCamera.orthographicSize;
            this.topTransform.position = position;
        }

        private void OnGeneralCleanTap(PPButtonBase button)
        {
            GeneralCleanPopup.Create(20f);
        }

        private void OnCreateTap(PPButtonBase button)
        {
            // click_create is logged only while the player has neither built lots nor lots queued
            // for building.
            if (GameCore.current.lots.Count == 0 && GameCore.current.lotsWaitingToBuild.Count == 0)
                StatisticsManager.current.LogEvent("click_create");
            // An existing popup is reused. A new one is instantiated only if none exists or the
            // last one was destroyed, and it is then registered as the current full-screen popup.
            if (!this._popup)
            {
                this._popup = UnityEngine.Object.Instantiate(MainGame.current.zoneSelectPopupPrototype, new Vector3(0.0f, 0.0f, 55f), Quaternion.identity);
                MainGame.current.currentFullScreenPopup = (PopupBase)this._popup;
            }
            // Advances the tutorial only during swipe-and-build while the sub-stage is below 5.
            // Later taps leave the tutorial alone.
            if (GameCore.current.tutorialData.stage != Tutorial.TUTORIAL_SWIPE_AND_BUILD || GameCore.current.tutorialData.subStage >= 5)
                return;
            MainGame.current.tutorial.NextStep();
        }
    }
}
