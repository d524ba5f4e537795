/*
 * Fills a rollout popup with one block for each hat the current man can wear, and handles its
 * buttons. OnConfigureContent sorts the hat table by level and drops hats for the other gender. It
 * stacks the remaining blocks downward by blockSpacing, and each block uses the popup's opacity
 * controller. While the tutorial is at the hats stage, close and resource-buy taps are ignored and
 * the tutorial guide is shown if needed. manInfo is read during configuration and is passed on to
 * the resource purchase popup.
 */
using ObvaLin.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObvaLin
{
    public class HatPopup : RolloutPopup
    {
        public Transform blockContainer;
        public float blockSpacing;
        public HatPopupBlock blockPrototype;
        public PPSpriteButton buyResButton;
        public ResourceBuyPopup resourceBuyPopupPrototype;
        private Transform[] _slots;
        public ManInfo manInfo;

        protected override void OnConfigureContent()
        {
            // Lowers the top part's local z by 2 each time the content is configured.
            Vector3 localPosition = this.top.transform.localPosition;
            localPosition.z -= 2f;
            this.top.transform.localPosition = localPosition;
            this.buyResButton.Tap = this.OnBuyResTap;
            Vector3 blockPosition = Vector3.zero;
            List<ObvaLin.GameData.Tables.Hat> hatList = new List<ObvaLin.GameData.Tables.Hat>(ObvaLin.GameData.Tables.hats);
            // Sorted ascending by level. The table is copied first, so its own order is untouched.
            hatList.Sort((x, y) => x.level.CompareTo(y.level));
            // Walks backward so RemoveAt cannot shift items not yet visited. A hat stays if it is
            // Both, Man for a boy, or Woman for a girl; e.g. a Woman hat is dropped for a boy.
            for (int index = hatList.Count - 1; index >= 0; --index)
            {
                ObvaLin.GameData.Tables.Hat.HatType type = hatList[index].type;
                if (type != ObvaLin.GameData.Tables.Hat.HatType.Both && (type != ObvaLin.GameData.Tables.Hat.HatType.Man || this.manInfo.gender != ManInfo.Gender.Boy) && (type != ObvaLin.GameData.Tables.Hat.HatType.Woman || this.manInfo.gender != ManInfo.Gender.Girl))
                    hatList.RemoveAt(index);
            }
            this._slots = new Transform[hatList.Count];
            for (int index = 0; index < hatList.Count; ++index)
            {
                HatPopupBlock hatPopupBlock = UnityEngine.Object.Instantiate(this.blockPrototype);
                hatPopupBlock.Configure(this, hatList[index], this.manInfo);
                Transform blockTransform = hatPopupBlock.transform;
                blockTransform.parent = this.blockContainer;
                blockTransform.localPosition = blockPosition;
                blockTransform.GetComponent<PPOpacityController>().opacityController = this.opacityController;
                this._slots[index] = blockTransform;
                // Each block sits blockSpacing lower and 0.01 nearer in z than the one before;
                // e.g. a spacing of 30 puts the third block at y = −60, z = −0.02.
                blockPosition.y -= this.blockSpacing;
                blockPosition.z -= 0.01f;
            }
            if (GameCore.current.tutorialData.stage != Tutorial.TUTORIAL_HATS)
                return;
            MainGame.current.tutorial.ShowAnnaIfNeeded();
        }

        public void OnBuyResTap(PPButtonBase b)
        {
            if (GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_HATS)
                return;
            this.Close();
            // Closes this popup first, then opens the resource popup as the full-screen popup and
            // hands it manInfo.
            MainGame.current.currentFullScreenPopup = UnityEngine.Object.Instantiate(this.resourceBuyPopupPrototype, new Vector3(0.0f, 0.0f, 55f), Quaternion.identity);
            (MainGame.current.currentFullScreenPopup as ResourceBuyPopup).manInfoFromLastPopup = this.manInfo;
        }

        protected override void OnOpen()
        {
            // Unlocks the popup and routes close taps through the tutorial-aware handler.
            this.isLocked = false;
            this.closeButton.Tap = this.OnCloseTap;
        }

        private void OnCloseTap(PPButtonBase obj)
        {
            if (GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_HATS || this.isLocked)
                return;
            this.ClosePopup();
        }
    }
}
