/*
 * Gives static access to shared assets (the corner prefab and the UI sounds) through a Settings
 * component. The component is loaded on first use from a Resources asset named Settings.
 */
using UnityEngine;

public class Settings : MonoBehaviour
{
    public static Settings Instance
    {
        get
        {
            if (instance == null)
            {
                // If no such asset exists, Resources.Load returns null and each static property
                // then throws a NullReferenceException when read.
                instance = Resources.Load<Settings>("Settings");
            }
            return instance;
        }
    }

    public static GameObject CornerPrefab => Instance.cornerPrefab;
    public static AudioClip ClickSound => Instance.clickSound;
    public static AudioClip GainFocusSound => Instance.gainFocusSound;
    public static AudioClip LostFocusSound => Instance.lostFocusSound;
    public static AudioClip TextSound => Instance.textSound;

    private static Settings instance;

    [SerializeField] private GameObject cornerPrefab;
    [SerializeField] private AudioClip clickSound;
    [SerializeField] private AudioClip gainFocusSound;
    [SerializeField] private AudioClip lostFocusSound;
    [SerializeField] private AudioClip textSound;    
}
