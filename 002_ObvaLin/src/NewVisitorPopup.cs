/*
 * Popup that introduces a new visitor: it fills the name, profession and two hobby labels, hides
 * name changing, and builds an idle preview of the character with its hat. During the hats
 * tutorial stage it adds a moving arrow and blinks the hat button. Tapping the hat button closes
 * this popup and opens the hat popup for the same visitor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using ObvaLin.Core;
using ObvaLin.Core.Models.ManTypes;
using ObvaLin.UI;

namespace ObvaLin
{
    public class NewVisitorPopup : Popup
    {
        // labels
        public PPTextMesh yourVisitorLabel;

        // texts
        public PPTextMesh nameLabel;
        public PPTextMesh professionLabel;
        public PPTextMesh[] hobbyLabels;

        //buttons
        public PPSpriteButton closeButton;
        public PPSpriteButton nameChangeButton;
        public PPSpriteButton hatButton;

        // gameobjects
        public Transform photoContainer;
        public GameObject hatButtonContainer;
        public GameObject nameChangeButtonContainer;

        public PPTextMesh buttonText;
        public Transform tutorialArrowSpot;

        // type
        private ManInfo _manInfo;

        #region popup

        /// <summary>
        /// Reads only the first two hobbies, so info.hobbies and hobbyLabels need at least two
        /// entries each.
        /// </summary>
        public void SetData(ManInfo info)
        {
            _manInfo = info;

            nameLabel.text = info.name;
            professionLabel.text = info.profession;
            hobbyLabels[0].text = info.hobbies[0];
            hobbyLabels[1].text = info.hobbies[1];

            hatButton.Tap = ShowHatPopup;
            nameChangeButtonContainer.SetActive(false);

            // Builds the preview character without an owning lot, parented under photoContainer at
            // its origin.
            ManBase man = ManBase.Create(info.type, null, opacityController, info);
            man.transform.SetParent(photoContainer, false);
            man.transform.localPosition = Vector3.zero;
            man.Preload();
            man.SetState("idle");
            man.SetHat(info.hat);

            if (GlobalSingleton<GameCore>.current.tutorialData.stage == Tutorial.TUTORIAL_HATS)
            {
                AnimationRightLeftMove movingRightArrow = Instantiate(MainGame.current.tutorial.movingArrowRightPrototype);
                movingRightArrow.transform.parent = tutorialArrowSpot.transform;
                movingRightArrow.transform.localPosition = Vector3.zero;
                StartCoroutine(movingRightArrow.StartAnimation(0.0f));

                StartCoroutine(StartHatButtonBlink());
            }
        }

        public IEnumerator StartHatButtonBlink()
        {
            // Alternates hover and normal sprites every 0.2 seconds for as long as the tutorial
            // stays on the hats stage.
            while (GlobalSingleton<GameCore>.current.tutorialData.stage == Tutorial.TUTORIAL_HATS)
            {
                hatButton.GetComponent<PPSprite>().Play(hatButton.HoverState);
                yield return new WaitForSeconds(0.2f);
                // Stops once the button has been destroyed, for example after the popup closes.
                if (hatButton == null)
                {
                    yield break;
                }
                hatButton.GetComponent<PPSprite>().Play(hatButton.NormalState);
                yield return new WaitForSeconds(0.2f);

                yield return null;
            }
        }

        /// <summary>
        /// Signature matches button tap handlers, so it can be assigned to a button directly.
        /// </summary>
        public void Close(PPButtonBase button)
        {
            Close();
        }

        #endregion

        #region buttons

        private void ShowHatPopup(PPButtonBase b)
        {
            Close();
            // The hat popup takes over as the full-screen popup and receives the same visitor
            // info.
            var hatPopup = Instantiate(MainGame.current.hatPopupPrototype, new Vector3(0f, 0f, 55.0f), Quaternion.identity);
            hatPopup.manInfo = _manInfo;
            MainGame.current.currentFullScreenPopup = hatPopup;
        }

        #endregion
    }
}
