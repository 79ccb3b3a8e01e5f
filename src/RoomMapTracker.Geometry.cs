using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvreVan.REPO.ValuableTracker;

internal sealed partial class RoomMapTracker
{
    private void RefreshGeometry()
    {
        _regions.Clear();
        _activeRoomIds.Clear();
        foreach (RoomVolume volume in Object.FindObjectsOfType<RoomVolume>())
        {
            Collider[] colliders = volume.GetComponents<Collider>();
            // A volume without colliders has no footprint, so it makes no room.
            if (colliders.Length == 0)
            {
                continue;
            }

            Bounds[] regionBounds = Array.ConvertAll(colliders, GeometryBounds);
            Bounds bounds = regionBounds[0];
            foreach (Bounds region in regionBounds)
            {
                bounds.Encapsulate(region);
            }

            int id = volume.GetInstanceID();
            if (_rooms.TryGetValue(id, out RoomDefinition room))
            {
                room.Bounds = bounds;
            }
            else
            {
                room = new RoomDefinition(id, volume, bounds);
                _rooms.Add(id, room);
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                _regions.Add(new RoomRegion(volume, colliders[i], regionBounds[i], room));
            }

            _activeRoomIds.Add(id);
        }

        // Rooms whose volume is gone are dropped. Keys are copied first because removing from a
        // dictionary while enumerating it throws.
        foreach (int id in new List<int>(_rooms.Keys))
        {
            if (!_activeRoomIds.Contains(id))
            {
                _rooms.Remove(id);
            }
        }
    }

    private RoomDefinition ResolveRoom(Component source)
    {
        Vector3 position = source.transform.position;
        RoomDefinition best = null;
        float bestDistance = float.PositiveInfinity;
        foreach (RoomDefinition room in _rooms.Values)
        {
            if (FootprintContains(room, position, false))
            {
                Select(room, position, ref best, ref bestDistance);
            }
        }

        if (best != null)
        {
            return best;
        }

        // A valuable on a shelf lies just above or below its room: it belongs to a room of its own
        // module whose footprint holds it, within one layer height.
        Module module = source.GetComponentInParent<Module>();
        if (module == null)
        {
            return null;
        }

        foreach (RoomDefinition room in _rooms.Values)
        {
            if (room.Volume.Module == module && VerticalGap(position.y, room.Bounds) <= _layerHeight && FootprintContains(room, position, true))
            {
                SelectShelf(room, position, ref best, ref bestDistance);
            }
        }

        return best;
    }

    private bool FootprintContains(RoomDefinition room, Vector3 position, bool ignoreHeight)
    {
        foreach (RoomRegion region in _regions)
        {
            // Shapes other than a box test their world bounds, at the bounds' own height when
            // height is ignored.
            if (region.Room == room && (region.Collider is BoxCollider box
                ? InsideBox(box, position, ignoreHeight)
                : region.Bounds.Contains(ignoreHeight ? new Vector3(position.x, region.Bounds.center.y, position.z) : position)))
            {
                return true;
            }
        }

        return false;
    }
}
