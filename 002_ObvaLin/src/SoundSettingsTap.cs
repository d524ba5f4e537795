/*
 * Check box that switches all sound between off (volume 0) and full (volume 1); the check mark
 * shows whenever the sound manager's volume is above zero.
 */
using UnityEngine;
using RalteNex;

namespace ObvaLin
{
    public class SoundSettingsTap : MonoBehaviour
    {
        public PPSpriteButton button;
        public PPSprite checkSprite;

        private bool _isChecked;

        private void Start()
        {
            SetCheckState();
            button.Tap = OnCheckTap;
        }

        public void SetCheckState()
		{
            if(GlobalSingleton<PPSoundManager>.current.soundVolume > 0.0f) {
                _isChecked = true;
                checkSprite.opacity = 1;
            }
            else
            {
                _isChecked = false;
                checkSprite.opacity = 0;
            }
		}

        /// <summary>
        /// Any volume above zero counts as checked, so a tap from 0.5 goes to 0, and the next tap
        /// goes to 1, not back to 0.5.
        /// </summary>
        public void OnCheckTap(PPButtonBase b)
		{
            if(_isChecked) {
                GlobalSingleton<PPSoundManager>.current.soundVolume = 0.0f;
            } else {
                GlobalSingleton<PPSoundManager>.current.soundVolume = 1.0f;
            }

            SetCheckState();
		}
    }
}
