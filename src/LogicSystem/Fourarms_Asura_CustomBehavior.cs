/*
 * Chooses the ready attack with the smallest maximum range whose range band contains the target,
 * or -1 if none qualifies.
 */
using UnityEngine;

namespace LogicSystem
{
	public class Fourarms_Asura_CustomBehavior : CustomBehavior 
	{	
		private Animator mAnimator;
		
		void Start()
		{
			mAnimator = GetComponent<Animator>();
		}

		public override int selectAttack(Transform transform, Transform targetTransform, EnemyLogicTypes.AttackBehavior ab, Weapon[] weapons)
		{
			float distSqr = Utils.distanceSquaredXZ(transform.position, targetTransform.position);
			float smallestRange = float.MaxValue;
			int smallAttackIndex = -1;

			for (int i=0;i<ab.mAttackStates.Count;i++)
			{
				AttackInfo ai = AttackInfo.GetAttackInfo(ab.mAttackStates[i].mAttackInfoId);
				if (weapons[i].getCurRechargeValueNormalized() <= 0)
				{
					if (ai.mRange < smallestRange)
					{
						// Squared XZ distances are compared, so range 6 and min range 3 accept a
						// target 5 away (9 < 25 < 36).
						if (distSqr < ai.mRange * ai.mRange && ai.mMinRange * ai.mMinRange < distSqr)
						{
							smallestRange = ai.mRange;
							smallAttackIndex = i;
						}
					}

				}
			}
			return smallAttackIndex;
		}
	}
}
