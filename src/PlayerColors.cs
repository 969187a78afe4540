/*
 * S points to the last instance to run Awake, and the colours are read by player number, 0 to 3.
 */
using UnityEngine;

public class PlayerColors : MonoBehaviour
{
    public static PlayerColors S;
    public void Awake()
    {
        S = this;
    }
    public Color[] playerColors = new Color[] {
        Color.red,
        Color.blue,
        Color.yellow,
        Color.magenta
    };
}
