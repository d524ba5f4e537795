// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): its sound manager. It plays
// and loads nothing, so it is never loading; it keeps the volumes the game sets, and the persistent
// music volume and the sound volume (the settings toggles) are kept in PlayerPrefs.
using System;
using UnityEngine;

public class PPSoundManager : GlobalSingleton<PPSoundManager> {
	const string MusicVolumeKey = "PPSoundManager.musicVolume";
	const string SoundVolumeKey = "PPSoundManager.soundVolume";

	float _musicVolumePersistent;
	float _soundVolume;

	/// <summary>
	/// A volume for the moment only (muted during a video ad), not saved.
	/// </summary>
	public float musicVolumeLocal { get; set; } = 1f;

	public float musicVolumePersistent {
		get { return _musicVolumePersistent; }
		set {
			_musicVolumePersistent = value;
			PlayerPrefs.SetFloat(MusicVolumeKey, value);
			PlayerPrefs.Save();
		}
	}

	public float soundVolume {
		get { return _soundVolume; }
		set {
			_soundVolume = value;
			PlayerPrefs.SetFloat(SoundVolumeKey, value);
			PlayerPrefs.Save();
		}
	}

	public bool isLoading {
		get { return false; }
	}

	/// <summary>
	/// No clip is ever loaded by the stand-in.
	/// </summary>
	public int loadedClips {
		get { return 0; }
	}

	protected override void DoAwake() {
		_musicVolumePersistent = PlayerPrefs.GetFloat(MusicVolumeKey, 1f);
		_soundVolume = PlayerPrefs.GetFloat(SoundVolumeKey, 1f);
	}

	public void PlaySound(PPAudioClipAlias sound) {
	}

	public void PlayMusic(string path, bool loop) {
	}
}

/// <summary>
/// A sound as the game names it in its objects.
/// </summary>
[Serializable]
public class PPAudioClipAlias {
	public void Play() {
		GlobalSingleton<PPSoundManager>.current.PlaySound(this);
	}
}
