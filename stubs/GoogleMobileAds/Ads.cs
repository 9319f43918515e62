// Plain stand-in for Google Mobile Ads: no ads are fetched. A load raises OnAdLoaded on a later
// frame; Show raises OnAdOpening, then OnAdClosed on the frame after.
using System;
using System.Collections;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		public static void Initialize(string appId) { Debug.Log("MobileAds initialized: " + appId); }
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);
		readonly int width, height;

		AdSize(int width, int height) { this.width = width; this.height = height; }

		public override string ToString() { return width + "x" + height; }
	}

	public enum AdPosition { Bottom }

	public class InterstitialAd
	{
		class Host : MonoBehaviour { }
		static Host host;
		bool loaded;

		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		/// <summary>
		/// Ignores the ad unit id. OnAdFailedToLoad and OnAdLeavingApplication are never raised
		/// here, though the real plugin raises them on a failed load or on a click that leaves the
		/// app.
		/// </summary>
		public InterstitialAd(string adUnitId) { }

		internal static void Later(Action action)
		{
			if (!host) host = new GameObject("MobileAds").AddComponent<Host>();
			host.StartCoroutine(Frame(action));
		}

		static IEnumerator Frame(Action action)
		{
			yield return null;
			action();
		}

		internal void Raise(EventHandler<EventArgs> handler) { if (handler != null) handler(this, EventArgs.Empty); }

		public void LoadAd(AdRequest request) { Later(() => { loaded = true; Raise(OnAdLoaded); }); }

		public bool IsLoaded() { return loaded; }

		public void Show()
		{
			if (!loaded) return;
			loaded = false;
			Later(() => { Raise(OnAdOpening); Later(() => Raise(OnAdClosed)); });
		}
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		readonly AdSize size;
		readonly AdPosition position;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { size = adSize; this.position = position; }

		public void LoadAd(AdRequest request) { InterstitialAd.Later(() => { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }); }

		/// <summary>
		/// Only logs; the real banner view draws the ad.
		/// </summary>
		public void Show() { Debug.Log("Banner " + size + " shown at the " + position.ToString().ToLower()); }
	}
}
