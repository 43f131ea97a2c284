/*
 * Moves one rock along the straight path defined by the RockDodgeMinigameManager, shifted sideways
 * by its own offset plus the manager's shared worldOffsetX. Init must run first, because it
 * computes where along the path the rock reaches the ship and where it leaves. Update advances the
 * rock while the manager plays, asks the manager once to resolve it at the ship point, and removes
 * and destroys it at the path end.
 */
using UnityEngine;

public class MovingRockObstacle : MonoBehaviour
{
    private RockDodgeMinigameManager manager;

    private float baseOffset;
    private float speed;

    private float traveledDistance;
    private float hitDistance;
    private float endDistance;

    private bool checkedHit;

    public void Init(RockDodgeMinigameManager manager, float baseOffset, float speed)
    {
        this.manager = manager;
        this.baseOffset = baseOffset;
        this.speed = speed;

        traveledDistance = 0f;
        checkedHit = false;

        // Both distances are projections onto RockPathDirection measured from RockPathStart, the
        // same axis that traveledDistance advances along.
        hitDistance = Vector3.Dot(
            manager.RockPathHit - manager.RockPathStart,
            manager.RockPathDirection
        );

        endDistance = Vector3.Dot(
            manager.RockPathEnd - manager.RockPathStart,
            manager.RockPathDirection
        );

        UpdatePosition();

        transform.rotation = Quaternion.Euler(
            Random.Range(-10f, 10f),
            Random.Range(0f, 360f),
            Random.Range(-10f, 10f)
        );

        float randomScale = Random.Range(0.8f, 1.5f);
        // Multiplies the prefab's existing scale by a factor between 0.8 and 1.5.
        transform.localScale *= randomScale;
    }

    private void Update()
    {
        if (manager == null || !manager.isPlaying)
        {
            return;
        }

        traveledDistance += speed * Time.deltaTime;
        UpdatePosition();

        // checkedHit makes sure the manager judges each rock only once.
        if (!checkedHit && traveledDistance >= hitDistance)
        {
            checkedHit = true;
            manager.ResolveRockAtShip(this);
        }

        if (traveledDistance >= endDistance)
        {
            manager.RemoveRockFromList(this);
            Destroy(gameObject);
        }
    }

    private void UpdatePosition()
    {
        if (manager == null)
        {
            return;
        }

        Vector3 pathPosition =
            manager.RockPathStart +
            manager.RockPathDirection * traveledDistance;

        // worldOffsetX is read every frame, so changing it shifts all rocks together.
        float totalOffset = baseOffset + manager.worldOffsetX;
        Vector3 sideOffset = manager.RockSideDirection * totalOffset;

        transform.position = pathPosition + sideOffset;
    }
}
