using UnityEngine;

/// <summary>
/// A PID controller that steers a value toward a target: each step reads both through delegates,
/// and writes back the value moved by the proportional, integral and derivative terms of the error.
/// </summary>
public class PID
{
    [System.Serializable]
    public class InitParams
    {
        public float Kp = 8.0f;
        public float Ki = 0.0f;
        public float Kd = 0.0f;
    }

    public delegate float Getfloat();
    public delegate void Setfloat(float value);

    private InitParams gains;
    private Getfloat current;
    private Getfloat target;
    private Setfloat output;
    private float integral;
    private float lastError;

    public PID(InitParams initParams, Getfloat currentValue, Getfloat targetValue, Setfloat outputValue)
    {
        Reassign(initParams, currentValue, targetValue, outputValue);
        Reset();
    }

    /// <summary>
    /// Swaps the gains and any delegate given; a null keeps the one in use.
    /// </summary>
    public void Reassign(InitParams initParams, Getfloat currentValue = null, Getfloat targetValue = null, Setfloat outputValue = null)
    {
        gains = initParams ?? gains ?? new InitParams();
        current = currentValue ?? current;
        target = targetValue ?? target;
        output = outputValue ?? output;
    }

    public void Reset()
    {
        integral = 0.0f;
        lastError = target() - current();
    }

    public void Compute()
    {
        Compute(Time.deltaTime);
    }

    public void Compute(float dt)
    {
        if (dt <= 0.0f)
        {
            return;
        }
        float value = current();
        float error = target() - value;
        integral += error * dt;
        float derivative = (error - lastError) / dt;
        lastError = error;
        output(value + (gains.Kp * error + gains.Ki * integral + gains.Kd * derivative) * dt);
    }
}
