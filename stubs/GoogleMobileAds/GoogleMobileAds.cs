// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds, GoogleMobileAds.Api): initialisation and a
// banner view that loads on the frame loop and tells the player when it is shown or hidden.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            Debug.Log("Mobile Ads: initialised" + (string.IsNullOrEmpty(appId) ? " without an app id" : " for " + appId));
        }
    }

    public enum AdPosition
    {
        Top,
        Bottom
    }

    public sealed class AdSize
    {
        public static readonly AdSize Banner = new AdSize();

        private AdSize() { }
    }

    public sealed class AdRequest
    {
        private AdRequest() { }

        public sealed class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    /// <summary>
    /// Shown once loaded unless hidden; Show and Hide only change what the player sees once it has loaded.
    /// A banner with no ad unit id never loads. A banner made before the last Engine.Reset does nothing.
    /// </summary>
    public sealed class BannerView
    {
        private static BannerView last;
        private static int generation;

        private readonly int born;
        private readonly string adUnitId;
        private bool loaded, loading, hidden, destroyed, showing;

        static BannerView()
        {
            Engine.OnReset(() =>
            {
                generation++;
                last = null;
            });
        }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
            born = generation;
            last = this;
        }

        /// <summary>Whether the banner made last is on screen.</summary>
        public static bool Visible => last != null && last.showing;

        public void LoadAd(AdRequest request)
        {
            if (destroyed || born != generation || loading) return;
            loading = true;
            Engine.Post(() =>
            {
                loading = false;
                if (destroyed || born != generation || string.IsNullOrEmpty(adUnitId)) return;
                loaded = true;
                Debug.Log("Mobile Ads: banner loaded (unit " + adUnitId + ")");
                Refresh();
            });
        }

        public void Show()
        {
            hidden = false;
            Refresh();
        }

        public void Hide()
        {
            hidden = true;
            Refresh();
        }

        public void Destroy()
        {
            destroyed = true;
            Refresh();
        }

        private void Refresh()
        {
            bool now = loaded && !hidden && !destroyed && born == generation;
            if (now == showing) return;
            showing = now;
            Engine.Show(now ? "ad banner shown (unit " + adUnitId + ")" : "ad banner hidden");
        }
    }
}

namespace GoogleMobileAds
{
    /// <summary>The game imports this namespace as well as GoogleMobileAds.Api; everything it uses is in the latter.</summary>
    internal static class NamespaceMarker { }
}
