/*
 * Turns the object toward the main camera's position each frame, caching Camera.main once in Start
 * and doing nothing when none exists.
 */
using UnityEngine;

namespace Misc
{
	public class LookAtCamera : MonoBehaviour
	{
		private Camera mainCamera;


		private void Start()
		{
			mainCamera = Camera.main;
			if (mainCamera == null)
			{
				return;
			}
			transform.LookAt(mainCamera.transform.position);
		}

		private void Update()
		{
			if (mainCamera == null)
			{
				return;
			}
			transform.LookAt(mainCamera.transform.position);
		}
	}
}
