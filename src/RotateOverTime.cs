/*
 * Rotates the object each frame in local space by speed degrees per second; SetAmount replaces
 * that speed.
 */
using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    [SerializeField] private Vector3 speed = Vector3.zero;

    void Update()
    {
        transform.Rotate(speed * Time.deltaTime, Space.Self);
    }

    public void SetAmount(Vector3 amt)
    {
        speed = amt;
    }
}
