// Plain stand-ins for the ad, analytics, notification, sharing, test and billing plug-ins: each
// logs what it is asked. The billing stand-in never takes a payment.
using System.Collections.Generic;
using UnityEngine;

public class AdMobManager : MonoBehaviour
{
	public void HideBanner() { Debug.Log("AdMob HideBanner"); }
	public void ShowBanner() { Debug.Log("AdMob ShowBanner"); }
}

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return instance;
		}
	}
}

namespace Analytics
{
	public class GoogleAnalytics : MonoBehaviour
	{
		public static GoogleAnalytics instance;
		void Awake() { instance = this; }
		public void LogScreen(string title) { Debug.Log("GoogleAnalytics LogScreen " + title); }
	}

	public class Flurry : MonoSingleton<Flurry>
	{
		/// <summary>
		/// Only the Android key is logged; the iOS key is ignored and no session is started.
		/// </summary>
		public void StartSession(string iosApiKey, string androidApiKey) { Debug.Log("Flurry StartSession " + androidApiKey); }
		public void LogUserID(string userId) { Debug.Log("Flurry LogUserID " + userId); }
		public void LogEvent(string eventName, Dictionary<string, string> parameters) { Debug.Log("Flurry LogEvent " + eventName); }
	}
}

namespace UTNotifications
{
	public class Manager
	{
		public static Manager Instance { get; } = new Manager();
		public void SetBadge(int badgeNumber) { Debug.Log("UTNotifications SetBadge " + badgeNumber); }
	}
}

namespace NendUnityPlugin.AD
{
	public class NendAdBanner : MonoBehaviour
	{
		public void Show() { Debug.Log("NendAdBanner Show"); }
		public void Resume() { Debug.Log("NendAdBanner Resume"); }
	}
}

public static class SocialConnector
{
	public enum ServiceType { Twitter, Facebook, Line }

	public static void PostMessage(ServiceType type, string text, string url, string imagePath)
	{
		Debug.Log("SocialConnector PostMessage " + type + " text:" + text + " url:" + url + " image:" + imagePath);
	}
}

public static class IntegrationTest
{
	public static void Pass(GameObject go) { Debug.Log("IntegrationTest Pass " + go.name); }
}

public static class GoogleIAB
{
	public static void purchaseProduct(string sku) { Debug.Log("GoogleIAB purchaseProduct " + sku + ": not paid"); }
}
