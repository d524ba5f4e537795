/*
 * Popup with three notification toggles, for cleaning, all-cleaning and building. Each tap flips
 * the matching static GameCore flag and updates the button's sprite, so the setting itself is
 * stored in GameCore.
 */
using ObvaLin.Core;

namespace ObvaLin
{
    public class NotificationsMenuPopup : MenuPopup
    {
        public PPSpriteButton cleaning;
        public PPSpriteButton allCleaning;
        public PPSpriteButton building;

        public override void SetButtons()
        {
            base.SetButtons();
            cleaning.Tap += OnCleaningTap;
            allCleaning.Tap += OnAllCleaningTap;
            building.Tap += OnBuildingTap;

            // The initial sprites mirror the stored flags: the "galka" sprite when a flag is on,
            // an empty sprite name when it is off.
            cleaning.ChangeSprite(GameCore.notifyCleaning ? "galka" : string.Empty);
            allCleaning.ChangeSprite(GameCore.notifyAllCleaning ? "galka" : string.Empty);
            building.ChangeSprite(GameCore.notifyBuilding ? "galka" : string.Empty);
        }

        private void OnBuildingTap(PPButtonBase button)
        {
            GameCore.notifyBuilding = !GameCore.notifyBuilding;
            building.ChangeSprite(GameCore.notifyBuilding ? "galka" : string.Empty);
        }

        private void OnAllCleaningTap(PPButtonBase obj)
        {
            GameCore.notifyAllCleaning = !GameCore.notifyAllCleaning;
            allCleaning.ChangeSprite(GameCore.notifyAllCleaning ? "galka" : string.Empty);
        }

        private void OnCleaningTap(PPButtonBase obj)
        {
            GameCore.notifyCleaning = !GameCore.notifyCleaning;
            cleaning.ChangeSprite(GameCore.notifyCleaning ? "galka" : string.Empty);
        }
    }
}
