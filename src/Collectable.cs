/*
 * Holds a piece until it is picked up, and decrements its spawner's live count when collected or
 * once it passes 1000 units from the origin.
 */
using UnityEngine;

public class Collectable : MonoBehaviour
{
	public CollectSpawner controller;
	public TowerPiece piece;

	public void Collect(Tower tower)
	{
		tower.InsertTowerPiece(piece);
		Destroy(this.gameObject);
		controller.spawnerCount--;
	}

    void Update()
    {
        if (transform.position.magnitude > 1000)
        {
            Destroy(this.gameObject);
			controller.spawnerCount--;
        }
    }
}
