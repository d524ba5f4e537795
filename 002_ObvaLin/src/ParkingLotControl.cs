/*
 * Drives the parking area's panel: it shows the car level, the player's ideas count against what
 * the next car level needs, and a new-car button while a better car is reachable. It refreshes all
 * of this when CarUpgraded fires. Configure must run before Position, because it caches the
 * transform and the horizontal offset that Position uses to slide the panel as the scroller moves.
 */
using UnityEngine;

using ObvaLin.Core;
using ObvaLin.GameData;
using RalteNex;

namespace ObvaLin
{
    public class ParkingLotControl : LotUIControlBase
    {

        public Transform topTransform;

        private UnityEngine.Transform _transform;
        private float _controlOffset;
        private UnityEngine.Object _popup;
        public PPTextMesh countText;
        public PPTextMesh levelText;
        public PPSpriteButton newCarButton;

        public ParkingLotUI parkingLotUi;

        public PPHorizontalLayout horizontalLayoutIdeas;

        private int _ideasCount;

        public void Configure(int level, int ideasCount)
        {
            _ideasCount = ideasCount;
            _transform = transform;

            MainGame mainGame = MainGame.current;
            // Half the visible world width (orthographic size times aspect) plus an extra margin;
            // Position multiplies the scroll value t by it.
            _controlOffset = mainGame.worldCamera.orthographicSize * mainGame.worldCamera.aspect + MainGameScroller.ExtraHorizontalControlOffset;
            OnCarLevelChange(GlobalSingleton<GameCore>.current);

            // This subscribes on every Configure call; the event holds each listener once, so a
            // second call adds no duplicate.
            GlobalSingleton<GameCore>.current.CarUpgraded.AddListener(OnCarLevelChange);
        }

        public void OnCarLevelChange(GameCore core)
        {
            var currentCar = Tables.GetCarByLevel(GlobalSingleton<GameCore>.current.carLevel);
            levelText.text = Localization.GetMessage("Main.ShortLevel") + " " + core.carLevel;

            var isCarUpgraded = Tables.GetBestCar(_ideasCount).level <= currentCar.level;
            var closestIdeasCount = GetClosestIdeasCount(_ideasCount);
            // Shows the plain count only when no car needs more ideas than the player has and the
            // current car is already the best; otherwise the Main.From format pairs the count with
            // the next level's requirement.
            if (closestIdeasCount == 0 && isCarUpgraded)
            {
                countText.text = _ideasCount.ToString();
            }
            else
            {
                countText.text = string.Format(Localization.GetMessage("Main.From"), _ideasCount.ToString(), GetNextLevelIdeasCount(GlobalSingleton<ObvaLin.Core.GameCore>.current.carLevel));
            }

            if (!isCarUpgraded)
            {
                newCarButton.gameObject.SetActive(true);
                newCarButton.Tap = OnNewCarTap;
                newCarButton.IsEnabled = true;
            }
            else
            {
                newCarButton.gameObject.SetActive(false);
            }
            horizontalLayoutIdeas.LayoutCenter(horizontalLayoutIdeas.Snapshot());
        }

        public void OnNewCarTap(PPButtonBase b)
        {
            // Disabled first so that repeated taps do not request more than one level-up;
            // OnCarLevelChange enables it again whenever it shows the button.
            b.IsEnabled = false;
            GlobalSingleton<GameCore>.current.LevelUpCar();
        }

        /// <summary>
        /// Ideas required by the car one level above the given level, or 0 when no such car exists.
        /// </summary>
        public int GetNextLevelIdeasCount(int level)
        {
            foreach (var car in Tables.cars)
            {
                if (car.level == level + 1)
                {
                    return car.ideasRequired;
                }
            }
            return 0;
        }

        /// <summary>
        /// Smallest ideasRequired strictly above ideasCount; 0 serves both as the unset marker and
        /// as the no-match result. E.g. cars needing 10, 30 and 60 with 25 ideas give 30.
        /// </summary>
        public int GetClosestIdeasCount(int ideasCount)
        {
            int resultIdeasCount = 0;
            foreach (var car in Tables.cars)
            {
                if (car.ideasRequired > ideasCount)
                {
                    if (resultIdeasCount == 0)
                    {
                        resultIdeasCount = car.ideasRequired;
                    }
                    else
                    {
                        if (resultIdeasCount > car.ideasRequired)
                        {
                            resultIdeasCount = car.ideasRequired;
                        }
                    }
                }
            }
            return resultIdeasCount;
        }

        public override void Position(float t)
        {
            // X is rounded to whole units, e.g. t of 0.5 with an offset of 10.3 gives 5, and z
            // stays at 10. The top anchor is held at a world y equal to the camera's orthographic
            // size.
            _transform.localPosition = new Vector3(Mathf.Round(t * _controlOffset), 0, 10);
            var pos = topTransform.position;
            pos.y = MainGame.current.worldCamera.orthographicSize;
            topTransform.position = pos;
        }
    }
}
