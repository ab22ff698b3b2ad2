using UnityEngine;
using System.Collections;

/// <summary>
/// AssetBundle テスト用スクリプト
/// </summary>
public class CachingLoadExample : MonoBehaviour
{
		// Use this for initialization
		IEnumerator Start ()
		{
				//強制的にキャッシュを削除する場合
				Caching.CleanCache ();

				// The cache is cleared at start, so every run downloads again.
				string url = "https://assets.example/testCube.unity3d.android.unity3d";
				Debug.Log ("CachingLoadExample開始 url:" + url);
				// Both coroutines load the same URL and version, one after the other, because the
				// engine refuses a bundle that is still loaded. They look for different asset names.
				yield return StartCoroutine (DownloadAndCache ("TestSphere", url, 1)); //バージョンを変えないでURLを生成し続けるとエラーになる
				StartCoroutine (DownloadAndCache ("TestCube", url, 1)); //バージョンを変えないでURLを生成し続けるとエラーになる
		}

		public IEnumerator DownloadAndCache (string assetName, string url, int version = 1)
		{
				//Cachingで使えるかのチェック
				while (!Caching.ready) {
						yield return null;
				}
				// The bundle is cached by the URL and version pair. A different version forces a
				// new download.
				using (WWW www = WWW.LoadFromCacheOrDownload (url, version)) {
						yield return www;

						if (www.error != null) {
								Debug.Log ("WWWダウンロードに問題あり エラー内容:" + www.error);
						} else {
								//ダウンロードできたAssetBundle
								AssetBundle bundle = www.assetBundle;

								// mainAssetの場合は、ここでassetNameに空文字入れると取り出せます。
								if (assetName == string.Empty) {
										// An empty asset name takes the bundle's main asset
										// instead of a named one.
										Instantiate (bundle.mainAsset);
										Debug.Log ("AssetBundleのAssetをmainAsset形式で取得 name:" + bundle.mainAsset.name);
										// 名前が一致するAssetがあるかの確認
								} else if (bundle.Contains (assetName)) {
										GameObject asset = Instantiate (bundle.Load (assetName)) as GameObject;
										asset.name = assetName;
										Debug.Log ("AssetBundleのAssetを取得 name:" + assetName);
								} else {
										Debug.Log ("AssetBundleに該当のAssetがありません name:" + assetName);
								}
								//ロード終わったら、アンロードしておく
								bundle.Unload (false);
						}
				}
				Debug.Log (Caching.IsVersionCached (url, version)); // Caching.IsVersionCachedはバージョンが異なればfalseを返す
				Debug.Log ("DownloadAndCache end");
		}
}
