/*
 * Damage multipliers for each attacking type against each defending type; negative values hurt the
 * attacker.
 */
using UnityEngine;

[System.Serializable]
public class TowerPieceStats : ScriptableObject
{
	[System.Serializable]
	public class PieceTypeData
	{
		public float AttackSword;
		public float AttackShield;
		public float AttackMagic;
	}

	[SerializeField]
	public PieceTypeData[] pieceStats;
}
