/*
 * Stores the local player's copy of this component in the static instance when it starts.
 */
using UnityEngine;

using Unity.Netcode;

public class PlayerCursorController : NetworkBehaviour {
    [Header("Single Cursors")]
    [SerializeField]
    Texture2D basePointer;

    public static PlayerCursorController instance;

    void Start() {
        if(IsLocalPlayer){
            instance = this;
        }
    }
}
