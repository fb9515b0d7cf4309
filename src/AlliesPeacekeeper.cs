/*
 * Gives a unit two modes that its ability toggles between. Weapon mode moves at weaponRunSpeed and
 * can attack; shield mode moves at shieldWalkSpeed, cannot attack, and divides incoming damage by
 * damageReduction. The server flips shieldMode and the mode settings, plays the shield switch
 * clip, and holds useAnimations off until Update sees that clip finish. A client RPC then swaps
 * the visible model and ability icon and rebuilds the HUD. AttackTick replaces the base attack
 * with a raycast shot whose damage falls off with distance and carries on to units behind the
 * first one hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public class AlliesPeacekeeper : Unit {
    [SerializeField] Sprite weaponImage;
    [SerializeField] Sprite shieldImage;
    [SerializeField] GameObject weapon;
    [SerializeField] GameObject shield;

    [Header("Allies Peacekeeper")]
    [SerializeField] private NetworkVariable<bool> shieldMode = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [Header("Allies Peacekeeper Settings")]
    [SerializeField] private float weaponRunSpeed;
    [SerializeField] private float shieldWalkSpeed;
    [Header("Allies Peacekeeper Animations")]
    [SerializeField] private string weaponRun;
    [SerializeField] private string shieldWalk;
    [SerializeField] private string shieldSwitch;
    [SerializeField] private string shieldIdle;
    [SerializeField] private string weaponIdle;

    /// <summary>
    /// Cleared on each switch and set once the shield switch clip has played through, which
    /// releases WaitForTransition.
    /// </summary>
    private bool isAnimationFinished;

    public override void Update() {
        base.Update();
        if (IsHost) {
            if (!isAnimationFinished) {
                // normalizedTime reaches 1 at the end of the clip's first playthrough, so this
                // fires only while shieldSwitch is the recorded animation.
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && currentAnimation == shieldSwitch) {
                    isAnimationFinished = true;
                }
            }

            // A dead unit shows its weapon again instead of the shield.
            if (health.Value <= 0f) {
                shield.SetActive(false);
                weapon.SetActive(true);
            }
        }
    }

    public override IEnumerator AttackTick() {
        bool loop = true;
        while (loop) {
            if (useAnimations) {
                currentAnimation = attackAnimation;
            }
            if (unitScanTick != null) {
                StopCoroutine(unitScanTick);
                unitScanTick = null;
            }
            // Unit targets take priority over buildings. Each pass fires once and then waits
            // timeBetweenAttack, playing sounds 0 and 1 around the wait.
            if (attackingUnit != null && attackingBuilding == null) {
                if (!attackingUnit.unitIsDead.Value) {
                    transform.LookAt(attackingUnit.transform);
                    PlaySoundServerRpc(0);
                    Vector3 start = transform.position;
                    // The ray starts 2 units above the feet and reaches attackRadius plus 10; each
                    // hit collider that belongs to a unit deals damage.
                    Vector3 pos = new Vector3(start.x, start.y + 2, start.z);
                    RaycastHit[] hits;
                    hits = Physics.RaycastAll(pos, attackingUnit.transform.position - pos, attackRadius + 10f);
                    foreach (var hit in hits) {
                        float hitDistance = Vector3.Distance(hit.transform.position, start);
                        Unit hitUnit = hit.transform.gameObject.GetComponentInParent<Unit>();
                        if (hitUnit != null) {
                            // Damage is inversely proportional to distance: with baseDamage 10, a
                            // hit 5 units away takes 10 × 11 / 5 = 22, or 11 if the target has
                            // damage reduction 2 active.
                            float damage = (baseDamage * 11f) / hitDistance;
                            if (hitUnit.takeDamageReduction)
                                damage /= damageReduction;
                            hitUnit.health.Value -= damage;
                            Vector3 offset = new Vector3(hitUnit.transform.position.x, hitUnit.transform.position.y + 2, hitUnit.transform.position.z);
                            Rpcs.SpawnEffect("Blood Effect", offset, Quaternion.identity);

                            Vector3 targetPosition = hitUnit.transform.position;
                            // A second ray starts 0.1 units past the struck unit along the line of
                            // fire, so units further behind it are also damaged.
                            Vector3 secondRayStart = targetPosition + (targetPosition - start).normalized * 0.1f;
                            Vector3 secondRayDirection = secondRayStart - start;
                            RaycastHit[] secondHits;
                            secondHits = Physics.RaycastAll(secondRayStart, secondRayDirection, attackRadius + 10f);
                            foreach (var secondHit in secondHits) {
                                if (secondHit.collider.gameObject != hitUnit.gameObject) {
                                    Unit secondHitUnit = secondHit.transform.gameObject.GetComponentInParent<Unit>();
                                    if (secondHitUnit != null && secondHitUnit != this) {
                                        float secondHitDistance = Vector3.Distance(secondHit.transform.position, start);
                                        // Linear falloff reaching zero at attackRadius: with
                                        // baseDamage 10 and attackRadius 20, a unit 15 units away
                                        // takes 10 × (1 − 15/20) = 2.5.
                                        float multiplier = Mathf.Clamp01(1.0f - secondHitDistance / attackRadius);
                                        damage = baseDamage * multiplier;
                                        if (secondHitUnit.takeDamageReduction)
                                            damage /= damageReduction;
                                        secondHitUnit.health.Value -= damage;
                                        offset = new Vector3(secondHitUnit.transform.position.x, secondHitUnit.transform.position.y + 2, secondHitUnit.transform.position.z);
                                        Rpcs.SpawnEffect("Blood Effect", offset, Quaternion.identity);
                                    }
                                }
                            }
                        }
                    }
                    yield return new WaitForSeconds(timeBetweenAttack);
                    PlaySoundServerRpc(1);
                }
                else {
                    // A dead target is dropped, which ends the loop at the last check below.
                    attackingUnit = null;
                }
            }
            else if (attackingUnit == null && attackingBuilding != null) {
                if (!attackingBuilding.buildingIsDead.Value) {
                    transform.LookAt(attackingBuilding.transform);
                    PlaySoundServerRpc(0);
                    attackingBuilding.health.Value -= baseDamage;
                    yield return new WaitForSeconds(timeBetweenAttack);
                    PlaySoundServerRpc(1);
                }
                else {
                    attackingBuilding = null;
                }
            }

            // Mirrors the Update check without setting the field. The next two checks can end the
            // loop on a target that is still set but dead only once the shield switch clip has
            // finished.
            bool isAnimationFinishedTemp = false;
            if (!isAnimationFinished) {
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && currentAnimation == shieldSwitch) {
                    isAnimationFinishedTemp = true;
                }
            }

            if (attackingUnit != null && isAnimationFinishedTemp && attackingUnit.unitIsDead.Value) {
                attackTick = null;
                isAttacking = false;
                loop = false;
                break;
            }

            if (attackingBuilding != null && isAnimationFinishedTemp && attackingBuilding.buildingIsDead.Value) {
                attackTick = null;
                isAttacking = false;
                loop = false;
                break;
            }

            // With no target left, the coroutine clears its own handle and attacking flag so a new
            // attack can start.
            if (attackingUnit == null && attackingBuilding == null) {
                attackTick = null;
                isAttacking = false;
                loop = false;
                break;
            }
        }
    }

    public override void UseAbility() {
        // Asks the server to toggle the mode; the server ignores calls that fail SentByOwner.
        SwitchAbilityServerRpc(NetworkManager.Singleton.LocalClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    void SwitchAbilityServerRpc(ulong clientid, ServerRpcParams serverRpcParams = default) {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }
        if (!SentByOwner(serverRpcParams)) { return; }

        isAnimationFinished = false;

        // Leaving shield mode restores the weapon settings at once. Entering it plays the switch
        // clip and waits for its end through WaitForTransition.
        if (shieldMode.Value) {
            shieldMode.Value = false;
            moveAnimation = weaponRun;
            idleAnimation = weaponIdle;
            agent.speed = weaponRunSpeed;
            takeDamageReduction = false;
            unitCanAttack = true;
        }
        else {
            unitCanAttack = false;
            takeDamageReduction = true;
            agent.speed = shieldWalkSpeed;
            moveAnimation = shieldWalk;
            idleAnimation = shieldIdle;
            shieldMode.Value = true;
            currentAnimation = shieldSwitch;
            animator.Play(currentAnimation);
            StartCoroutine(WaitForTransition());
        }

        // The mode change goes to every connected client, so each one updates its copy of the
        // model and HUD.
        ClientRpcParams clientRpcParams = new ClientRpcParams {
            Send = new ClientRpcSendParams {
                TargetClientIds = NetworkManager.ConnectedClientsIds
            }
        };

        SwitchAbilityClientRpc(clientRpcParams);
    }

    IEnumerator WaitForTransition() {
        // While this is false, AttackTick does not overwrite currentAnimation, so the switch clip
        // can play out.
        useAnimations = false;
        yield return new WaitUntil(() => isAnimationFinished);
        useAnimations = true;
    }

    [ClientRpc]
    void SwitchAbilityClientRpc(ClientRpcParams clientRpcParams = default) {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        if ((IsClient && !IsHost) || (IsHost && IsClient)) {
            // After entering shield mode the icon shows the weapon, the mode the next switch
            // returns to; after leaving it, the icon shows the shield.
            if (shieldMode.Value) {
                weapon.SetActive(false);
                shield.SetActive(true);
                abilityImage = weaponImage;
            }
            else {
                weapon.SetActive(true);
                shield.SetActive(false);
                abilityImage = shieldImage;
            }
            // The selection HUD is torn down and rebuilt so the new icon appears.
            UI_PlayerHUD.instance.DeInitSelectedUI(true);
            UI_PlayerHUD.instance.InitSelectedUI(this, null, true);
        }
    }
}
