/*
 * Runs the game's audio from one persistent object that GetSharedInstance creates on first use.
 * Music lives in an indexed list of sources. PlayBGM, the fade-in coroutine and the pause, mute
 * and volume calls act on that list as a group. Keyed 2D and 3D sources live in a dictionary, and
 * the Play, Stop and Set calls look them up by the key given when the source was added. One extra
 * source on the manager object plays one-shot clips. Both collections are static and are created
 * only inside GetSharedInstance, so that call must come before any other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries the list index and the fade length into FadeInBgm, because StartCoroutine by method name
/// passes only one argument.
/// </summary>
class BgmFadeInfo
{
	public int	_bgmIndex;
	public float _duration;
}
public class AudioManager : MonoBehaviour {
	static AudioManager		_audioManager = null;
	/// <summary>
	/// Music sources in the order they were added; PlayBGM(BGMType) uses (int)type as an index
	/// here, so this order must match BGMType.
	/// </summary>
	static List<AudioSource> _bgmAudioSourceList = null;
	/// <summary>
	/// Sources keyed by the name given to an Add call; Dictionary.Add throws on a repeated key, so
	/// a key can be added again only after Remove3DAudioClip drops it.
	/// </summary>
	static Dictionary<string, AudioSource> _audioSourceDictionary = null;

    public static AudioManager GetSharedInstance()
	{
		if (_audioManager == null) 
		{
			_audioSourceDictionary	= new Dictionary<string, AudioSource>();
			_bgmAudioSourceList = new List<AudioSource>();

			GameObject gameObject = new GameObject();
			gameObject.name = "AudioManager";
			gameObject.AddComponent<AudioManager>();
			_audioManager = gameObject.GetComponent<AudioManager>();
			// This second component is the shared source that PlaySimpleSound reuses for every
			// one-shot clip.
			gameObject.AddComponent<AudioSource>();
			// Keeps the manager, and every source parented under it, alive across scene loads.
			DontDestroyOnLoad(gameObject);
		}

		return _audioManager;
	}

	/// <summary>
	/// Target music volume: PlayBGM applies it when a track starts, and FadeInBgm reads it on each
	/// frame of the ramp.
	/// </summary>
	public float _bgmVolume = 1f;

	void Start()
	{
		// Re-applies the on/off settings stored in SystemData; SetSfxMute also writes its value
		// back to PlayerPrefs and sets the listener volume to 0 or 1.
		this.SetBgmMute (this.IsBgmMute ());
		this.SetSfxMute (this.IsSfxMute ());
	}

	/// <summary>
	/// When Resources.Load finds no clip, the entry is still added with a null clip, and the keyed
	/// Play and Set calls then log it and do nothing.
	/// </summary>
	public AudioClip Add2DAudioClip(string audioClipName, string key, float volume, bool isLoop=false) {
		AudioClip audioClip = null;
		audioClip = Resources.Load (audioClipName) as AudioClip;
		GameObject gameObject = new GameObject ("AudioSource_" + key);
		gameObject.AddComponent<AudioSource> ();
		gameObject.GetComponent<AudioSource> ().clip = audioClip;
		gameObject.GetComponent<AudioSource> ().loop = isLoop;
		gameObject.name = key;
		gameObject.GetComponent<AudioSource> ().volume = volume;
		gameObject.GetComponent<AudioSource> ().spatialBlend = 0.0f;
		gameObject.transform.SetParent (transform);
		_audioSourceDictionary.Add (key, gameObject.GetComponent<AudioSource>());
		return 	audioClip;
	}
	/// <summary>
	/// Works on the keyed dictionary, not the music list: it swaps the clip of the source already
	/// stored under key, and throws KeyNotFoundException if that key was never added.
	/// </summary>
	public AudioClip ChangeBGM(string audioClipName, string key, bool isLoop = false)
    {
        AudioSource audioSource = GetAudioSource(key);
        audioSource.clip = Resources.Load(audioClipName) as AudioClip;
        audioSource.loop = isLoop;
        audioSource.name = key;
        audioSource.spatialBlend = 0.0f;

        return audioSource.clip;
    }
    /// <summary>
    /// Music sources ignore AudioListener.pause and AudioListener.volume, so the listener-wide
    /// calls below leave them alone; only the per-source BGM calls mute or scale them. The new
    /// source ends up at index Count-1.
    /// </summary>
    public AudioSource AddBgmAudioClip(AudioClip audioClip, bool isLoop=false) {
		GameObject gameObject = new GameObject ();
		gameObject.AddComponent<AudioSource> ();
		gameObject.GetComponent<AudioSource> ().clip = audioClip;
		gameObject.GetComponent<AudioSource> ().loop = isLoop;
		gameObject.GetComponent<AudioSource> ().ignoreListenerPause = true;
		gameObject.GetComponent<AudioSource> ().ignoreListenerVolume = true;
		gameObject.GetComponent<AudioSource> ().spatialBlend = 0.0f;	// 0 ... Play 2d, 1 ... 3d sound
		gameObject.transform.SetParent (transform);
		_bgmAudioSourceList.Add (gameObject.GetComponent<AudioSource>());
		return 	gameObject.GetComponent<AudioSource>();;
	}

	/// <summary>
	/// A failed load still appends a source with a null clip, so the indices of later tracks are
	/// not shifted.
	/// </summary>
	public AudioSource AddBgmAudioClip(string audioClipName, bool isLoop=false) {
		AudioClip audioClip = null;
		audioClip = Resources.Load (audioClipName) as AudioClip;
		GameObject gameObject = new GameObject ();
		gameObject.AddComponent<AudioSource> ();
		gameObject.GetComponent<AudioSource> ().clip = audioClip;
		gameObject.GetComponent<AudioSource> ().loop = isLoop;
		gameObject.GetComponent<AudioSource> ().ignoreListenerPause = true;
		gameObject.GetComponent<AudioSource> ().ignoreListenerVolume = true;
		gameObject.GetComponent<AudioSource> ().spatialBlend = 0.0f;	// 0 ... Play 2d, 1 ... 3d sound
		gameObject.transform.SetParent (transform);
		_bgmAudioSourceList.Add (gameObject.GetComponent<AudioSource>());
		return 	gameObject.GetComponent<AudioSource>();;
	}

	public void RemoveBgmAudioClip()
	{
		// Destroy takes effect at the end of the frame; once the list is cleared, the next
		// AddBgmAudioClip starts again at index 0.
		for (int i=_bgmAudioSourceList.Count-1; i>=0; i--) {
			Destroy (_bgmAudioSourceList[i].gameObject);
		}
		_bgmAudioSourceList.Clear ();
	}

	/// <summary>
	/// Mutes without saving; SetMute does the same and also stores the flag under the IsBgmMute
	/// PlayerPrefs key that FadeInBgm reads.
	/// </summary>
	public void SetBgmMute(bool isMute)
	{
		foreach (AudioSource audio in _bgmAudioSourceList) {
			audio.mute = isMute;
		}
	}

    public void SetBgmVolume(float volume)
    {
        this._bgmVolume = volume;
        foreach (AudioSource audio in _bgmAudioSourceList)
        {
            audio.volume = volume;
        }
    }

    public void SetMute(bool isMute)
    {
        PlayerPrefs.SetInt("IsBgmMute", isMute ? 1 : 0);

        foreach (AudioSource audio in _bgmAudioSourceList)
        {
            audio.mute = isMute;
        }
    }

    /// <summary>
    /// Muting zeroes the global listener volume, which silences keyed and one-shot sounds but not
    /// music; unmuting restores 1, not any value set earlier by SetSfxVolume.
    /// </summary>
    public void SetSfxMute(bool isMute)
    {
        PlayerPrefs.SetInt("IsSfxMute", isMute ? 1 : 0);
        UnityEngine.AudioListener.volume = isMute ? 0 : 1;
    }

    public void SetSfxVolume(float volume)
    {
        UnityEngine.AudioListener.volume = volume;
    }

    /// <summary>
    /// True when SystemData reports music as off; PlayBGM reads this, while FadeInBgm reads the
    /// PlayerPrefs key instead.
    /// </summary>
    public bool IsBgmMute()
    {
        return SystemData.Get.GetBGM() ? false : true;
    }

    public bool IsSfxMute()
    {
        return SystemData.Get.GetSFX() ? false : true;
    }

    public void Add3DAudioClip(string audioClipName, string key, Vector3 position, float volume, bool isLoop=false) {
		AudioClip audioClip = null;
		audioClip = Resources.Load (audioClipName) as AudioClip;
		GameObject gameObject = new GameObject ();
		gameObject.AddComponent<AudioSource> ();
		gameObject.GetComponent<AudioSource> ().clip = audioClip;
		gameObject.GetComponent<AudioSource> ().loop = isLoop;
		gameObject.GetComponent<AudioSource> ().volume = volume;
		gameObject.GetComponent<AudioSource> ().spatialBlend = 1.0f;	// 0 ... Play 2d, 1 ... 3d sound
		gameObject.name = key;
		gameObject.transform.SetParent (transform);
		gameObject.transform.position = position;
		_audioSourceDictionary.Add (key, gameObject.GetComponent<AudioSource>());
	}
	/// <summary>
	/// The source sits at the parent's origin and follows it. With linear rolloff it plays at full
	/// volume within 5 units and is silent at fadeOutDistance: with the default 100, a listener
	/// 52.5 units away hears (100 - 52.5) / (100 - 5) = 0.5 of the volume.
	/// </summary>
	public AudioSource Add3DAudioClip(string audioClipName, string key, Transform parent, float volume, float fadeOutDistance=100f, bool isLoop=false){
		AudioClip audioClip = null;
		audioClip = Resources.Load (audioClipName) as AudioClip;
		GameObject gameObject = new GameObject ();
		gameObject.AddComponent<AudioSource> ();
		gameObject.GetComponent<AudioSource> ().clip = audioClip;
		gameObject.GetComponent<AudioSource> ().loop = isLoop;
		gameObject.GetComponent<AudioSource> ().volume = volume;
		gameObject.GetComponent<AudioSource> ().spatialBlend = 1.0f;	// 0 ... Play 2d, 1 ... 3d sound
		gameObject.GetComponent<AudioSource> ().dopplerLevel = 0f;
		gameObject.name = key;
		gameObject.GetComponent<AudioSource> ().minDistance = 5f;
		gameObject.GetComponent<AudioSource> ().maxDistance = fadeOutDistance;

		gameObject.transform.SetParent (parent);
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.GetComponent<AudioSource> ().rolloffMode = AudioRolloffMode.Linear;
		_audioSourceDictionary.Add (key, gameObject.GetComponent<AudioSource>());
		return 	gameObject.GetComponent<AudioSource>();
	}
	public void PlaySimpleSound(string path, float vol=1f, bool ignoreListenerVolume=false){
		AudioClip audioClip = Resources.Load (path) as AudioClip;
		PlaySimpleSound (audioClip, vol, ignoreListenerVolume);
	}
	/// <summary>
	/// Every call reuses the one source on the manager object, so each call resets its volume,
	/// blend, pitch and listener flag first. PlayOneShot lets a new clip overlap clips that are
	/// still sounding. When ignoreListenerVolume is true, the clip stays audible after SetSfxMute.
	/// </summary>
	public void PlaySimpleSound(AudioClip audioClip, float vol, bool ignoreListenerVolume=false)
	{
		AudioSource audioSource = _audioManager.GetComponent<AudioSource>();
		audioSource.volume = vol;
		audioSource.spatialBlend = 0.0f;
		audioSource.minDistance = 100000f;
		audioSource.maxDistance = 100000f;
		audioSource.pitch = 1;
		audioSource.ignoreListenerVolume = ignoreListenerVolume;
		audioSource.PlayOneShot(audioClip);
	}
			
	/// <summary>
	/// The clip must load, because its length sets the removal time: the object for a 2.5-second
	/// clip is destroyed after 3.5 seconds.
	/// </summary>
	public void PlaySimple3DSound(string path, Vector3 pos) {
		AudioClip audioClip = Resources.Load (path) as AudioClip;
		GameObject go = new GameObject();
		go.AddComponent<AudioSource> ();
		go.GetComponent<AudioSource> ().clip = audioClip;
		go.GetComponent<AudioSource> ().loop = false;
		go.GetComponent<AudioSource> ().spatialBlend = 1.0f;	// 0 ... Play 2d, 1 ... 3d sound
		go.transform.position = pos;
		go.GetComponent<AudioSource> ().Play ();
		StartCoroutine (this.Remove3DSoundObject (go, audioClip.length + 1.0f));
	}

	IEnumerator Remove3DSoundObject(GameObject go, float delay) 
	{
		yield return new WaitForSeconds(delay);
		Destroy (go);
	}

	/// <summary>
	/// An unknown key throws KeyNotFoundException; a source whose clip failed to load is logged,
	/// and null is returned.
	/// </summary>
	public AudioClip PlayAudioSource(string key) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
			NLOG.Nlog("AudioManager", "PlayAudioSource", key + " is null");
			return null;
		}
		audioSource.Play ();
		return audioSource.clip;
	}

	/// <summary>
	/// Uses the same lookup and null-clip guard as PlayAudioSource, as do the keyed Stop, query and
	/// Set calls below.
	/// </summary>
	public void PauseAudioSource(string key) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
			NLOG.Nlog("AudioManager", "PauseAudioSource", key + " is null");
			return;
		}
		audioSource.Pause ();
	}

    /// <summary>
    /// Stops all music first so that only the chosen track sounds, and resets pitch to 1, which
    /// undoes PauseBGM or a custom pitch.
    /// </summary>
    public void PlayBGM(BGMType type)
    {
        StopBGM();

        AudioSource audio = _bgmAudioSourceList[(int)type];
		audio.pitch = 1f;
		audio.volume = _bgmVolume;
		audio.mute = this.IsBgmMute();
		audio.Play();

        // Only this overload records the track; PlayBGM(int, float) leaves the recorded type
        // unchanged.
        _lastType = type;
    }
    BGMType _lastType;

    public BGMType GetLastBGMType()
    {
        return _lastType;
    }

    public void PlayBGM(int index, float pitch)
	{
        NLOG.Nlog("AudioManager", "PlayBGM", "index " + index+ " pitch : " + pitch);

        StopBGM();

		AudioSource audio = _bgmAudioSourceList[index];
		audio.pitch = pitch;
		audio.volume = _bgmVolume;
		audio.mute = this.IsBgmMute();
		audio.Play();
	}

    /// <summary>
    /// Unlike PlayBGM, this does not stop other music first. Starting the coroutine by name lets
    /// StopCoroutine("FadeInBgm") end it. An index outside the list throws before the null check
    /// runs.
    /// </summary>
    public AudioSource PlayBgmWithFadeIn(int index, float duration)
    {
        BgmFadeInfo info = new BgmFadeInfo();
        info._bgmIndex = index;
        info._duration = duration;

        if (_bgmAudioSourceList[index] != null)
        {
            StartCoroutine("FadeInBgm", info);
        }

        return _bgmAudioSourceList[index];
    }

    IEnumerator FadeInBgm(BgmFadeInfo info)
    {
        float currTime = 0.0f;
        AudioSource audioSrc = _bgmAudioSourceList[info._bgmIndex];
        audioSrc.volume = 0.0f;
        audioSrc.Play();
        audioSrc.mute = PlayerPrefs.GetInt("IsBgmMute", 0) == 1 ? true : false;

        // Volume ramps linearly from 0 to _bgmVolume: with a duration of 2 and _bgmVolume 0.8, a
        // frame at 1 second sets 0.4. A duration of 0 or less skips the loop.
        while (currTime < info._duration)
        {
            if (audioSrc != null)
            {
                audioSrc.volume = Mathf.Lerp(0.0f, _bgmVolume, currTime / info._duration);
            }
            currTime += Time.deltaTime;
            yield return null;
        }

        // The last frame stops short of the target, so the target is set exactly here; the null
        // checks let the fade end quietly if its source has been destroyed.
        if (audioSrc != null)
        {
            audioSrc.volume = _bgmVolume;
        }
    }

    /// <summary>
    /// Sets pitch to 0 rather than stopping, so GetPlayingBgmIndex can still report a track;
    /// ResumeBGM restores pitch 1, which drops any custom pitch.
    /// </summary>
    public void PauseBGM()
    {
        foreach (AudioSource audio in _bgmAudioSourceList)
        {
            audio.pitch = 0f;
        }
    }

    public void ResumeBGM()
    {
        foreach (AudioSource audio in _bgmAudioSourceList)
        {
            audio.pitch = 1f;
        }
    }

    public void StopBGM()
    {
        foreach (AudioSource audio in _bgmAudioSourceList)
        {
            audio.Stop();
        }
    }

    /// <summary>
    /// Returns the lowest index that is playing, or -1 when no source is playing or the list is
    /// empty.
    /// </summary>
    public int GetPlayingBgmIndex()
    {
        for (int i = 0; i < _bgmAudioSourceList.Count; i++)
        {
            if (_bgmAudioSourceList[i].isPlaying == true)
            {
                return i;
            }
        }

        return -1;
    }
	
	public void StopAudioSource(string key) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
            NLOG.Nlog("AudioManager", "StopAudioSource", key + " AudioClip is null");
			return;
		}
		audioSource.Stop ();
	}
	public bool GetIsAudioSourcePlaying (string key) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
            NLOG.Nlog("AudioManager", "GetIsAudioSourcePlaying", key + " AudioClip is null");
            return false;
		}
		return audioSource.isPlaying;
	}
	public void SetVolume(string key, float volume) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
            NLOG.Nlog("AudioManager", "SetVolume", key + " AudioClip is null");
            return;
		}
		audioSource.volume = volume;
	}
	public void SetPitch(string key, float pitch) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
            NLOG.Nlog("AudioManager", "SetPitch", key + " AudioClip is null");
            return;
		}
		audioSource.pitch = pitch;
	}
	public void SetLoop(string key, bool isLooping) {
		AudioSource audioSource = _audioSourceDictionary [key];
		if (audioSource.clip == null) {
            NLOG.Nlog("AudioManager", "SetLoop", key + " AudioClip is null");
            return;
		}
		audioSource.loop = isLooping;
	}
	public void SetListenerVolume (float volume) {
		AudioListener.volume = volume;
	}
	public void SetPauseListener(bool isPause) {
		AudioListener.pause = isPause;
	}
	public AudioSource GetAudioSource (string key) {
		return _audioSourceDictionary [key];
	}
	/// <summary>
	/// Only the dictionary entry is removed, and an absent key is ignored; afterwards the key can
	/// be added again.
	/// </summary>
	public void Remove3DAudioClip (string keyname) {
		if (_audioSourceDictionary.ContainsKey (keyname)) {
			_audioSourceDictionary.Remove (keyname);
		}
	}

	/// <summary>
	/// Clearing the static reference makes the next GetSharedInstance build a fresh manager with
	/// empty collections.
	/// </summary>
	void OnDestroy() {
		_audioManager = null;
	}
}
