/*
 * Shows a spinning copy of a collected pickup next to a message, with optional background art, and
 * holds the player invincible meanwhile. Start caches the label's original text and the proxy's
 * original position so that closing can restore them. Open copies the pickup into the UI, sets the
 * text and art and stops the player. The close button undoes each of those steps, calls the close
 * callback or the window manager, and then fires the close event.
 */
using UnityEngine;

public class ScrollRewardWindow : WindowBase
{
    GameObject mItemDialogueRootGO;
    UILabel mItemSpeechLabel;
    GameObject mItem3DProxy;
    GameObject mItem3DBackground;
    GameObject mCloseButton;
    UITexture mBackgroundTexture;
    Vector2 mBackgroundTextureMaxBounds;
    Camera mCamera;
    GameObject mItem;
    string mOriginalText;
    string mEventOnClose;
    Vector3 m3DProxyOriginalPos;

    // Use this for initialization
    public void Start()
    {
        GameObject uiGO = Utils.GetCenterAnchorGO();
        mRootGO = Utils.findChildRecurse(uiGO, "ScrollRewardWindow");
        float zOffset = mRootGO.transform.localPosition.z;
        mRootGO.transform.localPosition = new Vector3(0.0f, 0.0f, zOffset);
        mRootGO.transform.localScale = Vector3.one;

        GameObject cameraGO = Utils.findChildRecurse(mRootGO, "Camera");
        mItemDialogueRootGO = Utils.findChildRecurse(cameraGO, "ItemDialogue");
        mItemSpeechLabel = Utils.findChildRecurse(mItemDialogueRootGO, "SpeechLabel").GetComponent<UILabel>();
        mItem3DProxy = Utils.findChildRecurse(cameraGO, "3DProxy");
        m3DProxyOriginalPos = mItem3DProxy.transform.localPosition;
        mItem3DBackground = Utils.findChildRecurse(mItemDialogueRootGO, "3DBackground");

        mOriginalText = mItemSpeechLabel.text;

        mCloseButton = Utils.findChildRecurse(cameraGO, "CloseButton");
        ButtonScript buttonScript = mCloseButton.GetComponent<ButtonScript>();
        buttonScript.MouseUpCallback = new ButtonScript.OnClickCallback(OnCloseButtonClickCallback);

        mBackgroundTexture = Utils.findChildRecurse(cameraGO, "ArtTexture").GetComponent<UITexture>();
        mBackgroundTextureMaxBounds = new Vector2(mBackgroundTexture.width, mBackgroundTexture.height);
     
        cameraGO = Utils.findChildRecurse(mRootGO, "Camera");
        Camera cam = cameraGO.GetComponent<Camera>();
        cam.enabled = true;

        Hide();
    }

    public override bool DisableGameInput()
    {
        return true;
    }

    /// <summary>
    /// The copy's uniform scale is its own x scale times the given transform's x scale, e.g. 2 ×
    /// 0.5 gives 1; its local position and rotation under the proxy also come from that transform.
    /// Any SpinAndBob already on it is replaced by one that only spins, at 50, and its Pickup
    /// component is removed.
    /// </summary>
    void SetupItemInUI(GameObject go, Transform transform)
    {
        Vector3 originalScale = go.transform.localScale;
        Utils.SetLayerRecurse(go, ObjectLayer.kNGUI);
        Utils.SetLayerParticlesRecurse(go, "NGUIParticles");
        Utils.SetScaleRecurseWithParticles(go, originalScale.x * transform.localScale.x);
        go.transform.parent = mItem3DProxy.transform;
        go.transform.localPosition = transform.localPosition;
        go.transform.localEulerAngles = transform.localEulerAngles;
        SpinAndBob sab = go.GetComponent<SpinAndBob>();

        if (sab != null)
        {
            Destroy(sab);
        }

        sab = go.AddComponent<SpinAndBob>();
        sab.SpinSpeed = 50;
        sab.BobSpeed = 0;
        sab.BobAmplitude = 0;
        Destroy(go.GetComponent<Pickup>());
        go.SetActive(true);  //make sure it's active. pickup's Start may deactivate it.
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    public void Open(UIManager.OnWindowClose closeCallback, GameObject pickupGO, Transform transform, string message, string eventOnClose, string backgroundTexture)
    {
        mCloseCallback = closeCallback;
        mEventOnClose = eventOnClose;
        mRootGO.SetActive(true);        
        UIManager.GetInstance().GetHUDWindow().PushCurrentState("ScrollRewardWindow");
        UIManager.GetInstance().GetHUDWindow().GreyOutHUD(true);

        mItem = Instantiate(pickupGO) as GameObject;
        SetupItemInUI(mItem, transform);

        // The default colour is put in front of the message before ReplaceColor processes the
        // combined string.
        string newMessage = GlobalData.defaultTextColor + message;
        newMessage = GlobalData.ReplaceColor(newMessage);
        mItemSpeechLabel.text = newMessage;

        // With background art, the proxy moves 100 units left, and closing puts it back at the
        // position saved in Start. An empty or null path leaves the current texture in place.
        if (!string.IsNullOrEmpty(backgroundTexture))
        {
            mBackgroundTexture.mainTexture = Resources.Load<Texture>(backgroundTexture);
            mItem3DProxy.transform.localPosition += new Vector3(-100, 0, 0);
        }

        // The player is made invincible and stopped while the window is open; closing lifts the
        // invincibility when a local player exists.
        PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (playerBase != null)
        {
            playerBase.SetInvincible(true);
            playerBase.stopGotoLocation();
        }

        Show();
    }

    //**********
    //* Close button callback.
    private void OnCloseButtonClickCallback(bool isDown, object userData)
    {
        UIManager.GetInstance().PlayGenericButtonClick();

        if (mItem != null)
        {
            Destroy(mItem);
        }

        UIManager.GetInstance().GetHUDWindow().GreyOutHUD(false);
        UIManager.GetInstance().GetHUDWindow().PopCurrentState("ScrollRewardWindow");

        Hide();
        // Clearing the texture reference first lets UnloadUnusedAssets release the background
        // loaded in Open.
        mItemSpeechLabel.text = mOriginalText;
        mBackgroundTexture.mainTexture = null;
        Resources.UnloadUnusedAssets();
        // Invoke the callback.
        if (mCloseCallback != null)
        {
            mCloseCallback();
            mCloseCallback = null;
        }
        else
        {
            UIManager.GetInstance().CloseWindow();
        }
        // The proxy is restored after the close callback runs, so the callback still sees the
        // shifted position.
        mItem3DProxy.transform.localPosition = m3DProxyOriginalPos;
        PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (playerBase != null)
        {
            playerBase.SetInvincible(false);
        }
        EventManager.GetInstance().TriggerEvent(mEventOnClose, null);
    }

    // Update is called once per frame
    public void Update()
    {

    }
}
