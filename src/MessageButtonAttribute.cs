using UnityEngine;
using System;

/// <summary>
/// Puts an inspector button over a field that sends the named message to the component, e.g.
/// [MessageButton("PurgeReplays", true)]. A true runtimeOnly shows the button only while the game
/// runs. Several may sit on one field. It changes nothing at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class MessageButtonAttribute : PropertyAttribute
{
    public readonly string message;
    public readonly bool runtimeOnly;

    public MessageButtonAttribute(string message, bool runtimeOnly)
    {
        this.message = message;
        this.runtimeOnly = runtimeOnly;
    }
}
