/*
 * Awake hides the spawner and every tower. StartGame then enables the spawner, attaches a
 * CameraController to the main camera and enables only the first playerCount towers. While
 * running, Update checks every tower for a win and hands the winner to the camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour
{
	private enum GameState
	{
		RUNNING,
		WIN
	}

	[SerializeField]
	private CollectSpawner collectSpawner;
	[SerializeField]
	private Tower[] players;
	public int winPieceCount = 20;

	GameState gameState;

	CameraController cameraController;

	void Awake()
    {
		collectSpawner.gameObject.SetActive(false);
		for (int i = 0; i < players.Length; i++)
		{
			players[i].gameObject.SetActive(false);
		}
	}

	public void StartGame(int playerCount)
	{
		collectSpawner.gameObject.SetActive(true);

		cameraController = Camera.main.gameObject.AddComponent(typeof(CameraController)) as CameraController;

		List<PlayerController> playerControllers = new List<PlayerController>();

		for (int i = 0; i < players.Length; i++)
		{
			if (i < playerCount)
			{
				players[i].gameObject.SetActive(true);
				playerControllers.Add(players[i].GetComponent<PlayerController>());
			}
			else
			{
				players[i].gameObject.SetActive(false);
			}
		}

		cameraController.StartGameplay(playerControllers.ToArray());
	}

	void Update()
	{
		switch (gameState)
		{
			case GameState.RUNNING:
				for (int i = 0; i < players.Length; i++)
				{
					// A win needs strictly more than winPieceCount: with the default 20, the 21st
					// piece wins. The loop goes on, so towers crossing in the same frame are all
					// logged and the camera shows the last.
					if (players[i].PieceCount > winPieceCount)
					{
						gameState = GameState.WIN;
						Debug.Log($"Player {i + 1} wins!");
						cameraController.ShowPlayer(players[i].GetComponent<PlayerController>());
					}
				}
				break;
			default:
				break;
		}
	}
}
