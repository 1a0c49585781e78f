/*
 * Initializes the Google Mobile Ads SDK with the configured appId on Awake.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class AdsInitializer : MonoBehaviour
{
    public string appId;

    void Awake()
    {
        MobileAds.Initialize(appId);
    }
}
