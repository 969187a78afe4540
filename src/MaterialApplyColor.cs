using UnityEngine;

/// <summary>
/// Tints every material on this renderer with the owning player's colour once at start.
/// </summary>
public class MaterialApplyColor : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
	    PlayerController player = GetComponentInParent<PlayerController>();
	    Material[] materials = GetComponent<MeshRenderer>().materials;
	    foreach (Material mat in materials)
	    {
		    // playerNumber indexes the colour table, so it must be 0 to 3 with the default four
		    // colours.
		    mat.color = PlayerColors.S.playerColors[player.playerNumber];
	    }
    }
}
