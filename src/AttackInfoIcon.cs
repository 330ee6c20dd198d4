/*
 * Builds attack icons by cloning one hidden template found under the main UI, and keeps every
 * created icon in a static dictionary keyed by name. Creation checks whether the local player owns
 * the attack, then SetInfo clones and fills the template and SetCallback wires its ButtonScript,
 * in that order since SetCallback reads the clone and its drag component. Icons are released in
 * two steps: SetAsDestroy only flags one, and the next StaticUpdate destroys its GameObject and
 * drops it from the registry.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackInfoIcon
{
    private GameObject mRootGO;
    private UISprite mIconSprite;
    private UISprite mLockSprite;
    private AttackInfo mAttackInfo;
    private UIDragDropItem mDragDropItem;
    private ButtonScript mClickButton;

    private static GameObject sRootGO = null;
    static Dictionary<string, AttackInfoIcon> sAttackInfoIcons = new Dictionary<string, AttackInfoIcon>();

    private bool mSetAsDestroy = false;

    public static void CreateAttackInfoIcon(string name, ToyManager.eToy toy, GameObject parentGO, AttackInfo ai,
                                     ButtonScript.OnClickCallback mouseDownCallback, 
                                     ButtonScript.OnClickCallback mouseUpCallback,
                                     ButtonScript.OnMoveCallback moveCallback,
                                     System.Object userData)
    {
        PlayerController pc = PlayerManager.GetInstance().GetLocalPlayerController();
        PlayerBase pb = pc.getPlayerBase();
        bool isOwned = pb.IsAttackOwned(ai.mID);
        AttackInfoIcon ati = new AttackInfoIcon();
        ati.SetInfo(name, isOwned, parentGO, ai);
        ati.SetCallback(isOwned, mouseDownCallback, mouseUpCallback, moveCallback, userData);
        // Dictionary.Add throws on a duplicate name, so every live icon needs a unique name.
        sAttackInfoIcons.Add(name, ati);
    }

    public static AttackInfoIcon GetAttackInfoIcon(string name)
    {
        // Throws KeyNotFoundException for a name that was never created or was already removed.
        return sAttackInfoIcons[name]; 
    }

    /// <summary>
    /// Flagged icons are only removed when other code calls this.
    /// </summary>
    public static void StaticUpdate()
    {
        // Names are collected first because removing entries while enumerating Keys would throw.
        List<string> destroyList = new List<string>();
        foreach (string attIconName in sAttackInfoIcons.Keys)
        {
            AttackInfoIcon ati = sAttackInfoIcons[attIconName];
            ati.Update();
            if (ati.GetAsDestroy())
            {
                destroyList.Add(attIconName);
            }
        }

        foreach (string attIconName in destroyList)
        {
            sAttackInfoIcons[attIconName].Destroy();
            sAttackInfoIcons.Remove(attIconName);
        }
    }

    public static void EnableAll(bool toggle)
    {
        foreach (string attIconName in sAttackInfoIcons.Keys)
        {
            AttackInfoIcon ati = sAttackInfoIcons[attIconName];
            ati.Enable(toggle);
        }
    }

    public GameObject GetRootGO()
    {
        return mRootGO;
    }

    public AttackInfo GetAttackInfo()
    {
        return mAttackInfo;
    }

    public void EnableLock(bool toggle)
    {
        mLockSprite.enabled = toggle;
    }

    public void Update()
    {
    }

    /// <summary>
    /// Toggles only the ButtonScript component, not the collider or sprites.
    /// </summary>
    public void Enable(bool toggle)
    {
        mClickButton.enabled = toggle;
    }

    public void SetInfo(string name, bool owned, GameObject parentGO, AttackInfo ai)
    {
        // The template is looked up once, cached in a static field shared by all icons, and kept
        // inactive.
        if(sRootGO == null)
        {
            GameObject mainUIGO = Utils.GetMainUIGO();
            sRootGO = Utils.findChildRecurse(mainUIGO, "_AttackInfoIcon");
            sRootGO.SetActive(false);
        }

        // The template is activated just for the copy so the clone starts active, then deactivated
        // again.
        sRootGO.SetActive(true);
        mRootGO = GameObject.Instantiate(sRootGO) as GameObject;
        sRootGO.SetActive(false);
        mRootGO.name = name;
        SetParent(parentGO);

        mAttackInfo = ai;

        mIconSprite = Utils.findChildRecurse(mRootGO, "IconSprite").GetComponent<UISprite>();
        mIconSprite.spriteName = ai.mIcon;

        mLockSprite = Utils.findChildRecurse(mRootGO, "LockSprite").GetComponent<UISprite>();
        // Unowned icons keep the lock sprite visible.
        if (owned)
        {
            mLockSprite.enabled = false;
        }

        // Collider and drag item start off; SetCallback turns them on only for the callbacks
        // actually supplied.
        BoxCollider boxCollider = mRootGO.GetComponent<BoxCollider>();
        boxCollider.enabled = false;

        mDragDropItem = mRootGO.GetComponent<UIDragDropItem>();
        mDragDropItem.enabled = false;
    }

    public void SetCallback(bool owned,
                            ButtonScript.OnClickCallback mouseDownCallback, 
                            ButtonScript.OnClickCallback mouseUpCallback, 
                            ButtonScript.OnMoveCallback moveCallback,
                            System.Object userData)
    {
        mClickButton = mRootGO.GetComponent<ButtonScript>();

        BoxCollider boxCollider = mRootGO.GetComponent<BoxCollider>();
        if (mouseDownCallback!=null)
        {
            boxCollider.enabled = true;
            mClickButton.MouseDownCallback = mouseDownCallback;
        }
        if (mouseUpCallback!=null)
        {
            boxCollider.enabled = true;
            mClickButton.MouseUpCallback = mouseUpCallback;
        }
        // Dragging is allowed only for owned attacks with a move callback.
        if (owned && moveCallback!=null)
        {
            boxCollider.enabled = true;
            mClickButton.MouseMoveCallback = moveCallback;
            mDragDropItem.enabled = true;
        }
        // A null userData leaves the button's existing UserData as it is.
        if(userData!=null)
        {
            mClickButton.UserData = userData;
        }
    }

    private void Destroy()
    {
        GameObject.Destroy(mRootGO);
    }

    public void SetAsDestroy()
    {
        mSetAsDestroy = true;
    }

    private bool GetAsDestroy()
    {
        return mSetAsDestroy;
    }

    /// <summary>
    /// Assigning parent keeps world placement, so position and scale are reset to sit at the
    /// parent's origin at unit scale.
    /// </summary>
    private void SetParent(GameObject parentGO)
    {
        mRootGO.transform.parent = parentGO.transform;
        mRootGO.transform.localPosition = Vector3.zero;
        mRootGO.transform.localScale = Vector3.one;
    }
}
