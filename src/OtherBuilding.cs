using System.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A building's build-up: plays it, and when the forward one ends the server spawns the building
/// it becomes in its place and despawns this.
/// </summary>
public class OtherBuilding : NetworkBehaviour
{
    [Header("Details")]
    public NetworkVariable<NetworkString> assignedHwid = new(writePerm: NetworkVariableWritePermission.Server);

    public NetworkVariable<float> health = new(
        100,
        writePerm: NetworkVariableWritePermission.Server);

    [Header("Settings")]
    public bool playDefault = true;
    public float crushDistance;
    [SerializeField] private string buildingPrefab;

    [Header("References")]
    public GameObject miniMapObject;
    [SerializeField] private Animator animator;

    [Header("Animations")]
    [SerializeField] private string defaultAnimation;
    [SerializeField] private string backwardsAnimation;

    public void PlayAnimation()
    {
        if (playDefault)
        {
            animator.Play(defaultAnimation);
            StartCoroutine(WaitForBuildUp());
        }
        else
        {
            animator.Play(backwardsAnimation);
        }
    }

    private IEnumerator WaitForBuildUp()
    {
        yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);

        if (IsServer)
        {
            Rpcs.SpawnBuilding(buildingPrefab, (string)assignedHwid.Value, transform.position, transform.rotation, health.Value, true);
            Rpcs.DespawnObject(NetworkObjectId);
        }
    }
}
