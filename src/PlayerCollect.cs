using UnityEngine;

[RequireComponent(typeof(Tower))]
public class PlayerCollect : MonoBehaviour
{
	public string collectTag = "Collectable";

	Tower t;
	// Start is called before the first frame update
	void Start()
    {
		t = GetComponent<Tower>();
	}

    public void OnTriggerEnter(Collider other)
    {
		// Uses the hit collider's rigidbody tag; a collider without a rigidbody is no collectable.
		if (other.attachedRigidbody != null && other.attachedRigidbody.tag == collectTag)
		{
			if (other.attachedRigidbody.GetComponent<Collectable>())
			{
				other.attachedRigidbody.GetComponent<Collectable>().Collect(t);
			}
			else
			{
				Debug.LogWarning("No Collectable script found");
			}
		}
	}
}
