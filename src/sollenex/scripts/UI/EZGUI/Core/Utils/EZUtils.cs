/*
 * Adds an extension that re-anchors an EZScreenPlacement to a new horizontal and vertical
 * alignment without moving it on screen. It records the world position, changes relativeTo, and
 * then passes the old position to WorldToScreenPos so the offset is worked out again for the new
 * anchor; an unchanged alignment returns early.
 */
using UnityEngine;

public static class EZScreenPlacementExtensions
{
    public static void ChangeParenting(this EZScreenPlacement placement,
                                       EZScreenPlacement.HORIZONTAL_ALIGN horizontal,
                                       EZScreenPlacement.VERTICAL_ALIGN vertical)
    {
        if (placement.relativeTo.horizontal == horizontal &&
            placement.relativeTo.vertical == vertical)
        {
            // we're already parented to the place we want
            return;
        }

        // orig pos
        Vector3 origPos = placement.transform.position;

        // chage the relativeTO
        placement.relativeTo.horizontal = horizontal;
        placement.relativeTo.vertical = vertical;

        placement.WorldToScreenPos(origPos);
    }
}
