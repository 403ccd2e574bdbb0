/*
 * Builds a horizontally paged stage map at startup and keeps the scroll content snapped to the
 * page nearest a center marker. Awake loads alternating map prefabs from Resources, places them
 * one page width apart under the scroll content, and renames and numbers each page's stage
 * buttons. Each frame, Update finds the closest page and, unless StartDrag has been called without
 * a later EndDrag, eases the content toward that page's offset. OnGUI draws a smoothed frame time
 * and frame rate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestCode : MonoBehaviour
{
    /// <summary>
    /// Page spacing in anchored units, 750, so page i sits at x = 750 * i.
    /// </summary>
    int _stageMapDistance = 7500 / 10;

    float fpsDeltaTime = 0.0f;

    List<GameObject> _mapObjectList;
    float[] _distance;
    float[] _leftDistance;
    float[] _rightDistance;

    bool _isDragging = false;

    int _minStageMapNum = 0;

    RectTransform _stageScrollRectTransform;
    RectTransform _centerRectTransform;

    void Awake()
    {
        Application.targetFrameRate = 60;

        GameObject stageContent = transform.Find("Panel/Scroll View/Viewport/Content").gameObject;
        _stageScrollRectTransform = transform.Find("Panel/Scroll View/Viewport/Content").GetComponent<RectTransform>();
        _centerRectTransform = transform.Find("Panel/Scroll View/CenterToCompare").GetComponent<RectTransform>();
        _mapObjectList = new List<GameObject>();

        for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT; ++i)
        {
            // Pages alternate prefabs: even indices use MAP_TYPE_A, odd ones MAP_TYPE_B.
            string mapTypeString = i % 2 == 0 ? Constants.MAP_TYPE_A : Constants.MAP_TYPE_B;
            int distance = _stageMapDistance * i;
            GameObject mapObj = Instantiate(Resources.Load(mapTypeString)) as GameObject;
            mapObj.transform.SetParent(stageContent.transform);
            mapObj.transform.localScale = Vector3.one;
            mapObj.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(distance, 0, 0);
            mapObj.name = "Map_" + (i + 1);
            _mapObjectList.Add(mapObj);
        }

        for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT; ++i)
        {
            for (int j = 0; j < Constants.MAX_STAGE_COUNT; ++j)
            {
                string stageObject = "STAGEITEM" + (j + 1);
                Button stageButton = _mapObjectList[i].transform.Find(stageObject).GetComponent<Button>();
                // Stage numbers run on across pages; with 10 stages per page, page index 1, button
                // 3 gives 1 * 10 + 3 = 13.
                int stageNum = i * Constants.MAX_STAGE_COUNT + (j + 1);
                stageButton.name = "Stage_" + stageNum;
                stageButton.onClick.AddListener(delegate
                {
                });

                stageButton.transform.Find("Locked/Text").GetComponent<Text>().text = stageNum.ToString();
            }
        }

        // Allocated once here because Update writes one entry per page into it every frame.
        _distance = new float[_mapObjectList.Count];
    }

    void Update()
    {
        for (int i = 0; i < _mapObjectList.Count; i++)
        {
            _distance[i] = Mathf.Abs(_centerRectTransform.transform.position.x - (_mapObjectList[i].transform.position.x + 3.748126f));
        }

        float minDistance = Mathf.Min(_distance);
        for (int i = 0; i < _mapObjectList.Count; ++i)
        {
            // An exact comparison works because minDistance was taken from this same array; on a
            // tie the lowest page index wins.
            if (minDistance == _distance[i])
            {
                _minStageMapNum = i;
                break;
            }
        }

        if (_isDragging == false)
        {
            // The content moves left to show later pages, so page index 2 targets x = -1500.
            LerpToStageMap(_minStageMapNum * -_stageMapDistance);
        }

        // Moving average with weight 0.01, so the readout drifts toward the current frame time
        // instead of jumping each frame.
        fpsDeltaTime += (Time.deltaTime - fpsDeltaTime) * 0.01f;
    }

    void LerpToStageMap(int position)
    {
        // Covers deltaTime * 10 of the remaining gap per frame, about a sixth at 60 fps, so the
        // content slows as it nears the target.
        float newX = Mathf.Lerp(_stageScrollRectTransform.anchoredPosition.x, position, Time.deltaTime * 10f);
        Vector2 newPosition = new Vector2(newX, _stageScrollRectTransform.anchoredPosition.y);
        _stageScrollRectTransform.anchoredPosition = newPosition;
    }

    public void StartDrag()
    {
        _isDragging = true;
    }

    public void EndDrag()
    {
        _isDragging = false;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
        GUIStyle style = new GUIStyle();
        // Height and font size are 2% of screen height in integer math, e.g. 1080 * 2 / 100 = 21
        // pixels.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(0.94f, 0.33f, 0.33f, 1.0f);
        float msec = fpsDeltaTime * 1000.0f;
        float fps = 1.0f / fpsDeltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
