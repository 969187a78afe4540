/*
 * Runs a 3D menu where one button in buttonHirachy is selected at a time and shown by swapping its
 * text material. Mouse hover, arrow keys or any of four controllers' sticks move the selection.
 * Mouse release, Return or a controller's first button activates it. QuitGame and PlayIntro act
 * only from the main menu state, and BackToMenu returns to it.
 */
using UnityEngine;

public class MainMenuController : MonoBehaviour
{
    private enum SceneState
    {
        MainMenu,
        Intro
    }

    [SerializeField]
    private Button3D[] buttonHirachy;

    public string UiLayer;
    private int layermask;

    [SerializeField]
    private Material baseMaterial;
	[SerializeField]
	private Material selectedMaterial;

	int currentSelectedButtonID;
	Button3D currentSelectedButton => buttonHirachy[currentSelectedButtonID];
	[SerializeField]
	private IntroController introController;

    private SceneState currentSceneState;

    // Start is called before the first frame update
    void Start()
    {
		// Only the layer named by UiLayer is hit by the mouse raycast.
		layermask = 1 << LayerMask.NameToLayer(UiLayer);
		SelectButton(0);
	}

	public void SelectButton(int id)
	{
		// The id is clamped, not wrapped, so Up on the first button and Down on the last stay put.
		if (id < 0)
		{
			id = 0;
		}
		if (id >= buttonHirachy.Length)
		{
			id = (buttonHirachy.Length - 1);
		}
		// The old button gets baseMaterial back before the new one gets selectedMaterial, so only
		// one is highlighted.
		if (currentSelectedButton != null)
		{
			currentSelectedButton.textmesh.sharedMaterial = baseMaterial;
		}
		currentSelectedButtonID = id;
		if (currentSelectedButton != null)
		{
			currentSelectedButton.textmesh.sharedMaterial = selectedMaterial;
		}
	}

	public void ActivateCurrentButton()
	{
		if (currentSelectedButton.OnClicked != null)
		{
			currentSelectedButton.OnClicked.Invoke();
		}
	}

	public void QuitGame()
    {
        if (currentSceneState != SceneState.MainMenu)
        {
            return;
        }
        Application.Quit();
	}

    public void PlayIntro()
    {
        if (currentSceneState != SceneState.MainMenu)
        {
            return;
        }
        currentSceneState = SceneState.Intro;
        introController.PlayIntro();
    }

    public void StartGame()
    {
        FindObjectOfType<GameController>().StartGame(4);
    }

    public void BackToMenu()
    {
        currentSceneState = SceneState.MainMenu;
    }

	// Update is called once per frame
	void LateUpdate()
    {
		HandleMouseSelection();
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			SelectButton(currentSelectedButtonID + 1);
		}
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			SelectButton(currentSelectedButtonID - 1);
		}
		int playerCount = 4;
		for (int i = 0; i < playerCount; i++)
		{
			string downAxis = $"Controller{i}Axis2";

			float down = Input.GetAxisRaw(downAxis);
			// GetAxisRaw is read every frame, so holding a stick past 0.8 moves the selection one
			// step per frame until it stops at an end.
			if (down > 0.8f)
			{
				SelectButton(currentSelectedButtonID + 1);
			}
			if (down < -0.8f)
			{
				SelectButton(currentSelectedButtonID - 1);
			}
		}

		if (Input.GetKeyDown(KeyCode.Return))
		{
			ActivateCurrentButton();
		}

		for (int i = 0; i < playerCount; i++)
		{
			// Controllers count from 0 here, but KeyCode joystick names count from 1, so
			// controller i reads Joystick{i+1}.
			string triggerButtonString = $"Joystick{i+1}Button0";
			if (Input.GetKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), triggerButtonString)))
			{
				ActivateCurrentButton();
			}
		}
	}

    void HandleMouseSelection()
    {
		RaycastHit hit;
		// The ray reaches 100 units. A left-button release activates the current button while the
		// cursor is over any UI-layer collider, even one without a Button3D.
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100, layermask))
		{
			Button3D b = hit.transform.GetComponentInParent<Button3D>();
			if (b != null)
			{

				for (int i = 0; i < buttonHirachy.Length; i++)
				{
					if (b == buttonHirachy[i])
					{
						SelectButton(i);
					}
				}
			}
			if (Input.GetMouseButtonUp(0))
			{
				ActivateCurrentButton();
			}
		}
	}
}
