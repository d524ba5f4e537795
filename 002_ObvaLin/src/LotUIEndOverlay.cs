/*
 * Build entry overlay at the end of the lot row. Configure attaches it to a lot area's background,
 * shows it once the tutorial is past the swipe-and-build stage, and during the lots story blinks
 * the button and watches scrolling. A tap offers a trip to the central office when no lot is
 * waiting to be built; otherwise it opens a single build-select popup, held in _popup.
 */
using UnityEngine;
using System.Collections;
using System;
using RalteNex;

namespace ObvaLin
{
    /*обёртка*/
    public class LotUIEndOverlay : LotUISleepOverlay
    {
        /// <summary>
        /// Takes LotUIBase, so it is an overload beside the base Configure(LotUI), not an override.
        /// </summary>
        public void Configure(LotUIBase lot)
        {
            MakeBackground(lot);

            button.Tap = OnButtonTap;
            if (Core.GameCore.current.tutorialData.stage > Tutorial.TUTORIAL_SWIPE_AND_BUILD)
            {
                gameObject.SetActive(true);

            }
            if (Core.GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_LOTS_STORY)
            {
                StartCoroutine(WaitStageStartBlinking());
                SingletonBehaviour<MainGame>.current.scroller.CurrentLotIndexChanged.AddListener(OnCurrentLotIndexChanged);
            }
        }
        private void OnCurrentLotIndexChanged(MainGameScroller scroller)
        {

            // Matches the index SpecialAreasStartCount plus the lot count. With two special areas
            // and three lots, that is index 5, and there the right-arrow hint is hidden.
            if (scroller.currentLotIndex == MainGame.SpecialAreasStartCount + Core.GameCore.current.lots.Count)
            {
                GameObject anim = GameObject.Find("MovingArrowRight(Clone)");
                if (anim != null)
                {
                    StartCoroutine(anim.GetComponent<AnimationRightLeftMove>().Hide());
                }
            }
        }
        private UnityEngine.Object _popup;

        private void OnButtonTap(PPButtonBase button)
        {
            if (Core.GameCore.current.lots.Count == 0)
            {
                StatisticsManager.current.LogEvent("click_build");
            }
            if (Core.GameCore.current.lotsWaitingToBuild.Count <= 0)
            {
                PromptPopup popup = PromptPopup.CreateTitle(-6.0f, Localization.GetMessage("Main.NoIdeas"), Localization.GetMessage("Main.GoToOffice"));
                popup.onResult = (PromptPopup p) =>
                {
                    if (p.result == PromptPopupResult.Yes)
                    {
                        GoToOffice(null);
                    }
                };
                return;
            }
            

            // A destroyed Unity object tests false, so an open popup blocks new taps while a
            // closed one lets another open.
            if (_popup)
            {
                return;
            }

            _popup = UnityEngine.Object.Instantiate(SingletonBehaviour<MainGame>.current.buildSelectPopupPrototype, new Vector3(0.0f, 0.0f, 55.0f), Quaternion.identity);
            SingletonBehaviour<MainGame>.current.currentFullScreenPopup = _popup as PopupBase;
            
        }
        public void GoToOffice(PPButtonBase button)
        {
            SingletonBehaviour<MainGame>.current.scroller.ScrollTo(MainGame.CentralOfficeArea);
        }
        /// <summary>
        /// Blinks for as long as this GameObject exists, switching hover and normal sprites every
        /// 0.2 s plus a frame. It stops early if the button is destroyed.
        /// </summary>
        public override IEnumerator WaitStageStartBlinking()
        {
            while (gameObject)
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
