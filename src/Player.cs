/*
 * Holds a player number and nothing else.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerNumber;
}
