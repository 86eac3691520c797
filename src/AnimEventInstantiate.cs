/*
 * Animation event receivers that spawn a prefab at this object's transform or, in the chance
 * variant, at a named bone of the child skinned mesh, after a random roll.
 */
using UnityEngine;

// take an object reference and instantiate at specified bone
public class AnimEventInstantiate : MonoBehaviour
{
	private void InstantiateThing(GameObject prefab)
	{
		Instantiate(prefab, transform.position, transform.rotation);
	}
	
	private void InstantiateThing_Chance_NA_BoneName(AnimationEvent thing)
	{
		// Values of 1 or more always spawn; a value of 0.25 spawns only when the roll is at most
		// 0.25.
		if (thing.floatParameter < 1f)
		{
			if (Random.Range(0f, 1f) > thing.floatParameter)
			{
				return;
			}
		}
		
		Transform trans = transform;
		if (thing.stringParameter != string.Empty)
		{
			SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();
			for (int i=0; i<skin.bones.Length; ++i)
			{
				if (skin.bones[i].name == thing.stringParameter)
				{
					trans = skin.bones[i].transform;
					break;
				}
			}
		}
		Instantiate(thing.objectReferenceParameter, trans.position, trans.rotation);
	}
}
