/*
 * Each physics step copies only the yaw of copyFrom's local rotation, dropping pitch and roll.
 */
using UnityEngine;

public class CopyRotate : MonoBehaviour
{
	public Transform copyFrom;

	private void FixedUpdate()
	{
		this.transform.localRotation = Quaternion.Euler(0,copyFrom.localRotation.eulerAngles.y,0);
	}
}
