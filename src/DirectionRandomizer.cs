/*
 * Keeps switching a RotateOverTime to a random signed axis at 20 degrees per second, holding each
 * choice for 0.1 to 1 seconds.
 */
using UnityEngine;

public class DirectionRandomizer : MonoBehaviour
{
    [SerializeField] private RotateOverTime r;

    void OnEnable()
    {
        StartCoroutine(Randomize());
    }

    private System.Collections.IEnumerator Randomize()
    {
        while (true)
        {
            // Integer Random.Range excludes the upper bound, so axis is 0 to 3; a value of 3
            // matches no axis and gives zero speed, pausing the rotation.
            var axis = Random.Range(0, 4);
            var dir = Random.Range(0, 2);

            r.SetAmount(new Vector3(axis == 0 ? ((dir == 0) ? -1 : 1) : 0, axis == 1 ? ((dir == 0) ? -1 : 1) : 0, axis == 2 ? ((dir == 0) ? -1 : 1) : 0) * 20);
            yield return new WaitForSeconds(Random.Range(0.1f, 1f));
        }
    }
}
