/*
 * Gives game code one persistent entry point for playing music and effects by enum, built from a
 * prefab whose lists hold the clips. GetSharedInstance instantiates that prefab once. Its Awake
 * hands every music clip to AudioManager, and the other methods forward to AudioManager.
 */
using UnityEngine;
using System.Collections.Generic;


public class AudioPlayManager : MonoBehaviour 
{
    private static AudioPlayManager _instance = null;

    public List<AudioClip> BGMList;
    public List<AudioClip> _sfxList;

    public static AudioPlayManager GetSharedInstance()
    {
        if (_instance == null)
        {
            // Awake runs inside Instantiate, so the music is registered before _instance is set.
            GameObject managerObject = Instantiate(Resources.Load(Constants.AUDIO_PLAY_MANAGER_PATH)) as GameObject;
            managerObject.name = "AudioPlayManager";
            _instance = managerObject.GetComponent<AudioPlayManager>();
            DontDestroyOnLoad(managerObject);
        }
        return _instance;
    }

    /// <summary>
    /// Registers the clips in order, so BGMList must follow BGMType: PlayBGM(BGMType.GAME) plays
    /// BGMList[1]. All music is set to loop.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < this.BGMList.Count; i++)
        {
            AudioManager.GetSharedInstance().AddBgmAudioClip(this.BGMList[i], true);
        }

    }

    public void BGMMute(bool mute = true)
    {
        AudioManager.GetSharedInstance().SetBgmMute(mute);

    }

	/// <summary>
	/// When play is false, all music stops no matter which type is passed.
	/// </summary>
	public void PlayBGM(BGMType type, bool play = true)
    {
        if (play)
        {
            AudioManager.GetSharedInstance().PlayBGM(type);
        }
        else
        {
            AudioManager.GetSharedInstance().StopBGM();
        }
    }

    public BGMType GetLastBGMType()
    {
        return AudioManager.GetSharedInstance().GetLastBGMType();
    }

    public void SFXMute(bool mute = true)
    {
        AudioManager.GetSharedInstance().SetSfxMute(mute);
    }

    public void PlaySFX(SFXType type)
    {
        // Effects are picked from _sfxList by (int)type and play through the listener, so SFXMute
        // silences them.
        AudioManager.GetSharedInstance().PlaySimpleSound(this._sfxList[(int)type], 1f, false);
    }
}
