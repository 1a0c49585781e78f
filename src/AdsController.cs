/*
 * Forwards show and hide calls to the AdsManager singleton, doing nothing when none exists.
 */
using UnityEngine;

public class AdsController : MonoBehaviour
{
    public void ShowBanner()
    {
        if(AdsManager.Instance != null)
        {
            AdsManager.Instance.ShowBanner();
        }
    }

    public void HideBanner()
    {
        if(AdsManager.Instance != null)
        {
            AdsManager.Instance.HideBanner();
        }

    }
}
