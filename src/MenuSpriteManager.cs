/*
 * Lazily creates one sprite holder from a Resources prefab and hands it out to callers. Its public
 * sprite and object arrays are never assigned here, so callers read whatever the prefab carries.
 */
using UnityEngine;

public class MenuSpriteManager : MonoBehaviour
{
    private static MenuSpriteManager _sharedInstance;

    public Sprite[] MissionSprite;
    public Sprite[] StageSprite;
    public Sprite[] SettingSprite;
    public Sprite[] CharacterSprite;
    public Sprite[] CharacterSpriteBig;
    public Sprite[] FluidNekoSprite;
    public Sprite[] ItemSpriteSuperSamll;
    public Sprite[] ItemSpriteSamll;
    public Sprite[] ItemSpriteBig;

    public GameObject[] FluidAnimationDefaultNekoObject;
    public GameObject[] FluidAnimationNekoObject;

    public static MenuSpriteManager GetSharedInstance()
    {
        // Unity's null check is also true once the object has been destroyed, so a fresh copy is
        // loaded in that case too.
        if (_sharedInstance == null)
        {
            GameObject obj =
                Instantiate(Resources.Load(Constants.SPRITE_MANAGER_PATH)) as GameObject;
            obj.name = "MenuSpriteManager";
            _sharedInstance = obj.GetComponent<MenuSpriteManager>();
        }

        return _sharedInstance;
    }
}
