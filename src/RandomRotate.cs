/*
 * Adds a random offset of up to plus or minus amt degrees per axis to the starting local rotation,
 * once in Awake.
 */
using UnityEngine;

public class RandomRotate : MonoBehaviour
{
    [SerializeField] private Vector3 amt = Vector3.zero;

    void Awake()
    {
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x + Random.Range(-amt.x, amt.x), transform.localEulerAngles.y + Random.Range(-amt.y, amt.y), transform.localEulerAngles.z + Random.Range(-amt.z, amt.z));
    }
}
