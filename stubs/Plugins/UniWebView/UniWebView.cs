// Stand-in for the UniWebView plug-in: a web view component with no browser and no network.
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// A web view that loads what this machine has: a page given as an HTML string, or a local file
/// (a file: URL or a path). Any other address has no network to reach, so its load completes with
/// success false and an offline error, as the device reports with no connection. Loads complete
/// on the next frame, as the native view reports them. Nothing is drawn; shown/hidden is state.
/// There is no toolbar to tap, so nothing here asks OnWebViewShouldClose; the game closes the
/// view itself.
/// UniWebViewTransitionEdge, the enum it takes, is the game's, in src/UniWebView.cs.
/// </summary>
public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadBeginDelegate OnLoadBegin;
	public event LoadCompleteDelegate OnLoadComplete;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	private const string kBlankUrl = "about:blank";
	private const string kOfflineError = "The Internet connection appears to be offline.";

	public string url;
	public bool toolBarShow = false;

	private string mCurrentUrl = string.Empty;
	private Color mBackgroundColor = Color.white;
	private bool mShown;

	private bool mLoadPending;
	private string mPendingUrl;
	private string mPendingHtml;

	public string currentUrl
	{
		get { return mCurrentUrl; }
	}

	public void SetBackgroundColor(Color color)
	{
		mBackgroundColor = color;
	}

	/// <summary>
	/// Loads the address in url.
	/// </summary>
	public void Load()
	{
		mLoadPending = true;
		mPendingUrl = url;
		mPendingHtml = null;
	}

	/// <summary>
	/// Loads a page given as a string. Its address is baseUrl, or about:blank without one.
	/// </summary>
	public void LoadHTMLString(string htmlString, string baseUrl)
	{
		mLoadPending = true;
		mPendingUrl = string.IsNullOrEmpty(baseUrl) ? kBlankUrl : baseUrl;
		mPendingHtml = htmlString != null ? htmlString : string.Empty;
	}

	public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		mShown = true;
		if (finishAction != null)
		{
			finishAction();
		}
	}

	public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		mShown = false;
		if (finishAction != null)
		{
			finishAction();
		}
	}

	void Update()
	{
		if (mLoadPending)
		{
			mLoadPending = false;
			completeLoad(mPendingUrl, mPendingHtml);
		}
	}

	private void completeLoad(string loadingUrl, string html)
	{
		string address = loadingUrl != null ? loadingUrl : string.Empty;
		mCurrentUrl = address;
		if (OnLoadBegin != null)
		{
			OnLoadBegin(this, address);
		}

		bool success;
		string error;
		if (html != null)
		{
			success = true;
			error = string.Empty;
		}
		else
		{
			string localPath = localFilePath(address);
			if (localPath != null)
			{
				success = File.Exists(localPath);
				error = success ? string.Empty : "The requested file was not found: " + localPath;
			}
			else if (address == kBlankUrl)
			{
				success = true;
				error = string.Empty;
			}
			else
			{
				success = false;
				error = kOfflineError;
			}
		}

		Debug.Log("UniWebView: " + (success ? "loaded " : "could not load ") + address + (success ? string.Empty : " (" + error + ")"));
		if (OnLoadComplete != null)
		{
			OnLoadComplete(this, success, error);
		}
	}

	// A file: URL or a plain path names a local file; anything with another scheme does not.
	private static string localFilePath(string address)
	{
		if (address.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
		{
			Uri uri;
			if (Uri.TryCreate(address, UriKind.Absolute, out uri))
			{
				return uri.LocalPath;
			}
			return address.Substring("file:".Length);
		}
		if (address.Length > 0 && address.IndexOf("://", StringComparison.Ordinal) < 0 && address != kBlankUrl && Path.IsPathRooted(address))
		{
			return address;
		}
		return null;
	}
}
