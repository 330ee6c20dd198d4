/*
 * Lakshmana player behaviour: switches back to the default attack when the current weapon cannot
 * fire, and treats mAttack1 as the plain attack when deciding auto-targeting and special-attack
 * state.
 */
using UnityEngine;

public class Lakshmana : PlayerBase
{
    private Weapon mAttack1 = null;
    private Weapon mAttack2 = null;

	protected override void Start()
	{	
		base.Start();
	}
	
	protected override void Update ()
	{
        if (!mCurWeapon.canFire())
        {
            selectDefaultAttack();
        }
		
		base.Update();
	}

    protected override bool canAutoTarget()
    {
        bool result = false;

        // Auto-targeting is allowed only while mAttack1 is the active weapon.
        if (mCurWeapon == mAttack1)
        {
            result = true;
        }

        return result;
    }

    public override bool isDoingSpecialAttack()
    {
        bool result = false;

        // Any weapon other than mAttack1 counts as a special attack.
        if (mCurWeapon != mAttack1)
        {
            result = true;
        }

        return result;
    }
}
