/*
 * DontDestroyOnLoad keeps this object through the single-mode Menu load, which unloads every other
 * scene; Level is then added on top, and Escape quits at any time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Main : MonoBehaviour
{
    IEnumerator Start()
    {
        GameObject.DontDestroyOnLoad(this);

        yield return SceneManager.LoadSceneAsync((int)Scenes.Menu);
        yield return SceneManager.LoadSceneAsync((int)Scenes.Level, LoadSceneMode.Additive);
    }

    void Update()
    {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit ();
		}
    }
}
