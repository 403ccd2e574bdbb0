/*
 * Drives the map editor's panel. Start fills the input fields with default values, makes the
 * mission toggles act as a single choice, and wires the reset button. In the macOS editor it also
 * wires a button that gathers mission data from every stored map. Other code reads and writes the
 * fields through Get/Set pairs and attaches its own handlers for scrolling, load, save and play;
 * these handlers receive the stage index typed in at click time. Text that does not parse as an
 * integer reads as 0.
 */
using UnityEngine;
using UnityEngine.UI;
using MinimalJson;

public class MaptoolUIController : MonoBehaviour
{
    public Button _palletScrollUpButton;
    public Button _palletScrollDownButton;

    public Button _mapScrollUpButton;
    public Button _mapScrollDownButton;

    public Button _seedScrollUpButton;
    public Button _seedScrollDownButton;

    public InputField _stageIndexInput;
    public Button _loadButton;
    public Button _saveButton;
    public Button _resetButton;
    public Button _playButton;
    public Button _saveMissionButton;

    public Text _systemLog;

    /// <summary>
    /// Array positions match MISSION_TYPE values, since SetMission and the QUESTION_BOX check cast
    /// between them.
    /// </summary>
    public Toggle[] _missionToggles;
    
    public InputField[] _missionCount;
    public InputField[] _randomRatio;
    public InputField[] _mapRandomRatio;
    /// <summary>
    /// Two star-score thresholds; Start and the accessors always use exactly two entries.
    /// </summary>
    public InputField[] _startScore = new InputField[2];
    public InputField _playCount;
    
    private int _toggleSelect;

    void Start()
    {
        for (int i = 0; i < _missionToggles.Length; ++i)
        {
            AddToggleListener(_missionToggles[i], i);
        }

        for (int i = 0; i < _missionCount.Length; ++i)
        {
            _missionCount[i].text = "0";
        }

        for (int i = 0; i < _randomRatio.Length; ++i)
        {
            _randomRatio[i].text = "1";
        }

        for (int i = 0; i < _mapRandomRatio.Length; ++i)
        {
            _mapRandomRatio[i].text = "1";
        }

        _playCount.text = "10";

        _resetButton.onClick.AddListener(() =>
        {
            // Reloads the active scene by build index, discarding all unsaved edits.
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        });

        for(int i = 0; i < 2; ++i)
        {
            // Default thresholds are (i + 1) * 200: 200 in the first field, 400 in the second.
            _startScore[i].text = ((i + 1) * 200).ToString();
        }

        if( Application.platform == RuntimePlatform.OSXEditor )
        {
            _saveMissionButton.gameObject.SetActive(true);
            _saveMissionButton.onClick.AddListener(() => 
            {
                JsonArray missions = new JsonArray();

                // Map/{0:0000} pads the index to four digits, so i = 7 loads "Map/0007"; indices 1
                // to 999 are tried and missing maps are skipped.
                for( int i = 1; i < 1000; ++i )
                {
                    TextAsset text = Resources.Load(string.Format("Map/{0:0000}", i) ) as TextAsset;

                    if( text == null )
                        continue;

                    JsonObject stageDes = JsonObject.readFrom( text.text );


                    JsonObject json = new JsonObject();
                    // Keeps four values per stage: stageIndex, shotCount, and the mission object's
                    // missionType and missionCounts.
                    json.add("stageIndex", stageDes.get("stageIndex").asInt() );
                    json.add("shotCount", stageDes.get("shotCount").asInt() );

                    json.add("missionType", stageDes.get("mission").asObject().get("missionType").asInt() );
                    json.add("missionCounts", stageDes.get("mission").asObject().get("missionCounts").asArray() );

                    missions.add(json);
                }

                // The collected array is written as one JSON text under the name "mission".
                MapIOManager.GetSharedInstance().SaveLocal( "mission", missions.ToString() );
            });
        }
    }

    public int[] GetStarScore()
    {
        int[] values = new int[2];
        for(int i = 0; i < 2; ++i)
        {
            // A field that fails to parse leaves its entry at 0, since TryParse writes 0 on
            // failure.
            int.TryParse(_startScore[i].text, out values[i]);
        }
        return values;
    }
    /// <summary>
    /// starScore needs at least two entries; only the first two are used.
    /// </summary>
    public void SetStarScore(int[] starScore)
    {
        for(int i = 0; i < 2; ++i)
        {
            _startScore[i].text = starScore[i].ToString();
        }
    }

    public int GetPlayCount()
    {
        int value = 0;
        int.TryParse(_playCount.text, out value);

        return value;
    }

    public int[] GetRandomRatio()
    {
        int[] value = new int[_randomRatio.Length];
        for( int i = 0; i < value.Length; ++i )
        {
            value[i] = 0;
            int.TryParse(_randomRatio[i].text, out value[i] );
        }

        return value;
    }

    public int[] GetMapRandomRatio()
    {
        int[] value = new int[_mapRandomRatio.Length];
        for( int i = 0; i < value.Length; ++i )
        {
            value[i] = 0;
            int.TryParse(_mapRandomRatio[i].text, out value[i] );
        }

        return value;
    }
    public void SetPlayCount(int count)
    {
        _playCount.text = count.ToString();
    }

    /// <summary>
    /// Writes one field per array entry; an array longer than _randomRatio throws
    /// IndexOutOfRangeException, and a shorter one leaves the remaining fields unchanged.
    /// </summary>
    public void SetRandomRatio(int[] ratio)
    {
        for( int i = 0; i < ratio.Length; ++i )
        {
            _randomRatio[i].text = ratio[i].ToString();
        }
    }
    public void SetMapRandomRatio(int[] ratio)
    {
        for( int i = 0; i < ratio.Length; ++i )
        {
            _mapRandomRatio[i].text = ratio[i].ToString();
        }
    }

    public string[] GetMissionCounts()
    {
        string[] value = new string[_missionCount.Length];
        for( int i = 0; i < value.Length; ++i )
        {
            value[i] = _missionCount[i].text;
        }

        return value;
    }

    public void SetMissionCounts(int[] counts)
    {
        for( int i = 0; i < counts.Length; ++i )
        {
            _missionCount[i].text = counts[i].ToString();
        }
    }

    public void SetMission(MISSION_TYPE index)
    {
        // Turning the toggle on runs its listener, which updates _toggleSelect and turns the
        // others off.
        _missionToggles[(int)index].isOn = true;
    }

    public int GetSelectedMissionIndex()
    {
        return _toggleSelect;
    }

    private void AddToggleListener(Toggle toggle, int index )
    {
        // Turning one toggle on turns the others off; each of those fires this listener with off,
        // finds the new toggle on, and returns.
        toggle.onValueChanged.AddListener((bool on) =>
        {
            if (on)
            {
                _toggleSelect = index;
                for(int i = 0; i < _missionToggles.Length; ++i )
                {
                    if( i != index )
                    _missionToggles[i].isOn = false;
                }

                // Selecting the QUESTION_BOX mission (index 3) sets the last mission count field
                // to 1; any other selection resets it to 0.
                if( index == (int)MISSION_TYPE.QUESTION_BOX )
                {
                    _missionCount[_missionCount.Length-1].text = "1";
                }
                else
                {
                    _missionCount[_missionCount.Length-1].text = "0";
                }
            }
            else
            {
                // Turning off the only active toggle switches it back on, so one mission always
                // stays selected.
                bool noneOn = true;
                for( int i = 0; i < _missionToggles.Length; ++i )
                {
                    if( _missionToggles[i].isOn )
                    {
                        noneOn = false;
                        return;
                    }
                }

                if( noneOn )
                {
                    toggle.isOn = true;
                }
            }
        });
    }

    void OnToggle(int index)
    {
        
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Each call adds listeners rather than replacing them, so calling twice makes one click run
    /// the action twice; the other Set*Listener methods work the same way.
    /// </summary>
    public void SetPalletScrollListener( System.Action<bool> action )
    {
        _palletScrollUpButton.onClick.AddListener(() =>
        {
            action(true);
        });
        _palletScrollDownButton.onClick.AddListener(() =>
        {
            action(false);
        });
    }

    public void SetMapScrollListener( System.Action<bool> action )
    {
        _mapScrollUpButton.onClick.AddListener(() =>
        {
            action(true);
        });
        _mapScrollDownButton.onClick.AddListener(() =>
        {
            action(false);
        });
    }
    
    public void SetSeedScrollListener( System.Action<bool> action )
    {
        _seedScrollUpButton.onClick.AddListener(() =>
        {
            action(true);
        });
        _seedScrollDownButton.onClick.AddListener(() =>
        {
            action(false);
        });
    }

    public void SetLoadSaveListener(System.Action<int> load, System.Action<int> save)
    {
        _loadButton.onClick.AddListener(() =>
        {
            load(GetStageIndex());
        });

        _saveButton.onClick.AddListener(() =>
        {
            save(GetStageIndex());
        });
    }

    public void SetPlayListener(System.Action<int> play)
    {
        _playButton.onClick.AddListener(() =>
        {
            play(GetStageIndex());
        });   
    }

    public void DisableLoad()
    {
        _loadButton.gameObject.SetActive(false);
        // Disabling the InputField component keeps the field visible but stops editing, so save
        // and play keep using the stage index typed so far.
        _stageIndexInput.enabled = false;
    }

    private int GetStageIndex()
    {
        int index = 0;
        int.TryParse(_stageIndexInput.text, out index );

        return index;
    }

    public void SetSystemLog(string text)
    {
        _systemLog.text = text;

        // Starting at zero scale and tweening to full size over half a second makes each new
        // message pop in.
        _systemLog.GetComponent<RectTransform>().localScale = Vector3.zero;

        LeanTween.scale(_systemLog.GetComponent<RectTransform>(), Vector3.one, 0.5f);
    }
}
