/*
 * Lets the player start the rock-dodge minigame by pressing E within interactDistance of this
 * object, only while no dodge run is active and, if an event manager is set, the current event is
 * RocksAhead.
 */
using UnityEngine;

public class HelmPoint : MonoBehaviour
{
    [Header("References")]
    public Transform player;
    public RockDodgeMinigameManager dodgeMinigame;
    public ShipEventManager eventManager;

    [Header("Settings")]
    public float interactDistance = 2f;

    void Start()
    {
        // Falls back to the object tagged "Player"; if there is none, player stays null and Update
        // does nothing.
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");

            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }
    }

    void Update()
    {
        if (player == null || dodgeMinigame == null)
        {
            return;
        }

        if (dodgeMinigame.isPlaying)
        {
            return;
        }

        if (eventManager != null &&
            eventManager.currentEvent != ShipEventManager.ShipEventType.RocksAhead)
        {
            return;
        }

        float dist = Vector3.Distance(transform.position, player.position);

        if (dist <= interactDistance)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                dodgeMinigame.StartMinigame();
            }
        }
    }
}
