/*
 * Gives a corner a scale-up tween from 0.01 to full size each time it is enabled, and spawns
 * burstPrefab at its position when it is disabled. The frame check skips the burst for any disable
 * within ten frames of Awake, such as Clickable hiding freshly created corners.
 */
using UnityEngine;

public class CornerController : MonoBehaviour
{
    [SerializeField] private Transform scaler;
    [SerializeField] private GameObject burstPrefab;

    private int awakeFrame = -1;

    void Awake()
    {
        awakeFrame = Time.frameCount;
    }

    void OnEnable()
    {
        Go.killAllTweensWithTarget(scaler);
        scaler.localScale = Vector3.one * 0.01f;
        Go.to(scaler, 0.2f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.SineOut));
    }


    void OnDisable()
    {
        if (Time.frameCount > awakeFrame + 10)
        {
            Instantiate(burstPrefab, transform.position, transform.rotation);
        }
    }    
}
