/*
 * Lot overlay whose button adds a visitor by raising the lot one level and showing a new-visitor
 * popup. Below rewardFrom, closing the popup just waits for it to close. From rewardFrom on, a
 * roulette spin is rolled at once, its reward is added, and the roulette is shown after the popup
 * closes. CloseThenUpgrade waits for the roulette and popup to disappear, then may queue the hats
 * tutorial. The coroutines run on lotUI, so their lifetime follows that component rather than this
 * overlay.
 */
using System.Collections;
using System;
using UnityEngine;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
    /// <summary>
    ///     Втроенныый в лот UI - кнопка и бекграунд.
    ///     На нажатии - вставляет новый человечек.
    /// </summary>
    public class LotUIUpgradeOverlay : LotUISleepOverlay
    {
        private NewVisitorPopup _popupNewVisitor = null;
        private Roulette _roulettePrototype = null;
        private Roulette _roulette = null;
        /// <summary>
        /// Filled by MakeSpin on a reward tap and handed to the shown roulette by reference.
        /// </summary>
        private RouletteSpin _rouletteSpin = new RouletteSpin();

        public Roulette[] roulettePrototypesForLevels;

        public int rewardFrom;

        public LotUI lotUI;//заполняется при конфигурации

        public override void Configure(LotUI lot)
        {
            lotUI = lot;

            this._coreLot = lot.coreLot;

            this.button.Tap = this.OnButtonTap;
            this.MakeBackground(lot);
            // During the lots story, the button blinks only in sub-stages 2 and 3.
            if (Core.GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_LOTS_STORY)//button blink
            {
                if (Core.GameCore.current.tutorialData.subStage == 2 || Core.GameCore.current.tutorialData.subStage == 3)
                {
                    StartCoroutine(WaitStageStartBlinking());
                }
            }
        }


        /// <summary>
        /// Кнопка при взятии - действие. - увеличение на 1 уровень.
        /// </summary>
        private void OnButtonTap(PPButtonBase button)
        {
            //connected with main tutor
            if (Core.GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_LOTS_STORY && Core.GameCore.current.tutorialData.subStage == 2)
            {
                // In sub-stage 2 the tap does nothing; WaitStageStartBlinking also keeps the
                // button scaled to zero then.
                return;
            }

            bool doLog = true;
            // Logs click_new_visitor only when no lot has any man yet, i.e. for the very first
            // visitor.
            for (int i = Core.GameCore.current.lots.Count - 1; i >= 0; i--)//проверка на самую первую покупку человечка(статистика)
            {
                if (Core.GameCore.current.lots[i].mansInfo.Count > 0)
                {
                    doLog = false; break;
                }
            }
            if (doLog)
            {
                StatisticsManager.current.LogEvent("click_new_visitor");
            }
            

            ObvaLin.Core.ManInfo man; //containet
            this._coreLot.IncreaseLevel(out man);//увеличиваем и получаем человечка

            this._popupNewVisitor = UnityEngine.Object.Instantiate(SingletonBehaviour<MainGame>.current.newVisitorPopupPrototype, new Vector3(0.0f, 0.0f, 20.0f), Quaternion.identity);//Instantiate popup
            this._popupNewVisitor.SetData(man);//give information about it
            // Compares the level after IncreaseLevel, so rewardFrom 3 means the tap that reaches
            // level 3 is the first reward.
            if (_coreLot.level < rewardFrom)
            {
                this._popupNewVisitor.closeButton.Tap = this.CloseAndUpgrade;//and finally add upgrade tap event
            }
            else
            {
                this._popupNewVisitor.buttonText.text = Localization.GetMessage("Main.Reward");
                this._popupNewVisitor.closeButton.Tap = this.ShowRoulette;
                
                // Indexed by the new level, so the array needs an entry for every level from
                // rewardFrom up that a lot can reach.
                _roulettePrototype = roulettePrototypesForLevels[_coreLot.level];
                _roulettePrototype.MakeSpin(out _rouletteSpin);
                // The spin's reward is added here, before the roulette is ever displayed.
                Roulette.AddResource(_rouletteSpin.resultReward);
            }
        }
        public void ShowRoulette(PPButtonBase b)
        {            
            _popupNewVisitor.Close();            
            lotUI.StartCoroutine(WaitVisitorCloseAndShowRoulette());
        }
        IEnumerator WaitVisitorCloseAndShowRoulette()
        {
            // Waits until the closed popup has been destroyed before creating the roulette at
            // depth -5.
            while (_popupNewVisitor)
            {
                yield return null;
            }
            _roulette = Instantiate(_roulettePrototype, new Vector3(0.0f, 0.0f, -5), Quaternion.identity);
            _roulette.SetSpin(ref _rouletteSpin);
            _roulette.okButton.Tap = this.RouleteCloseTap;
        }

        public void RouleteCloseTap(PPButtonBase b)
        {
            // Collect runs first, then the same close path as the non-reward tap.
            _roulette.Collect(b);
            CloseAndUpgrade(b);
        }

        public void CloseAndUpgrade(PPButtonBase b)
        {
            lotUI.StartCoroutine(this.CloseThenUpgrade(b));//waits animation
        }

        public IEnumerator CloseThenUpgrade(PPButtonBase b)
        {
            while (_roulette)
            {
                yield return null;
            }

            // Closes the popup only if it still exists; after a roulette it has already been
            // closed.
            if (_popupNewVisitor)
            {
                _popupNewVisitor.Close(b);
            }
            while (_popupNewVisitor)
            {
                yield return null;
            }
            // The hats tutorial is queued only for a reward level, while no tutorial stage is
            // active and no guide is showing; lastLotUi lets that tutorial refer to this lot.
            if (Core.GameCore.current.tutorialData.hatsPassed==false && _coreLot.level >= rewardFrom)
            {
                if (SingletonBehaviour<MainGame>.current.tutorial.anna)
                {
                    yield break;
                }
                if (Core.GameCore.current.tutorialData.stage != Tutorial.TUTORIAL_NONE)
                {
                    yield break;
                }

                SingletonBehaviour<MainGame>.current.tutorial.lastLotUi = this.lotUI;
                Core.GameCore.current.tutorialData.AddStageFirst(Tutorial.TUTORIAL_HATS);
                SingletonBehaviour<MainGame>.current.tutorial.ShowAnnaIfNeeded();
            }

        }
        /// <summary>
        /// Keeps the button at zero scale during sub-stage 2, restores its scale, then blinks it
        /// until the lots story ends or the button is destroyed.
        /// </summary>
        public override IEnumerator WaitStageStartBlinking()
        {
            Transform butTrasns = button.transform;
            Vector3 oldScale = butTrasns.localScale;
            butTrasns.localScale = Vector3.zero;


            while (Core.GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_LOTS_STORY && (Core.GameCore.current.tutorialData.subStage == 2))
            {

                yield return null;
            }
            butTrasns.localScale = oldScale;

            while (Core.GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_LOTS_STORY)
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
