/*
 * A stackable piece with a type, attack value, health and optional animator. tower is set only
 * through Tower's reassignment and is not serialized.
 */
using UnityEngine;

public class TowerPiece : MonoBehaviour
{
	[System.NonSerialized]
	public Tower tower;

	public int Weight = 1;
	public float health;
	public float startHealth = 20f;
	public Transform model;
	public BoxCollider[] AttackBoxes;

	public Tower.ETowerPieces type;

	public float Attack;

	public Animator anim;

	public void UpdateView()
	{
	}

	/// <summary>
	/// Runs on Awake and again each time Tower drops the piece.
	/// </summary>
	internal void ResetHealth()
	{
		health = startHealth;
	}

	private void Awake()
	{
		ResetHealth();
	}

	// Start is called before the first frame update
	void Start()
    {
		UpdateView();
	}

	public void DestroyPiece()
	{
		tower.RemovePiece(GetPieceIndex());
	}

	/// <summary>
	/// A linear search that returns -1 when the piece is not in its tower's list; RemovePiece
	/// ignores that index.
	/// </summary>
	public int GetPieceIndex()
	{
		for (int i = 0; i < tower.PieceCount; i++)
		{
			if (tower.pieces[i] == this)
			{
				return i;
			}
		}
		return -1;
	}

	public void TriggerAnimation()
	{
		if (anim != null)
		{
			anim.SetTrigger("Attack");
		}
	}

	public void Hit()
	{
		if (anim != null)
		{
			anim.SetTrigger("Hit");
		}
	}
}
