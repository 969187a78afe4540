/*
 * Tints this renderer's materials whose names contain materialName with the owning player's
 * colour, and can restore the colour they had at Start.
 */
using UnityEngine;

public class MaterialPieceColor : MonoBehaviour
{
	public string materialName;
	private Color startColor;

	public void Start()
	{
		Material[] materials = GetComponent<MeshRenderer>().materials;
		foreach (Material mat in materials)
		{
			if (mat.name.Contains(materialName))
			{
				// If several materials match, the last one's colour is kept and later restored to
				// all of them.
				startColor = mat.color;
			}
		}
	}

	public void ApplyColor()
	{
		PlayerController player = GetComponentInParent<PlayerController>();
		Material[] materials = GetComponent<MeshRenderer>().materials;
		foreach (Material mat in materials)
		{
			if (mat.name.Contains(materialName))
			{
				mat.color = PlayerColors.S.playerColors[player.playerNumber];
			}
		}
	}

	public void ResetColor()
	{
		Material[] materials = GetComponent<MeshRenderer>().materials;
		foreach (Material mat in materials)
		{
			if (mat.name.Contains(materialName))
			{
				mat.color = startColor;
			}
		}
	}
}
