/*
 * Helpers that spawn effect prefabs, plus an empty virtual Update for subclasses. AttachFx
 * destroys the effect in the ref slot, spawns a new one at the bone's pose and parents it to the
 * bone so it follows the bone.
 */
using UnityEngine;
using Obnotia.Core;

namespace Game
{
	public class SGame
	{
		//------------------------------------------------------------------------------------------
		// HELPER FUNCTIONS ------------------------------------------------------------------------

		public GameObject PlayFx (string assetFx, Vector3 position, Quaternion parentRotation)
		{
			GameObject fx;
			fx = SApplication.Instantiate(assetFx, position);
			// Multiplying by the parent rotation keeps the prefab's own orientation relative to
			// the parent.
			fx.transform.rotation = parentRotation * fx.transform.rotation;
			return fx;
		}
		
		public void AttachFx (ref GameObject effect, string fxAsset, Transform bone)
		{
			SApplication.DestroyAndNull(ref effect);
			effect = PlayFx(fxAsset, bone.position, bone.rotation);
			effect.transform.parent = bone;
		}


		//------------------------------------------------------------------------------------------
		// UPDATE -----------------------------------------------------------------------------------
		// class updating and updating rules must be defined here
		public virtual void Update(float dt)
		{

		}
	}
}
