/*
 * Opens a fixed store listing address through Application.OpenURL.
 */
using UnityEngine;

public class UpdateGame : MonoBehaviour
{
    public void OpenGooglePlay()
    {
        Application.OpenURL("market://details?id=com.selriTia.GhostKingChess");
    }
}
