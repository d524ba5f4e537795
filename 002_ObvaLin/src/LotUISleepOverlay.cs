/*
 * Lot overlay whose button wakes its lot. Configure stores the core lot, wires the button,
 * positions the overlay through MakeBackground, and starts a coroutine that waits for the
 * tutorial's cleaning-blink flag before blinking the button. A tap plays the clean sound, hides
 * the arrow hint, clears that flag, which also ends the blink loop, and wakes the lot. Subclasses
 * reuse MakeBackground and the same blink pattern with their own flags and handlers.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
    public class LotUISleepOverlay : MonoBehaviour
    {
        public ObvaLin.Core.Lot lot
        {
            get
            {
                return this._coreLot;
            }
        }

        public Transform controlContainer;
        public PPButtonBase button;

        public PPBackground overlay;

        public PPAudioClipAlias cleanSound;

        protected ObvaLin.Core.Lot _coreLot;

        public virtual void Configure(LotUI lot)
        {
            this._coreLot = lot.coreLot;

            this.button.Tap = this.OnButtonTap;
            this.MakeBackground(lot);
            StartCoroutine(CheckBlinkNeeds());
        }

        public virtual IEnumerator CheckBlinkNeeds()
        {
            while (SingletonBehaviour<MainGame>.current.tutorial.needCleaningBlink == false)
            {
                yield return null;
            }

            StartCoroutine(WaitStageStartBlinking());
        }
        /// <summary>
        /// Parents the overlay to the lot's background. The control container's scale is set to the
        /// inverse of the overlay's x and y lossy scale, so its children keep world scale 1. For
        /// example, a lossy scale of 2 × 0.5 gives a container scale of 0.5 × 2.
        /// </summary>
        protected void MakeBackground(LotUIBase lot)
        {
            Transform transform = this.transform;
            transform.parent = lot.lotArea.background.transform;
            transform.localPosition = new Vector3(0, 0, -10);

            transform.localScale = Vector3.one;

            Vector3 lossyScale = transform.lossyScale;
            lossyScale.x = 1.0f / lossyScale.x;
            lossyScale.y = 1.0f / lossyScale.y;

            controlContainer.localScale = lossyScale;
            // Moves the overlay down by half the background height and the container back up by
            // the same amount.
            gameObject.transform.Translate(0, -lot.lotArea.background.size.y / 2, 0);
            controlContainer.transform.Translate(0, lot.lotArea.background.size.y / 2, 0);
            //move to bottom

            float offset = 250f;
            float viewPort = 2 * SingletonBehaviour<MainGame>.current.worldCamera.orthographicSize;

            // Only y is overridden: 250 above the view's bottom edge. For example,
            // orthographicSize 384 gives a viewport of 768 and y = -384 + 250 = -134.
            controlContainer.position = new Vector3(controlContainer.position.x, -(.5f * viewPort) + offset, controlContainer.position.z);

        }

        private void OnButtonTap(PPButtonBase button)
        {
            cleanSound.Play();

            GameObject anim = GameObject.Find("MovingArrowRight(Clone)");
            if (anim != null)
            {
                SingletonBehaviour<MainGame>.current.StartCoroutine(anim.GetComponent<AnimationRightLeftMove>().Hide());
            }

            // Clearing the flag ends WaitStageStartBlinking at its next loop check.
            SingletonBehaviour<MainGame>.current.tutorial.needCleaningBlink = false;
            this._coreLot.WakeUpAndResetTimer();
        }

        /// <summary>
        /// Each blink cycle lasts about 0.4 s plus a frame, and it stops when the flag clears or
        /// the button is destroyed.
        /// </summary>
        public virtual IEnumerator WaitStageStartBlinking()
        {
            while(SingletonBehaviour<MainGame>.current.tutorial.needCleaningBlink)
            {
                if (button == null) yield break;
                button.GetComponent<PPSprite>().Play((button as PPSpriteButton).HoverState);
                yield return new WaitForSeconds(0.2f);
                if (button == null) yield break;
                button.GetComponent<PPSprite>().Play((button as PPSpriteButton).NormalState);
                yield return new WaitForSeconds(0.2f);
                yield return null;
            }

        }
    }
}
