/*
 * Shows a set of videos, each with play, share and download buttons, and plays a video either from
 * a local copy under the persistent data path or in an embedded web view. Start wires the buttons
 * with the VideoData as user data and marks videos whose file already exists. Update polls active
 * downloads, spinning the progress sprite while they run and writing the bytes to disk when they
 * succeed. Online playback first checks connectivity in a coroutine, then loads a full-screen
 * embed iframe into a UniWebView while music fades out and the UI camera is disabled until the
 * view closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class EpisodePlayer : MonoBehaviour
{
    /// <summary>
    /// Configured in the inspector; the hidden fields hold per-video runtime download state.
    /// </summary>
    [System.Serializable]
    public class VideoData
    {
        public string YoutubeVideoID;
        public GameObject ButtonGO;

        [HideInInspector]
        public WWW mDownloader;
        [HideInInspector]
        public UISprite mDownloadingSprite;
        [HideInInspector]
        public bool mDownloaded;
    }

    /// <summary>
    /// Ends in a slash; saved files are named by video ID plus ".mp4".
    /// </summary>
    private string mVideosPath;
    public VideoData[] VideoDatas;
    
    string mCurrentVideoUrl;
    UniWebView mWebView;
    bool mInternetConnection;

    void Start()
    {
        mVideosPath = Application.persistentDataPath + "/videos/";

        foreach (VideoData lVideoData in VideoDatas)
        {
            ButtonScript playButton = lVideoData.ButtonGO.GetComponent<ButtonScript>();
            playButton.MouseUpCallback = OnVideoClickCallback;
            playButton.UserData = lVideoData;

            // All three buttons of a video share the same VideoData, so the callbacks and Update
            // read and write one object.
            playButton = Utils.findChildRecurse(lVideoData.ButtonGO, "Share").GetComponent<ButtonScript>();
            playButton.MouseUpCallback = OnShareClickCallback;
            playButton.UserData = lVideoData;

            playButton = Utils.findChildRecurse(lVideoData.ButtonGO, "Download").GetComponent<ButtonScript>();
            playButton.MouseUpCallback = OnDownloadClickCallback;
            playButton.UserData = lVideoData;

            lVideoData.mDownloadingSprite = Utils.findChildRecurse(lVideoData.ButtonGO, "DownloadProgress").GetComponent<UISprite>();
            lVideoData.mDownloadingSprite.spriteName = "";
            // A file left by an earlier session marks the video as already downloaded.
            if (File.Exists(mVideosPath + lVideoData.YoutubeVideoID + ".mp4"))
            {
                lVideoData.mDownloaded = true;
                lVideoData.mDownloadingSprite.spriteName = "ui_yes";
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine: the callback fires only after the request finishes, frames later, and
    /// receives false when the request reported an error.
    /// </summary>
    IEnumerator checkInternetConnection(System.Action<bool> action)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
    }
    // Update is called once per frame
    void Update()
    {
        foreach (VideoData lVideoData in VideoDatas)
        {
            if (lVideoData.mDownloader != null)
            {
                // Downloads are polled here rather than awaited. On successful completion the bytes are saved
                // under the video ID and the spinner becomes a check mark.
                if (lVideoData.mDownloader.isDone)
                {
                    // On a failed download the downloader is cleared, which lets a later press
                    // retry, and the spinner is reset.
                    if (!string.IsNullOrEmpty(lVideoData.mDownloader.error))
                    {
                        lVideoData.mDownloader = null;
                        lVideoData.mDownloadingSprite.spriteName = "";
                        lVideoData.mDownloadingSprite.transform.localEulerAngles = Vector3.zero;
                        continue;
                    }
                    // The videos directory is created on the first successful save.
                    if (!Directory.Exists(mVideosPath))
                    {
                        Directory.CreateDirectory(mVideosPath);
                    }

                    File.WriteAllBytes(mVideosPath + lVideoData.YoutubeVideoID + ".mp4", lVideoData.mDownloader.bytes);
                    Debug.Log("saved to " + mVideosPath + lVideoData.YoutubeVideoID + ".mp4");
                    lVideoData.mDownloader = null;
                    lVideoData.mDownloadingSprite.spriteName = "ui_yes";
                    lVideoData.mDownloadingSprite.transform.localEulerAngles = Vector3.zero;
                    lVideoData.mDownloaded = true;
                }
                else
                {
                    // While a download is pending, the sprite spins at 270 degrees per second
                    // around z.
                    lVideoData.mDownloadingSprite.transform.localEulerAngles += new Vector3(0.0f, 0.0f, -270.0f)*Time.deltaTime;
                }
            }
        }
    }

    void OnVideoClickCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();
        // A local copy plays at once, without any connectivity check.
        if ((userData as VideoData).mDownloaded)
        {
            Handheld.PlayFullScreenMovie(mVideosPath + (userData as VideoData).YoutubeVideoID + ".mp4");
            return;
        }
        StartCoroutine(checkInternetConnection((bool isConnected) =>
        {
            if (isConnected)
            {
                VideoData data = userData as VideoData;
                // The flag is checked again because a download can finish while the connectivity
                // check is still pending.
                if (data.mDownloaded)
                {
                    Handheld.PlayFullScreenMovie(mVideosPath + data.YoutubeVideoID + ".mp4");
                }
                else
                {
                    PlayVideo(data.YoutubeVideoID);
                }
            }
            else
            {
                UIManager.GetInstance().ShowMessageDialogueWindow("No Network Connection", "Please check your internet connection and try again", true, null);
            }
        }));
    }

    void OnShareClickCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();
        ShareVideo((userData as VideoData).YoutubeVideoID);
    }

    void OnDownloadClickCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();
        VideoData lVideoData = userData as VideoData;
        // Presses on an already downloaded video are ignored; otherwise a download starts, and
        // Update watches it to completion.
        if (!lVideoData.mDownloaded)
        {
            lVideoData.mDownloader = new WWW("https://cdn.streamable.com/video/mp4/roex.mp4");
            lVideoData.mDownloadingSprite.spriteName = "save_ring";
        }
    }

	/// <summary>
	/// Loads a borderless iframe covering the whole view, with autoplay on and fullscreen, related
	/// videos and info turned off. Music fades out and the UI camera stays disabled until
	/// OnWebViewClose restores them.
	/// </summary>
	public void PlayVideo(string videoID) 
	{
        UniWebView lWebView = CreateWebView();

        lWebView.SetBackgroundColor(Color.black);
		string videoString = @"
                <iframe id=""ytplayer"" type=""text/html"" style=""border: 0; position:fixed; top:0; left:0; right:0; bottom:0; width:100%; height:100%"" 
                src=""https://www.youtube.com/embed/" + videoID + @"?autoplay=1&showinfo=0&rel=0&fs=0"" frameborder=""0""/>
                ";
		lWebView.LoadHTMLString(videoString, null);
		lWebView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        BackgroundMusic.GetInstance().fadeout(2.0f);
        Utils.GetNGUICamera().enabled = false;
	}

    /// <summary>
    /// Reuses or creates the "WebView" game object and replaces any earlier view component.
    /// Clearing mCurrentVideoUrl lets the next successful load record the embed page's URL.
    /// </summary>
    private UniWebView CreateWebView()
    {
        GameObject go = GameObject.Find("WebView");
        if (go == null)
        {
            go = new GameObject("WebView");
        }
        if (mWebView != null)
        {
            Destroy(mWebView);
        }
        mWebView = go.AddComponent<UniWebView>();
        mWebView.OnLoadBegin += OnWebViewLoad;
        mWebView.OnLoadComplete += OnWebViewLoadComplete;
        mWebView.OnWebViewShouldClose += OnWebViewClose;

        mWebView.toolBarShow = true;
        mCurrentVideoUrl = null;

        return mWebView;
    }

    /// <summary>
    /// Returning true allows the view to close; music and the UI camera are restored first.
    /// </summary>
    private bool OnWebViewClose(UniWebView webView)
    {
        BackgroundMusic.GetInstance().fadein(2.0f);
        Utils.GetNGUICamera().enabled = true;
        return true;
    }

    private void OnWebViewLoad(UniWebView webView, string loadingUrl)
    {
        // Once the first URL is recorded, navigating to any different page other than about:blank
        // closes the view, for example after a link inside the player is tapped.
        if (loadingUrl != mCurrentVideoUrl && loadingUrl != "about:blank" && mCurrentVideoUrl != null)
        {
            CloseWebView();
        }
    }

    private void OnWebViewLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        // A failed load closes the view and shows an error dialog; the first successful load
        // records the URL that later navigation is compared against.
        if(!success)
        {
            CloseWebView();
            UIManager.GetInstance().ShowMessageDialogueWindow(string.Empty, "An Error Occured", true, null);
        } 
        else if (mCurrentVideoUrl == null)
        {
            mCurrentVideoUrl = webView.currentUrl;
        }
    }

    /// <summary>
    /// Restores music and the camera through OnWebViewClose, then hides and destroys the view; it
    /// does nothing when no view is open.
    /// </summary>
    public void CloseWebView()
    {
        if(mWebView != null)
        {
            OnWebViewClose(mWebView);
            mWebView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
            Destroy(mWebView);
            mWebView = null;
            mCurrentVideoUrl = null;
        }
    }

    /// <summary>
    /// Builds an Android ACTION_SEND intent of type text/plain with subject, title and message
    /// text, and starts it from Unity's current activity through JNI, so it works only on Android.
    /// </summary>
    private void ShareVideo(string videoID)
    {
        string message = "Hey, check out this video from Gardetor Legends!\n\n" +
            "https://www.youtube.com/watch?v=" + videoID;
        string subject = "Check out this video from Gardetor Legends";
        
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_SUBJECT"), subject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_TITLE"), subject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<AndroidJavaObject>("EXTRA_TEXT"), message);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }
}
