/*
 * Static helpers that collect GameObjects by sphere overlap, by on-screen position or by UI
 * raycast at the mouse, and that tint every renderer under an object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Utilities
{
    // Objects of the colliders inside the sphere
    public static List<GameObject> GetGameObjectsInRadius(Vector3 position, float radius, LayerMask mask)
    {
        List<GameObject> gameObjects = new List<GameObject>();

        foreach (Collider collider in Physics.OverlapSphere(position, radius, mask))
        {
            // A GameObject with several colliders in the sphere is added once per collider, so the
            // list may repeat it.
            gameObjects.Add(collider.gameObject);
        }

        return gameObjects;
    }

    // Scene objects with a collider in front of the camera and on screen
    public static List<GameObject> FindObjects(Camera camera)
    {
        List<GameObject> gameObjects = new List<GameObject>();

        foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
        {
            Vector3 screenPoint = camera.WorldToScreenPoint(collider.transform.position);

            // z > 0 keeps points in front of the camera, and x and y must lie within the screen,
            // edges included. Only the collider's transform position is tested, not its bounds.
            if (screenPoint.z > 0 && screenPoint.x >= 0 && screenPoint.x <= Screen.width && screenPoint.y >= 0 && screenPoint.y <= Screen.height)
            {
                gameObjects.Add(collider.gameObject);
            }
        }

        return gameObjects;
    }

    // UI objects under the cursor, topmost first
    public static List<GameObject> RaycastMouse()
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        List<RaycastResult> results = new List<RaycastResult>();
        // Results come sorted with the topmost element first, and the list is empty when nothing
        // is under the cursor.
        EventSystem.current.RaycastAll(pointerData, results);

        List<GameObject> gameObjects = new List<GameObject>();

        foreach (RaycastResult result in results)
        {
            gameObjects.Add(result.gameObject);
        }

        return gameObjects;
    }

    public static void SetColorLocal(GameObject obj, Color color)
    {
        foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
        {
            // Reading material gives each renderer its own instance, so objects sharing the
            // material keep their colour.
            renderer.material.SetColor("_Color", color);
        }
    }
}
