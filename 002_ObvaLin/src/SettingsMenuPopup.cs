/*
 * Settings menu that adds a reset button on top of the base menu buttons. The reset asks twice,
 * with the second prompt relabelled Delete and Cancel, and loads the "reset" level only when both
 * answers are Yes.
 */
using UnityEngine;
using RalteNex;

namespace ObvaLin
{
    public class SettingsMenuPopup : MenuPopup
    {
        public PPSpriteButton resetButton;

        public override void SetButtons()
        {
            base.SetButtons();

            resetButton.Tap = OnResetTap;
        }

        public void OnResetTap(PPButtonBase b)
        {
            // Any answer other than Yes at either prompt closes the flow without loading anything.
            var prompt = PromptPopup.CreateLite(0, Localization.GetMessage("Main.ResetAskOne"));
            prompt.onResult = (p) => { 
                if (p.result == PromptPopupResult.Yes) {
                    var prompt2 = PromptPopup.CreateLite(0, Localization.GetMessage("Main.ResetAskTwo"));

                    prompt2.yesButton.GetComponentInChildren<PPTextMesh>().text = Localization.GetMessage("Main.Delete");
                    prompt2.noButton.GetComponentInChildren<PPTextMesh>().text = Localization.GetMessage("Main.Cancel");

                    prompt2.onResult = (pp) => {
                        if (pp.result == PromptPopupResult.Yes) {
                            Loader.LoadLevel("reset");
                        }
                    };
                }
            };
        }
    }
}
