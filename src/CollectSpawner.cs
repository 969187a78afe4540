/*
 * Spawns a collectable carrying a random piece prefab at random intervals, inside an ellipse
 * around the spawner. spawnerCount tracks live collectables: it rises here and in Tower.DropPiece
 * and falls in Collectable. More live collectables slow the countdown.
 */
using UnityEngine;

public class CollectSpawner : MonoBehaviour
{
	[System.Serializable]
	public class SpawnData
	{
		public TowerPiece piece;
		public float probability = 1f;
	}

	[SerializeField]
	private TowerPiece[] pieces;

	public Vector3 spawnExtends = new Vector3(5, 0, 5);
	public float spawnMinTime = .5f;
	public float spawnMaxTime = 1.5f;

	public Collectable collectablePrefab;

	ProbabilityUtility<TowerPiece> probability;
	public int spawnerCount = 0;

	float spawnTime;

	// Start is called before the first frame update
	void Start()
    {
		probability = new ProbabilityUtility<TowerPiece>();
		for (int i = 0; i < pieces.Length; i++)
		{
			// Every prefab is registered with the same weight, 1.
			probability.RegisterItem(pieces[i], 1f);
		}
		spawnTime = spawnMinTime;
	}

    // Update is called once per frame
    void Update()
    {
		// The countdown runs at 1/sqrt(count+1) speed: with 3 live collectables it ticks at half
		// rate.
		spawnTime -= Time.deltaTime / Mathf.Sqrt(spawnerCount + 1);
		if (spawnTime <= 0)
		{
			spawnTime = Random.Range(spawnMinTime, spawnMaxTime);
			Vector2 r = Random.insideUnitCircle;
			// spawnExtends.y is ignored, so points lie on the spawner's plane in an ellipse with
			// radii x and z.
			Vector3 spawnPos = new Vector3(spawnExtends.x * r.x, 0, spawnExtends.z * r.y);

			var c = Instantiate(collectablePrefab, transform.localPosition + spawnPos, Quaternion.Euler(0,Random.Range(0f,360f),0));

			TowerPiece p = Instantiate(probability.PickItem(), c.transform);
			spawnerCount++;
			c.piece = p;
			c.controller = this;
			p.transform.localPosition = Vector3.zero;
			p.transform.localRotation = Quaternion.identity;
		}
    }
}
