/*
 * Base hook for enemy custom logic: initialize keeps the LogicCore for subclasses, destroy does
 * nothing, and selectAttack returns -1 for no attack.
 */
using UnityEngine;

namespace LogicSystem
{
	public class CustomBehavior : MonoBehaviour 
	{
		protected LogicCore mLogicCore;

		public virtual void initialize(LogicCore lc)
		{
			mLogicCore = lc;
		}

		public virtual void destroy()
		{
			
		}

		public virtual int selectAttack(Transform transform, Transform targetTransform, EnemyLogicTypes.AttackBehavior ab, Weapon[] weapons)
		{
			return -1;
		}


		
	}
}
