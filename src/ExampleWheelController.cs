/*
 * Spins a rigidbody about its local x axis with the up and down arrow keys. It then passes the
 * scaled, clamped spin to a material's _MotionAmount float.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    Rigidbody m_Rigidbody;
    public float acceleration;
    public Renderer motionVectorRenderer;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The raised limit lets the spin reach the 100 rad/s that motionAmount is divided by
        // below.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        // Example: an angular velocity x of -30 gives 0.3, which is then clamped to 0.25; the sign
        // flip makes up-arrow spin positive.
        var motionAmount = -m_Rigidbody.angularVelocity.x / 100f;
        if (motionVectorRenderer)
        {
            // Accessing .material gives this renderer its own material instance.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAmount, -0.25f, 0.25f));
        }
    }
}
