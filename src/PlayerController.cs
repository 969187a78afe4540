/*
 * Each frame feeds this player's stick into PlayerMotor, attacks with the tower on the first
 * joystick button (or Space for player 0), and loads scene 0 on button 6.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PlayerMotor))]
public class PlayerController : MonoBehaviour
{
    public int playerNumber;

    PlayerMotor pm;
    [SerializeField]
    private Tower tower;
	// Start is called before the first frame update
	void Start()
    {
		pm = GetComponent<PlayerMotor>();
	}

    // Update is called once per frame
    void Update()
    {
        string movementXAxis = $"Controller{playerNumber}Axis1";
        string movementYAxis = $"Controller{playerNumber}Axis2";

        float xAxis = Input.GetAxisRaw(movementXAxis);
        float yAxis = Input.GetAxisRaw(movementYAxis);

        pm.SetMovement(new Vector3(xAxis, 0, -1f * yAxis));

		// playerNumber counts from 0 but KeyCode joystick names from 1, so player 0 reads
		// Joystick1.
		string triggerButtonString = $"Joystick{playerNumber+1}Button0";

		if (Input.GetKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), triggerButtonString))
			|| (playerNumber == 0 && Input.GetKeyDown(KeyCode.Space)))
		{
            tower.Attack();
        }

		string backButtonString = $"Joystick{playerNumber + 1}Button6";
		if (Input.GetKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), backButtonString)))
		{
			Debug.Log("Back");
			SceneManager.LoadScene(0);
		}
    }
}
