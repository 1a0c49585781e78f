/*
 * Keeps one bottom banner ad for the whole app. The first instance survives scene loads and
 * requests the banner, and later copies destroy themselves. Show and hide then act on that single
 * banner.
 */
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class AdsManager : MonoBehaviour
{
    public static AdsManager Instance;

    private BannerView bannerView;
    public string adUnitId;
    void Awake()
    {
        // Only the first instance requests a banner, so reloading a scene does not create a second
        // one.
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
            RequestBanner();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void RequestBanner()
    {
        // Create a banner at the bottom of the screen.
        bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();

        bannerView.LoadAd(request);
    }

    /// <summary>
    /// Does nothing to the ad when no banner exists, but logs either way.
    /// </summary>
    public void ShowBanner()
    {
        if(bannerView != null)
        {
            bannerView.Show();
        }
        Debug.Log("Show ads");
    }

    public void HideBanner()
    {
        if(bannerView != null)
        {
            bannerView.Hide();
        }
        Debug.Log("Hide ads");
    }

    public void DestroyAdsBanner()
    {
        bannerView.Destroy();
    }
}
