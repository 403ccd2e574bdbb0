/*
 * Switches UI objects once a native ad is ready: SetOnUI activates every object in _enableObj,
 * then deactivates every object in _disableObj, so an object listed in both ends up inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;
using AudienceNetwork;

public class AudienceNetworkAdViewController : MonoBehaviour 
{
    public Text _titleText;
    public Image _iconImage;
    public Text _callToActionText;
    public Button _callToActionButton;
    public AdChoices _adChoices;
    
    public GameObject[] _enableObj;
    public GameObject[] _disableObj;

    public void SetOnUI()
    {
        for( int i = 0 ; i < _enableObj.Length ; ++i )
        {
            _enableObj[i].SetActive(true);
        }

        for( int i = 0 ; i < _disableObj.Length ; ++i )
        {
            _disableObj[i].SetActive(false);
        }
        
    }
}
