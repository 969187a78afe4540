/*
 * Marks a 3D menu button: the renderer the menu highlights and the event it fires.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class BaseEvent : UnityEvent { };

public class Button3D : MonoBehaviour
{
	public MeshRenderer textmesh;

	[SerializeField]
	public BaseEvent OnClicked;
}
