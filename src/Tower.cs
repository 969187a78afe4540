/*
 * Keeps a stack of TowerPiece objects in pieces, with index 0 at the bottom, and mirrors that
 * order in the transform hierarchy with a head on top. Pieces join at the bottom through
 * InsertTowerPiece and leave through DropPiece, which turns them back into collectables, or
 * through RemovePiece. Each change goes through ReassignPiece and then ReorderPieces. Attack
 * applies stats-based damage through attack boxes and drops pieces left at zero health.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Tower : MonoBehaviour
{
	public enum ETowerPieces
	{
		Sword,
		Shield,
		Magic,
	}

	[SerializeField]
	private TowerPieceStats stats;

	public Collectable collectablePrefab;
	public Transform pieceContainer;
	public List<TowerPiece> pieces;
	private List<Tower> affectedTowers = new List<Tower>();

	public Transform head;

	int hitboxLayerMask;

	public float attackPushForce = 200;

	Vector3 lastPosition;

	private void Awake()
	{
		lastPosition = transform.position;
		affectedTowers = new List<Tower>();
		hitboxLayerMask = 1 << LayerMask.NameToLayer("Hitbox");
	}

    private void FixedUpdate()
    {
		if (PieceCount > 0)
		{
			// The bottom piece's spring gets half the tower's movement since the last physics
			// step.
			pieces[0].GetComponent<UprightSpring>().simulateMovement((transform.position - lastPosition) * .5f);
		}
		lastPosition = transform.position;

		// Scans from the top down and drops only the first tipped piece per step. A world rotation
		// quaternion's x or z above 0.5 means more than 60 degrees of tilt about that axis alone.
		for (int i = PieceCount - 1; i >= 0 ; i--)
		{
			if (Mathf.Abs(pieces[i].gameObject.transform.rotation.x) > .5f || Mathf.Abs(pieces[i].gameObject.transform.rotation.z) > .5f)
			{
				DropPiece(i);
				return;
			}
		}
    }

    private void ValidatePieces()
	{
		int count = pieces.Count;
		for (var i = 0; i < count; i++)
		{
			if (pieces[i].tower != this)
			{
				Debug.LogError($"Piece({pieces[i].name}) of tower {ToString()} is assigned to {pieces[i].tower}");
			}
		}
	}

	/// <summary>
	/// Ownership changes only here: p leaves its old tower's list and goes to index 0, the bottom,
	/// of the new one. A null t leaves the piece ownerless.
	/// </summary>
	private void ReassignPiece(TowerPiece p, Tower t)
	{
		if (p.tower != null)
		{
			p.tower.pieces.Remove(p);
			p.tower.ValidatePieces();
		}

		p.tower = t;

		if (t != null)
		{
			t.pieces.Insert(0, p);
			t.ValidatePieces();
		}
	}

	public void DropPiece(int pieceListID)
	{
		if (pieceListID < 0 || pieceListID >= PieceCount)
		{
			return;
		}

		var piece = pieces[pieceListID];

		// The collectable appears at the top piece's position, not the dropped piece's, then
		// shifts one unit along the piece's up axis and is pushed with force 500.
		var col = Instantiate(collectablePrefab, pieces[PieceCount - 1].transform.position, piece.transform.rotation);

		piece.transform.parent = col.transform;
		piece.transform.localPosition = Vector3.zero;
		piece.transform.localRotation = Quaternion.identity;

		piece.ResetHealth();

		ReassignPiece(piece, null);
		col.piece = piece;

		// Counting the drop in spawnerCount balances the decrement Collectable makes when this
		// collectable is picked up or lost.
		var c = FindObjectOfType<CollectSpawner>();

		if (c != null)
		{
			col.controller = c;
			c.spawnerCount++;
		}

		var forwardDirection = piece.transform.up;

		col.transform.position += forwardDirection;
		col.GetComponent<Rigidbody>().AddForce(forwardDirection * 500);

		ReorderPieces();

		// Only once the pieces above are chained back onto the tower, so that they keep their colour.
		foreach (var color in piece.GetComponentsInChildren<MaterialPieceColor>())
		{
			color.ResetColor();
		}
	}

	public void RemovePiece(int pieceListID)
	{
		if (pieceListID < 0 || pieceListID >= PieceCount)
		{
			return;
		}

		var piece = pieces[pieceListID];

		ReassignPiece(piece, null);
		// Destroy waits until the frame ends, so ReorderPieces still lifts the pieces above off
		// this one before it goes.
		Destroy(piece.gameObject);
		ReorderPieces();
	}

	public void InsertTowerPiece(TowerPiece piece)
	{
		ReassignPiece(piece, this);
		piece.transform.parent = pieceContainer;
		piece.transform.localRotation = Quaternion.identity;

		// Only the model turns, to a random whole-degree yaw from 0 to 359, so the stacking
		// transform stays aligned.
		piece.model.localRotation = Quaternion.Euler(0, Random.Range(0,360),0);

		foreach (var color in piece.GetComponentsInChildren<MaterialPieceColor>())
		{
			color.ApplyColor();
		}
		ReorderPieces();
	}

	/// <summary>
	/// Rebuilds the hierarchy from the list order. Piece 0 sits at pieceContainer's origin, and
	/// each later piece is a child placed 0.8 above the one below. The head sits 0.7 above the top
	/// piece, or 0.8 above the container when the tower is empty.
	/// </summary>
	private void ReorderPieces()
	{
		const float pieceHeight = .8f;

		int count = pieces.Count;

		for (int i = 0; i < count; i++)
		{
			if (pieces[i].tower != this)
			{
				Debug.LogError($"Piece({pieces[i].name}) of tower {ToString()} is assigned to {pieces[i].tower}");
			}

			if (i == 0)
			{
				pieces[i].transform.parent = pieceContainer;
				pieces[i].transform.localPosition = Vector3.zero;
			}
			else
			{
				pieces[i].transform.parent = pieces[i - 1].transform;
				pieces[i].transform.localPosition = Vector3.up * pieceHeight;
			}
		}

		if (head != null)
		{
			if (count == 0)
			{
				head.parent = pieceContainer;
				head.localPosition = Vector3.up * pieceHeight;
			}
			else
			{
				head.parent = pieces[count - 1].transform;
				head.localPosition = Vector3.up * 0.7f;
			}
		}
	}

	public void Attack()
	{
		affectedTowers.Clear();
		affectedTowers.Add(this);
		for (int i = 0; i < pieces.Count; i++)
		{
			var piece = pieces[i];
			for (int j = 0; j < piece.AttackBoxes.Length; j++)
			{
				piece.TriggerAnimation();

				var attackBox = piece.AttackBoxes[j];
				Vector3 halfExtend = attackBox.size * 0.5f;
				Collider[] colliders = Physics.OverlapBox(attackBox.transform.position, halfExtend, attackBox.transform.rotation, hitboxLayerMask);
				if (colliders == null || colliders.Length < 1)
				{
					continue;
				}
				// Only the first collider belonging to another tower's piece counts, so each box
				// damages at most one piece per attack.
				TowerPiece defendingPiece = GetValidDefendingPiece(colliders, this);
				if (defendingPiece != null)
				{
					if (!affectedTowers.Contains(defendingPiece.tower))
					{
						affectedTowers.Add(defendingPiece.tower);
					}
					ProcessAttackOnPiece(piece, defendingPiece);
					defendingPiece.Hit();
				}
			}
		}

		// Drops go from the top down because DropPiece removes from the list; the lower indices
		// still to visit stay valid.
		for (int i = 0; i < affectedTowers.Count; i++)
		{
			Tower tower = affectedTowers[i];
			for (int j = tower.PieceCount - 1; j >= 0; j--)
			{
				var piece = tower.pieces[j];
				if (piece.health <= 0)
				{
					tower.DropPiece(j);
				}
			}
		}
	}

	TowerPiece GetValidDefendingPiece(Collider[] colliders, Tower tower)
	{
		for (int i = 0; i < colliders.Length; i++)
		{
			var defendingPiece = colliders[i].GetComponentInParent<TowerPiece>();
			if (defendingPiece.tower != tower)
			{
				if (defendingPiece.tower != null)
				{
					return (defendingPiece);
				}
			}
		}
		return null;
	}

	void ProcessAttackOnPiece(TowerPiece attackingPiece, TowerPiece defendingPiece)
	{
		float damage = 0;
		// The row comes from the attacker's type (Sword 0, Shield 1, Magic 2) and the field from
		// the defender's type. The table used is this tower's stats.
		var statsForPieceType = stats.pieceStats[(int)attackingPiece.type];

		switch (defendingPiece.type)
		{
			case ETowerPieces.Sword:
				damage = attackingPiece.Attack * statsForPieceType.AttackSword;
				break;
			case ETowerPieces.Shield:
				damage = attackingPiece.Attack * statsForPieceType.AttackShield;
				break;
			case ETowerPieces.Magic:
				damage = attackingPiece.Attack * statsForPieceType.AttackMagic;
				break;
			default:
				break;
		}

		// The sign picks who is hurt. Positive damage hurts the defender and pushes it away from
		// the attacker. Negative damage turns back on the attacker: Attack 10 with multiplier -0.5
		// costs the attacker 5 health. Zero does nothing.
		if (damage > 0)
		{
			var differenceDir = (defendingPiece.transform.position - attackingPiece.transform.position).normalized;

			defendingPiece.gameObject.GetComponent<UprightSpring>().punch(differenceDir * attackPushForce);
			defendingPiece.health -= damage;
		}
		else if (damage < 0)
		{
			var differenceDir = (attackingPiece.transform.position - defendingPiece.transform.position).normalized;
			attackingPiece.gameObject.GetComponent<UprightSpring>().punch(differenceDir * attackPushForce);
			attackingPiece.health -= Mathf.Abs(damage);
		}
	}

	public int PieceCount => pieces.Count;
}
