/*
 * Inspector-editable pairing of a chat command string with the clip it plays.
 */
using UnityEngine;

[System.Serializable] 
public class VoxSound
{
    public string voxCommand;
    public AudioClip voxSound;
}
