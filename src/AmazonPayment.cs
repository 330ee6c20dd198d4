/*
 * A lazily created singleton that shows a payment page in a UniWebView placed on a GameObject
 * named "WebView". While the view is up, the background music is faded out and the NGUI camera is
 * disabled. Three paths undo this: the view's own close request, a completed load whose URL
 * contains "/amazon_done", and an offline load error. The view is only shown after a page loads
 * successfully.
 */
using UnityEngine;
using System.Collections;
using System;

public class AmazonPayment
{
	private static AmazonPayment mSingleton;

	private UniWebView mWebView;
	private bool mInternetConnection;
	private string mCurrentUrl;

	public static AmazonPayment GetInstance ()
	{
		if (mSingleton == null)
		{
			mSingleton = new AmazonPayment ();
		}
		return mSingleton;
	}

	/// <summary>
	/// Being an iterator, this must run as a coroutine; it reports through the callback whether the
	/// request finished without error.
	/// </summary>
	IEnumerator checkInternetConnection (Action<bool> action)
	{
		WWW www = new WWW ("http://google.com");
		yield return www;
		if (www.error != null)
		{
			action.Invoke (false);
		}
		else
		{
			action.Invoke (true);
		}
	}

	public void ShowAmazonPayments()
	{
		var webview = CreateWebView();
		webview.SetBackgroundColor(Color.black);
		webview.url = "https://www.game-store.example/mobile/amazon.php";
		webview.Load();

		//Fadeout BG
		BackgroundMusic.GetInstance().fadeout(2f);

		//Disable nGUI
		Utils.GetNGUICamera ().enabled = false;
	}

	private UniWebView CreateWebView ()
	{
		GameObject uniwebobj = GameObject.Find ("WebView");
		if (uniwebobj == null)
		{
			uniwebobj = new GameObject ("WebView");
		}
		
		if (mWebView != null) 
		{
			// Any earlier web view component is destroyed before a new one is added, so only one
			// set of handlers is active.
			GameObject.Destroy (mWebView);
		}
		mWebView = uniwebobj.AddComponent<UniWebView> ();
		mWebView.OnLoadBegin += OnWebViewLoad;
		mWebView.OnLoadComplete += OnWebViewLoadComplete;
		mWebView.OnWebViewShouldClose += OnWebViewClose;
		mWebView.toolBarShow = true;
		
		return mWebView;
	}

	private bool OnWebViewClose (UniWebView webView)
	{
		//Fadein BG
		BackgroundMusic.GetInstance().fadein(2f);

		//Enable nGUI
		Utils.GetNGUICamera ().enabled = true;
		// Returning true lets the view close.
		return true;
	}


	private void OnWebViewLoad (UniWebView webView, string loadingUrl)
	{
	}
	
	private void OnWebViewLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
		if (webView.currentUrl.Contains ("/amazon_done"))
		{
			CloseWebView ();
		}

		//Check for errors
		if (success == false)
		{
			//unable to load
			if (errorMessage.Contains ("offline"))
			{
				//internet connection error message
				CloseWebView ();
				UIManager.GetInstance().ShowMessageDialogueWindow ("Error", "Please check internet connection and try again.", true, null);
			}
			else
			{
			}
		}
		else 
		{
			//display the loaded url
			webView.Show();

			//save original url
			if (mCurrentUrl == null)
			{
				// Keeps the first successfully loaded URL; CloseWebView resets it.
				mCurrentUrl = webView.currentUrl;
			}
		}
	}

	public void CloseWebView()
	{
		//Destroy webview and resume normal UI
		if (mWebView != null) 
		{
			//Hide and destroy webview
			mWebView.Hide();
			// Clearing the field makes a second CloseWebView call do nothing.
			GameObject.Destroy (mWebView);
			mWebView = null;
			mCurrentUrl = null;

			//Fadein BG
			BackgroundMusic.GetInstance().fadein(2f);

			//Enable nGUI
			Utils.GetNGUICamera ().enabled = true;
		}
	}
}
