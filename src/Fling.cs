using UnityEngine;

/// <summary>
/// A shape of the splash logo that is flung off the screen when the logo lands: it flies off at
/// velocity, spinning at spin degrees a second, pulled down by gravity, and stops after
/// flightTime seconds.
/// </summary>
public class Fling : MonoBehaviour
{
    public Vector2 velocity = new Vector2(300f, 600f);
    public float spin = 360f;
    public float gravity = 1500f;
    public float flightTime = 2f;

    private Vector2 currentVelocity;
    private float timer = -1f;

    public void StartAnimating()
    {
        currentVelocity = velocity;
        timer = 0f;
    }

    private void Update()
    {
        if (timer < 0f || timer >= flightTime)
        {
            return;
        }
        float dt = Time.deltaTime;
        timer += dt;
        currentVelocity.y -= gravity * dt;
        transform.localPosition += (Vector3)(currentVelocity * dt);
        transform.localEulerAngles = new Vector3(0f, 0f, spin * timer);
    }
}
