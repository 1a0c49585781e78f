// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds, GoogleMobileAds.Api): initialisation and a
// banner view that loads on the frame loop and tells the player when it is shown or hidden.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static string AppId { get; private set; }

        static MobileAds()
        {
            Engine.OnReset(BannerView.Reset);
        }

        public static void Initialize(string appId)
        {
            AppId = appId;
            Debug.Log("Mobile Ads: initialised" + (string.IsNullOrEmpty(appId) ? " without an app id" : " for " + appId));
        }

        internal static void Reset() => AppId = null;
    }

    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }

    public sealed class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize MediumRectangle = new AdSize(300, 250);
        public static readonly AdSize SmartBanner = new AdSize(-1, -2);

        public int Width { get; }
        public int Height { get; }

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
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
    /// A banner made before the last Engine.Reset does nothing.
    /// </summary>
    public sealed class BannerView
    {
        private static BannerView last;
        private static int generation;

        private readonly int born;
        private bool loaded, loading, hidden, destroyed, showing;

        public string AdUnitId { get; }
        public AdSize Size { get; }
        public AdPosition Position { get; }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdFailedToLoad;

        static BannerView()
        {
            Engine.OnReset(Reset);
        }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            AdUnitId = adUnitId;
            Size = adSize;
            Position = position;
            born = generation;
            last = this;
        }

        /// <summary>Whether the banner made last is on screen.</summary>
        public static bool Visible => last != null && last.showing;

        public void LoadAd(AdRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (destroyed || born != generation || loading) return;
            loading = true;
            Engine.Post(() =>
            {
                loading = false;
                if (destroyed || born != generation) return;
                if (string.IsNullOrEmpty(AdUnitId))
                {
                    Debug.Log("Mobile Ads: banner failed to load: no ad unit id");
                    OnAdFailedToLoad?.Invoke(this, EventArgs.Empty);
                    return;
                }
                loaded = true;
                Debug.Log("Mobile Ads: banner loaded (unit " + AdUnitId + ")");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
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
            Engine.Show(now ? "ad banner shown (unit " + AdUnitId + ")" : "ad banner hidden");
        }

        internal static void Reset()
        {
            generation++;
            last = null;
            MobileAds.Reset();
        }
    }
}

namespace GoogleMobileAds
{
    /// <summary>The game imports this namespace as well as GoogleMobileAds.Api; everything it uses is in the latter.</summary>
    internal static class NamespaceMarker { }
}
