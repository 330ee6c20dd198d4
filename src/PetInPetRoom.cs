/*
 * Represents one pet on display in the pet room, identified by mPetID. Start reveals the wings
 * child if the pet is already owned and syncs its evolution look and speech icon from saved
 * experience and ownership. Update hides the display whenever the local player's active pet has
 * the same id, and shows and resyncs it when that stops. Buy and evolve animations pick a colored
 * effect by the pet's feed gem type.
 */
using UnityEngine;

public class PetInPetRoom : MonoBehaviour 
{
    public string mPetID;

    public GameObject mVisual;
    /// <summary>
    /// Child named eagle_wings under mVisual, shown once the pet is owned; null if the visual has
    /// no such child.
    /// </summary>
    GameObject mShowAfterOwned = null;

    public UISprite mSpeechIconSprite;

    Animator mAnimController;

    public void Start()
    {
        mShowAfterOwned = Utils.findChildRecurse(mVisual, "eagle_wings");
        mAnimController = mVisual.GetComponentInChildren<Animator>();

        PetData pd = PetData.GetPetData(mPetID);
        bool alreadyOwned = PlayerEntitlement.GetPlayerEntitlement().IsPetOwned(pd.mSaveID);
        if (alreadyOwned)
        {
            // Owned pets get the owned look at startup without the buy animation.
            SetOwned(false);
        }

        SyncPetVisual();
        SyncPetSpeechIcon();
    }

    public void SetOwned(bool playAnimation)
    {
        if (mShowAfterOwned != null)
        {
            mShowAfterOwned.SetActive(true);
        }

        if (playAnimation)
        {
            PlayBuyAnimation();
        }
        SyncPetSpeechIcon();
    }

    /// <summary>
    /// Stops Update so the visual no longer hides for the equipped pet, and fetches the animator
    /// here because Start may not have run on this instance.
    /// </summary>
    public void DisableForPetsRoomWindow()
    {
        enabled = false;
        mAnimController = mVisual.GetComponentInChildren<Animator>();

        if (!mVisual.activeSelf)
        {
            mVisual.SetActive(true);
            SyncPetVisual();
        }
    }

    void Update()
    {
        PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
        if (playerBase != null)
        {
            bool hidePet = false;
            Pet playerPet = playerBase.GetPet();

            if (playerPet != null)
            {
                if (playerPet.GetPetData().mID == mPetID)
                {
                    hidePet = true;
                }
            }
        
            // Visual and icon are resynced only on the transition back to visible, so experience
            // changes made while hidden are picked up then.
            if (hidePet)
            {
                if (mVisual.activeSelf)
                {
                    mVisual.SetActive(false);
                }
            }
            else
            {
                if (!mVisual.activeSelf)
                {
                    mVisual.SetActive(true);
                    SyncPetVisual();
                    SyncPetSpeechIcon();
                }
            }
        }
    }

    /// <summary>
    /// Applies the same evolution rules as Pet.SetPetSaveID: assets for an evolution show once its
    /// level is reached, except that an evolution reached exactly at its threshold stays hidden.
    /// Here the resulting scale is applied uniformly to this transform.
    /// </summary>
    void SyncPetVisual()
    {
        GameObject goToSync = mVisual;

        PetData petData = PetData.GetPetData(mPetID);
        
        int experience = PlayerEntitlement.GetPlayerEntitlement().GetPetExperience(petData.mSaveID);
        int level = petData.GetLevelForExperience(experience);
        int evolution = petData.GetCurrentEvolution(experience);
        int priceToEvolve = 0;
        bool atEvolution = petData.IsAtEvolution(experience, out priceToEvolve);
        
        int maxEvolution = petData.mEvolution.Count;
        foreach (int evolveAtLevel in petData.mEvolution.Keys)
        {
            PetData.EvolutionData ed = petData.mEvolution[evolveAtLevel];
            
            foreach (string assetPath in ed.enabledAssets)
            {
                GameObject go = Utils.findChildRecurse(goToSync, assetPath);
                
                if (!atEvolution)
                {
                    if (level < evolveAtLevel)
                    {
                        go.SetActive(false);
                    }
                    else
                    {
                        go.SetActive(true);
                    }
                }
                else
                {
                    if (level <= evolveAtLevel)
                    {
                        go.SetActive(false);
                    }
                    else
                    {
                        go.SetActive(true);
                    }
                }
            }
        }
        
        int scaleIndex = evolution - 1; // Make it so we're using a 0 index and get correct scale value
        // Evolutions past the last configured scale reuse that last scale.
        if (petData.mScale.Count <= scaleIndex)
        {
            scaleIndex = petData.mScale.Count - 1;
        }
        
        transform.localScale = new Vector3(petData.mScale[scaleIndex], petData.mScale[scaleIndex], petData.mScale[scaleIndex]);
    }

    void SyncPetSpeechIcon()
    {
        if (mSpeechIconSprite != null)
        {
            PetData petData = PetData.GetPetData(mPetID);

            // Owned pets show the pet dialog icon; others show the generic one.
            if (PlayerEntitlement.GetPlayerEntitlement().IsPetOwned(petData.mSaveID))
            {
                mSpeechIconSprite.spriteName = "icon_dialog_pet";
            }
            else
            {
                mSpeechIconSprite.spriteName = "icon_dialog";
            }
        }
    }

    void PlayBuyAnimation()
    {
        mAnimController.SetTrigger("TriggerCast");

        PetData petData = PetData.GetPetData(mPetID);

        // Only the three listed gem types get an effect; any other type plays just the animation
        // trigger.
        if (petData.mFeedGemType == Pickup.eType.kGemMin)
        {
            GameObject fxGO = Resources.Load<GameObject>("Prefabs/Effects/pet_room/pet_buy_effect_red");
            Utils.spawnOneShotPrefab(fxGO, transform.position, 3f);
        }
        else if (petData.mFeedGemType == Pickup.eType.kGemShardHealth)
        {
            GameObject fxGO = Resources.Load<GameObject>("Prefabs/Effects/pet_room/pet_buy_effect_green");
            Utils.spawnOneShotPrefab(fxGO, transform.position, 3f);
        }
        else if (petData.mFeedGemType == Pickup.eType.kGemShardLoot)
        {
            GameObject fxGO = Resources.Load<GameObject>("Prefabs/Effects/pet_room/pet_buy_effect_yellow");
            Utils.spawnOneShotPrefab(fxGO, transform.position, 3f);
        }
    }

    /// <summary>
    /// Uses the same color selection as the buy effect, with evolve prefabs kept for four seconds
    /// instead of three.
    /// </summary>
    public void PlayEvolveAnimation()
    {
        mAnimController.SetTrigger("TriggerEvolve");
        PetData petData = PetData.GetPetData(mPetID);

        if (petData.mFeedGemType == Pickup.eType.kGemMin)
        {
            GameObject fxGO = Resources.Load<GameObject>("Prefabs/Effects/pet_room/pet_evolve_effect_red");
            Utils.spawnOneShotPrefab(fxGO, transform.position, 4f);
        }
        else if (petData.mFeedGemType == Pickup.eType.kGemShardHealth)
        {
            GameObject fxGO = Resources.Load<GameObject>("Prefabs/Effects/pet_room/pet_evolve_effect_green");
            Utils.spawnOneShotPrefab(fxGO, transform.position, 4f);
        }
        else if (petData.mFeedGemType == Pickup.eType.kGemShardLoot)
        {
            GameObject fxGO = Resources.Load<GameObject>("Prefabs/Effects/pet_room/pet_evolve_effect_yellow");
            Utils.spawnOneShotPrefab(fxGO, transform.position, 4f);
        }
    }

}
