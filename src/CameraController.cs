/*
 * Eases the camera each frame toward a position picked by its state. STATIC moves nothing, and
 * reset returns to it. GAMEPLAY frames every player in Players, and PLAYER follows the one target
 * set by ShowPlayer. Both moving states step back along the camera's forward axis by a distance
 * that grows with tower height, and lift the target by half the piece count.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	private enum State{
		STATIC,//initial state
		GAMEPLAY,
		PLAYER
	}
	public PlayerController[] Players;
	public GameObject target;
	public float baseDistance = 10;
	public float distanceMultiplier = 1;
	public float baseHeight = 1;
	public float heightZoomMultiplier = 1;
	public float tweenScale = 0.9f;

	State state;

	public void ShowPlayer(PlayerController player)
	{
		state = State.PLAYER;
		this.target = player.gameObject;
		transform.GetChild(0).gameObject.SetActive(true);
	}

	public void StartGameplay()
	{
		state = State.GAMEPLAY;
	}

	public void StartGameplay(PlayerController[] players) {
		state = State.GAMEPLAY;
		this.Players = players;
	}

	public void reset(){
		this.state = State.STATIC;
	}

	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        switch(state){
			case State.GAMEPLAY:
				transform.Rotate(0,0, -this.transform.rotation.z);
				transform.Rotate(0,-this.transform.rotation.y, 0);
				Vector3 mean = Vector3.zero;
				float noPieces = 0;
				float distance = 0;
				for (int i = 0; i < Players.Length; i++)
				{
					// Each player adds 1/n of its position, so mean ends as the average position,
					// while noPieces keeps the tallest tower's count.
					mean += 1f/Players.Length * Players[i].transform.position;
					noPieces = Mathf.Max(noPieces, Players[i].gameObject.GetComponent<Tower>().PieceCount);
					PlayerController playerA = Players[i];
					// Starting j after i checks each pair once, leaving distance as the widest gap
					// between any two players.
					for (int j = i + 1; j < Players.Length; j++)
					{
						PlayerController playerB = Players[j];
						distance = Mathf.Max(distance, (playerA.transform.position - playerB.transform.position).magnitude);
					}
				}
				Vector3 targetPos = mean - ( (distanceMultiplier * (distance + noPieces * heightZoomMultiplier)) + baseDistance) * transform.forward + new Vector3(0, noPieces/2 + baseHeight, 0);
				// With amount = (1 - tweenScale)^deltaTime the easing is frame-rate independent:
				// with tweenScale 0.9, one second later 0.1 of the old offset remains, however
				// many frames passed.
				float amount = Mathf.Pow (1f - tweenScale, Time.deltaTime);
				transform.position = amount * transform.position + (1f - amount) * targetPos;
				break;

			case State.PLAYER:
				int numPieces = target.GetComponent<Tower>().PieceCount;

				// numPieces is an int, so numPieces/2 truncates: 5 pieces lift the target by 2,
				// not 2.5.
				Vector3 targetPosition = target.transform.position - ((distanceMultiplier * numPieces * heightZoomMultiplier) + baseDistance) * transform.forward + new Vector3(0, numPieces/2 + baseHeight, 0);
				float amount2 = Mathf.Pow (1f - tweenScale, Time.deltaTime);

				transform.position = amount2 * transform.position + (1f - amount2) * targetPosition;
				break;
			default:
				break;
		}
    }
}
