/*
 * Holds the object's world rotation at its Awake value, reapplying it in LateUpdate each frame,
 * whatever its parent does.
 */
using UnityEngine;

namespace Misc
{
	public sealed class LockWorldRotation : MonoBehaviour
	{
		private Quaternion _worldRotation;

		private void Awake()
		{
			_worldRotation = transform.rotation;
		}

		private void LateUpdate()
		{
			transform.rotation = _worldRotation;
		}
	}
}
