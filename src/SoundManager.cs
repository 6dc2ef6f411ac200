using UnityEngine;
using System.Collections.Generic;
using Lanroro;

/// <summary>
/// Placed in the scene with its clips; plays them by name, and nothing while the save has soundOff.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    public List<AudioClip> sounds = new List<AudioClip>();
    private AudioSource source;

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
    }

    public void PlaySound(string soundName)
    {
        UserData userData = FindObjectOfType(typeof(UserData)) as UserData;
        if (userData != null && userData.data.soundOff)
        {
            return;
        }

        foreach (var clip in sounds)
        {
            if (clip.name == soundName)
            {
                source.PlayOneShot(clip);
                return;
            }
        }
    }
}
