/*
 * Scene singleton for the scroll viewer window. OpenEncyclopedia fills and shows the window and
 * hides the HUD. CloseWindow closes the window and its sub-windows and restores input and the HUD.
 * FadeWindow, passed as the window's show callback, sends the local player through ExitTeleport
 * when one is set.
 */
using UnityEngine;

public class ScrollViewer : MonoBehaviour
{

    public Teleporter ExitTeleport;

    static ScrollViewer mSingleton;

    public static ScrollViewer GetInstance()
    {
        return mSingleton;
    }


    public void StartSwitchLevel()
    {
        EncyclopediaWindow.GetInstance().Close();
        GameSingletons.GetInstance().GetToyManager().EnableUI(true);        
    }

    void Awake()
    {
        // The first instance to wake keeps the slot; later ones do not replace it.
        if (mSingleton == null)
        {
            mSingleton = this;
        }

    }

    // Use this for initialization
    void Start()
    {

        GameObject obj = Utils.findChildRecurse(gameObject, "_Level");

    }

    public void OpenEncyclopedia()
    {
        UIManager.GetInstance().GetScrollViewerWindow().MakeEncyclopedia();
        // FadeWindow is handed over as a callback, and when it runs is up to UIManager.
        UIManager.GetInstance().ShowScrollViewerWindow(FadeWindow);
        UIManager.GetInstance().GetHUDWindow().EnableHUD(false);
    }

    public void CloseWindow()
    {
        UIManager.GetInstance().GetScrollViewerWindow().CloseAllSubWindows();
        UIManager.GetInstance().CloseWindow();
        GameManager.GetInstance().GetGameInput().Show();
        UIManager.GetInstance().GetHUDWindow().EnableHUD(true);
    }


    void FadeWindow()
    {
        if (ExitTeleport != null)
        {
            PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
            ExitTeleport.TeleportFromScript(playerBase);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
