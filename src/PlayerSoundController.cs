/*
 * Plays one of five audio clips on the local player's AudioSource, limited by a one-second
 * cooldown. PlaySound sets the clip and plays it unless the cooldown is running. It starts
 * CoolDown only if none is running, so the window counts from the first call, not the latest.
 */
using System.Collections;
using System.Collections.Generic;

using Unity.Netcode;

using UnityEngine;

public class PlayerSoundController : NetworkBehaviour{
    public static PlayerSoundController instance;
    
    [Header("References")]
    [SerializeField]
    AudioSource source;
    [Header("Allies Sounds")]
    [SerializeField]
    AudioClip alliesBuilding;
    [SerializeField]
    AudioClip alliesConstructionCompleted;
    [SerializeField]
    AudioClip alliesCanceled;
    [SerializeField]
    AudioClip alliesOnHold;
    [SerializeField]
    AudioClip alliesTraining;

    static float coolDownTime = 1f;
    bool canPlaySound = true;
    Coroutine cooldownTick;

    IEnumerator Start()
    {
        bool loop = true;
        float current = 0;
        int maxTime = 15;
        while (loop)
        {
            if(IsLocalPlayer){
                instance = this;
                loop = false;
            }
            yield return new WaitForSeconds(0.1f);
            current += 0.1f;
            if(current >= maxTime) { loop = false; }
        }
    }

    /// <summary>
    /// Index 0 to 4 picks the clip.
    /// </summary>
    public void PlaySound(int index, bool bypassCooldown){
        // An index outside 0 to 4 keeps the previous clip, which still plays.
        switch(index){
            case 0:
                source.clip = alliesBuilding;
                break;
            case 1:
                source.clip = alliesConstructionCompleted;
                break;
            case 2:
                source.clip = alliesCanceled;
                break;
            case 3:
                source.clip = alliesOnHold;
                break;
            case 4:
                source.clip = alliesTraining;
                break;
        }
        // Example: calls at 0 s and 0.5 s play once, since canPlaySound stays false until 1 s;
        // bypassCooldown plays regardless.
        if(canPlaySound || bypassCooldown){ source.Play(); }
        if(cooldownTick == null){ cooldownTick = StartCoroutine(CoolDown()); }
    }

    IEnumerator CoolDown(){
        canPlaySound = false;
        yield return new WaitForSeconds(coolDownTime);
        canPlaySound = true;
        // Clearing the handle lets the next PlaySound start a new cooldown.
        cooldownTick = null;
    }
}
