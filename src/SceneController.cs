/*
 * Exposes the last awakened instance statically and loads a scene by name or build index,
 * replacing the scenes already open.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneController : MonoBehaviour
{
    public static SceneController Instance;

    private void Awake()
    {
        Instance = this;
    }

     public void ChangeScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    } 

     public void ChangeScene(int sceneId)
    {
        SceneManager.LoadScene(sceneId);
    }
}
