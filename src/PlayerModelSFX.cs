/*
 * Serializable set of hurt and death audio clips for a player model.
 */
using UnityEngine;

[System.Serializable]
public class PlayerModelSFX
{
    public AudioClip[] hurtSfx;
    public AudioClip[] deathSfx;
}
