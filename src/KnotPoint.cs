/*
 * A repair point: while it is not completed and, if an event manager is set, the current event is
 * KnotDamage, pressing E within interactDistance starts the knot minigame with this point.
 * CompletePoint marks it done, swaps the active visual for the completed one and notifies the
 * event manager. After completion the point ignores input.
 */
using UnityEngine;

public class KnotPoint : MonoBehaviour
{
    public bool isCompleted = false;

    public GameObject activeVisual;
    public GameObject completedVisual;

    [Header("References")]
    public Transform player;
    public KnotMinigame knotMinigame;
    public ShipEventManager eventManager;

    public float interactDistance = 2f;

    void Start()
    {
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");

            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }

        // Syncs the visuals with isCompleted as set in the inspector, so a point marked completed
        // in advance starts with its completed look.
        UpdateVisualManually();
    }

    void Update()
    {
        if (isCompleted || player == null || knotMinigame == null)
        {
            return;
        }

        if (eventManager != null &&
            eventManager.currentEvent != ShipEventManager.ShipEventType.KnotDamage)
        {
            return;
        }

        float distance = Vector3.Distance(transform.position, player.position);

        if (distance <= interactDistance)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                knotMinigame.StartMinigame(this);
            }
        }
    }

    public void CompletePoint()
    {
        // The flag is set before the visuals are refreshed, so they show the completed state.
        isCompleted = true;
        UpdateVisualManually();

        if (eventManager != null)
        {
            eventManager.OnKnotEventCompleted();
        }
    }

    public void UpdateVisualManually()
    {
        if (activeVisual != null)
        {
            activeVisual.SetActive(!isCompleted);
        }

        if (completedVisual != null)
        {
            completedVisual.SetActive(isCompleted);
        }
    }
}
