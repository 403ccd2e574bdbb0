/// <summary>
/// Names each scene; SCENE_LOGO, at value zero, is the default.
/// </summary>
public enum SceneType
{
    SCENE_LOGO,
    SCENE_ANIMATION,
    SCENE_TITLE,
    SCENE_MENU,
    SCENE_GAME,
    SCENE_LOADING,
    SCENE_MAPTOOL,
}
