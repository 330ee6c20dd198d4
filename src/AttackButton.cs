/*
 * Drives one HUD attack slot: it shows an icon, a lock overlay, a fill pie and an optional count,
 * and turns a click into an attack or consumable choice on the local player's controller. setImage
 * decides whether Icon is enabled, and OnClick later reads that flag to choose between an unlock
 * tooltip and a purchase window for an unowned attack. setPieValue also retints the icon, and
 * setLock switches between the lock overlay and the pie.
 */
using UnityEngine;

public class AttackButton : MonoBehaviour {

    public int miPlayer;
    public int miAttackNumber;
    public UISprite Icon;
    public UISprite LockIcon;
    public UISprite ActiveForeground;
    public UISprite Background;
    public UISprite Pie;
    public UILabel CountLabel;
    public bool mIsConsumable = false;

    private float mfFillAmount = 1.0f;

    private bool mbActive = false;

    /// <summary>
    /// Tint applied to Icon whenever the pie value is nonzero; SetActiveColor replaces it.
    /// </summary>
    private Color mActiveColor = Utils.makeColor(103.0f, 80.0f, 67.0f); 

    public bool IsShown() {
        return gameObject.activeSelf;
    }
    public void Show() {
        gameObject.SetActive(true);
    }
    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows ActiveForeground only while active is true; the flag is kept for getActive.
    /// </summary>
    public void setActive(bool active) {
        bool foo = true; 

        mbActive = active;
        ActiveForeground.gameObject.SetActive((mbActive == foo));
    }

    public bool getActive() {
        return mbActive;
    }

    public string GetIconName() {
        return Icon.spriteName;
    }

    /// <summary>
    /// A null CountLabel makes this a no-op; zero or negative counts hide the label rather than
    /// print 0.
    /// </summary>
    public void SetCount(int count) {
        if(CountLabel != null) {
            if(count > 0) {
                CountLabel.enabled = true;
                // format it with commas for readability
                CountLabel.text = string.Format("{0:N0}", count);
            }
            else {
                CountLabel.enabled = false;
            }
        }
    }

    public void SetActiveColor(Color c) {
        mActiveColor = c;
    }

    /// <summary>
    /// The pie takes val unchanged, while the icon only tells zero from nonzero: 0 gives white, and
    /// 0.01 or 1 both give mActiveColor.
    /// </summary>
    public void setPieValue(float val) {
        mfFillAmount = val;
        Pie.fillAmount = mfFillAmount;

        Color greenColor = Color.white;
        if(val != 0){
            greenColor = mActiveColor;
        }
        Icon.color = greenColor;
    }
    
    void OnClick() {

        // The global switch in ButtonScript blocks every attack button at once.
        if (!ButtonScript.IsClickable())
        {
            return;
        }

        PlayerController pc = PlayerManager.GetInstance().GetLocalPlayerController();
        
        if(!mIsConsumable) {
            pc.setPlayerAttack(miAttackNumber);

            PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
            if (playerBase!=null)
            {
                if (!Icon.enabled)
                {
                    UIPanel pPanel = Utils.GetBottomRightAnchorPanel();
                    Vector3 vPos = transform.localPosition;
                    // Places the tooltip 200 units left of the button's local position.
                    vPos.x = vPos.x-200;
                    string strMsg = "Some weapon and armor sets can unlock an extra attack.  Find them in the Armory Cave.";
                    UIManager.GetInstance().ShowToolTipWindow(pPanel, vPos, strMsg, null, null);
                }
                else
                {
                    ToyManager.eToy toyID = playerBase.getToyID();
                    // Attack numbers are one-based here while the lookup is zero-based, so
                    // miAttackNumber 2 reads entry 1.
                    AttackInfo ai = CharacterData.GetAttackInfoByAttackNum(toyID, miAttackNumber-1);
                    // Only an attack that exists and is not owned opens the purchase window; an
                    // owned one is just selected above.
                    if (ai!=null && !playerBase.IsAttackOwned(ai.mID))
                    {
                        UIManager.GetInstance().ShowAttackPurchaseWindow(toyID, ai, UIManager.GetInstance().CloseWindow);
                    }
                }
            }
        }
        else {
            // Consumables skip all ownership and tooltip handling.
            pc.setPlayerConsumable(miAttackNumber);
        }
    }

    void ShowAttackPurchaseWindow(object userData)
    {
        AttackInfo ai = (AttackInfo)userData ;
        PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (pb!=null)
        {
            ToyManager.eToy toyID = pb.getToyID();
            UIManager.GetInstance().ShowAttackPurchaseWindow(toyID, ai, UIManager.GetInstance().CloseWindow);
        }
    }

    /// <summary>
    /// Also hides ActiveForeground, so a new image starts inactive; an empty or null name disables
    /// Icon, which makes OnClick show the unlock tooltip.
    /// </summary>
    public void setImage(string readySprite) {
        ActiveForeground.gameObject.SetActive(false);
        if (string.IsNullOrEmpty(readySprite)) {
            Icon.enabled = false;
        }
        else {
            Icon.enabled = true;
            Icon.spriteName = readySprite;
        }
    }

    /// <summary>
    /// The lock overlay and the pie are never shown together.
    /// </summary>
    public void setLock( bool toggle ) {
        if ( toggle ) {
            LockIcon.gameObject.SetActive(true);
            Pie.gameObject.SetActive(false);
        }
        else {
            LockIcon.gameObject.SetActive(false);
            Pie.gameObject.SetActive(true);
        }
    }
}
