/*
 * Moves the local player's camera and tracks the terrain point under the cursor. Start decides
 * which object holds the static instance and turns off the camera and listener on other players'
 * objects. Update raycasts the cursor onto terrainMask, then pans when the cursor touches a screen
 * edge. MoveCamera and CameraHeight are driven by PlayerInputController's keys and scroll wheel.
 * Every movement clamps x and z to panLimit and height to the min and max.
 */
using System.Collections;

using UnityEngine;

using Unity.Netcode;

public class PlayerCamera : NetworkBehaviour{
    public static PlayerCamera instance;

    [SerializeField]
    float panSpeed = 20;
    [SerializeField]
    float panBorderThickness = 10;
    public Vector2 panLimit = new Vector2(9999, 9999);

    [SerializeField]
    float scrollSpeed = 20;
    [SerializeField]
    float cameraHeightMax = 100;
    [SerializeField]
    float cameraHeightMin = 20;

    [SerializeField]
    bool allowMouseMovement = false;

    [SerializeField]
    LayerMask terrainMask;
    /// <summary>
    /// Other scripts read this as the cursor's ground position; Raycast changes it only on a hit.
    /// </summary>
    public Vector3 terrainHitPoint;

    public Camera playerCamera;

    IEnumerator Start()
    {
        // Outside the editor, edge panning starts on; in the editor it keeps its serialized value.
        if (!Application.isEditor){ allowMouseMovement = true; }

        bool loop = true;
        float current = 0;
        int maxTime = 15;
        while (loop)
        {
            // The local player's object takes the instance, on the host too. A non-local object
            // while connected turns off its camera and listener, so only one of each is active.
            if (IsLocalPlayer && NetworkManager.Singleton.IsConnectedClient)
            {
                instance = this;
                Cursor.visible = true;
                loop = false;
            }
            else
            {
                // With no network manager or no connection, the object takes the instance anyway,
                // so the camera works offline.
                if(NetworkManager.Singleton == null || !NetworkManager.Singleton.IsConnectedClient) {
                    instance = this;
                } else { 
                    gameObject.GetComponentInChildren<Camera>().enabled = false;
                    gameObject.GetComponentInChildren<AudioListener>().enabled = false;
                }
                loop = false;
            }
            yield return new WaitForSeconds(0.1f);
            current += 0.1f;
            if(current >= maxTime) { loop = false; }
        }
    }

    void Update() {
        if (IsLocalPlayer) {
            // Raycast runs before panning, so the terrain point comes from the camera position
            // before this frame's pan.
            Raycast();
            if (allowMouseMovement)
            {
                Vector3 pos = transform.position;
                // Example: with a 1080-pixel screen and a border of 10, a cursor at y 1070 or
                // above moves forward by panSpeed times deltaTime.
                if (Input.mousePosition.y >= Screen.height - panBorderThickness)
                {
                    pos.z += panSpeed * Time.deltaTime;
                }
                if (Input.mousePosition.y <= panBorderThickness)
                {
                    pos.z -= panSpeed * Time.deltaTime;
                }
                if (Input.mousePosition.x <= panBorderThickness)
                {
                    pos.x -= panSpeed * Time.deltaTime;
                }
                if (Input.mousePosition.x >= Screen.width - panBorderThickness)
                {
                    pos.x += panSpeed * Time.deltaTime;
                }

                // Keeps x within ±panLimit.x and z within ±panLimit.y.
                pos.x = Mathf.Clamp(pos.x, -panLimit.x, panLimit.x);
                pos.z = Mathf.Clamp(pos.z, -panLimit.y, panLimit.y);

                transform.position = pos;
            }
        }
    }

    public void MoveCamera(Vector2 moveVector, float deltaTime) {
        Vector3 pos = transform.position;
        // Only the sign of each component matters, so a diagonal moves both axes at full panSpeed.
        if(moveVector.y > 0) {
            pos.z += panSpeed * deltaTime;
        }
        if(moveVector.y < 0) {
            pos.z -= panSpeed * deltaTime;
        }
        if(moveVector.x < 0) {
            pos.x -= panSpeed * deltaTime;
        }
        if(moveVector.x > 0) {
            pos.x += panSpeed * deltaTime;
        }
        pos.x = Mathf.Clamp(pos.x, -panLimit.x, panLimit.x);
        pos.z = Mathf.Clamp(pos.z, -panLimit.y, panLimit.y);
        transform.position = pos;
    }

    /// <summary>
    /// Scrolling up raises the camera; height stays between cameraHeightMin and cameraHeightMax.
    /// </summary>
    public void CameraHeight(float scrollWheel, float deltaTime) {
        Vector3 pos = transform.position;
        // Example: scroll 0.1, scrollSpeed 20 and a 0.02-second frame raise the camera by 0.04
        // before clamping.
        pos.y += scrollWheel * scrollSpeed * deltaTime;
        pos.y = Mathf.Clamp(pos.y, cameraHeightMin, cameraHeightMax);
        transform.position = pos;
    }

    void Raycast() {
        RaycastHit hit;
        // Only colliders on terrainMask count, at any distance.
        if (Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
        {
            terrainHitPoint = hit.point;
        }
    }

    /// <summary>
    /// Flips edge panning on or off; PlayerInputController calls it on F1.
    /// </summary>
    public void ToggleMouseMovement() {
        if(allowMouseMovement) {
            allowMouseMovement = false;
            return;
        }
        allowMouseMovement = true;
    }
}
