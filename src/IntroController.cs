/*
 * Drives the intro. PlayIntro shows the necromancer and starts the camera animation. StartGame
 * hands over to the menu's game start, then disables both animators, which stops them driving
 * their objects.
 */
using UnityEngine;

public class IntroController : MonoBehaviour
{
    [SerializeField]
    private Animator introCamera;
    [SerializeField]
    private Animator necromancer;
    [SerializeField]
    private MainMenuController mainMenuController;

    public void OnStartNecromancer()
    {
        necromancer.SetTrigger("StartDumping");
    }

    internal void PlayIntro()
    {
        necromancer.gameObject.SetActive(true);
        introCamera.Play("IntroCam_Start");
    }

    public void StartGame()
    {
        mainMenuController.StartGame();
        introCamera.enabled = false;
        necromancer.enabled = false;
    }
}
