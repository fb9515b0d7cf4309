using UnityEngine;

using Unity.Netcode;

/// <summary>
/// basePointer is serialized but not read in this class.
/// </summary>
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
