using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Made on first use in the loaded scene, on its own GameObject, and made again after a scene
    /// load has destroyed it. Every sound plays through its AudioSource as a 2D sound.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("AudioManager").AddComponent<AudioManager>();
            }
            return instance;
        }
    }

    private static AudioManager instance;

    private AudioSource source;

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
    }

    public void PlaySound2D(AudioClip clip)
    {
        PlaySound2D(clip, 1f, 1f);
    }

    public void PlaySound2D(AudioClip clip, float volume, float pitch)
    {
        source.pitch = pitch;
        source.PlayOneShot(clip, volume);
    }
}
