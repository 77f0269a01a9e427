/*
 * Simplest bullet: it homes straight at the target's contact point at moveSpeed, or flies along
 * its forward axis without a target, and deactivates its object immediately when disabled.
 */
using UnityEngine;

public class ProjectileBullet : Bullet 
{
	protected override void MoveBullet ()
	{
		if(HasTarget())
		{
			Vector3 tCollPos = GetTargetCollisionPosition();
			Vector3 dir = tCollPos - myTransform.position;
			// The direction is recomputed every frame, so a moving target is followed; there is no
			// overshoot clamp here.
			myTransform.Translate(dir.normalized * Time.deltaTime * moveSpeed, Space.World);
			
			myTransform.rotation = Quaternion.LookRotation(dir, Vector3.up);
		}
		else
		{
			myTransform.Translate(Vector3.forward * Time.deltaTime * moveSpeed, Space.Self);
		}
	}
	
	protected override void DisableBullet ()
	{
		gameObject.SetActive(false);
	}

	#region Debuggin
	void OnDrawGizmos()
	{
		if(!HasTarget())
			return;
		
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(GetTargetCollisionPosition(), 0.3f);
	}
	#endregion
}
