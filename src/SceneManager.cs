/// <summary>
/// Loads the game's scenes by SceneType. Each SceneType value is the scene's build index.
/// Files that also import UnityEngine.SceneManagement still get this class for the bare name,
/// since a type of the global namespace is found before imported ones.
/// </summary>
public class SceneManager
{
    private static SceneManager _instance = null;

    public static SceneManager Get
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SceneManager();
            }
            return _instance;
        }
    }

    public void LoadScene(SceneType type)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene((int)type);
    }
}
