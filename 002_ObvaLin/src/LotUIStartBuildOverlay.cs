/*
 * Build-start overlay built on the sleep overlay: the same background placement and blink pattern,
 * but driven by the tutorial's needBuildingBlink flag. A tap clears that flag, which also ends the
 * blinking, logs a click_build event and starts building the lot.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
    /// <summary>
    /// Кнопко обёртка с действием
    /// </summary>
    public class LotUIStartBuildOverlay : LotUISleepOverlay
    {
        /// <summary>
        /// Repeats the base steps so the button binds this class's OnButtonTap: the base handler is
        /// private, and the name here refers to the one below.
        /// </summary>
        public override void Configure(LotUI lot)
        {
            this._coreLot = lot.coreLot;

            this.button.Tap = this.OnButtonTap;
            this.MakeBackground(lot);
            StartCoroutine(CheckBlinkNeeds());
        }

        public override IEnumerator CheckBlinkNeeds()
        {
            while (SingletonBehaviour<MainGame>.current.tutorial.needBuildingBlink == false)
            {
                yield return null;
            }

            StartCoroutine(WaitStageStartBlinking());
        }

        /// <summary>
        /// Кнопка при взятии - действие.
        /// </summary>
        private void OnButtonTap(PPButtonBase button)
        {
            SingletonBehaviour<MainGame>.current.tutorial.needBuildingBlink = false;
            StatisticsManager.current.LogEvent("click_build");
            this._coreLot.StartBuilding();
        }

        public override IEnumerator WaitStageStartBlinking()
        {
            while (SingletonBehaviour<MainGame>.current.tutorial.needBuildingBlink)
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
