/*
 * Checkbox that mirrors the persistent music volume, showing a check whenever the volume is above
 * zero.
 */
using UnityEngine;
using RalteNex;

namespace ObvaLin {
public class MusicSettingTap : MonoBehaviour {
	public PPSpriteButton button;
	public PPSprite checkSprite;

	bool _isChecked;

	void Start () {
		SetCheckState ();
		button.Tap = OnCheckTap;
	}

	public void SetCheckState () {
		if(PPSoundManager.current.musicVolumePersistent > 0.0f) {
			_isChecked = true;
			checkSprite.opacity = 1.0f;
		} else {
			_isChecked = false;
			checkSprite.opacity = 0.0f;
		}
	}

	/// <summary>
	/// Toggles between muted and full volume, then re-reads the state so the check follows the
	/// stored value.
	/// </summary>
	public void OnCheckTap (PPButtonBase b) {
		if (_isChecked) {
			PPSoundManager.current.musicVolumePersistent = 0.0f;
		} else {
			PPSoundManager.current.musicVolumePersistent = 1.0f;
		}
		SetCheckState();
	}
}

}
