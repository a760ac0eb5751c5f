using UnityEngine;

/// <summary>
/// Marks the pages of a level briefing on the instruction clipboard (OLInstruction's stack). The
/// pages themselves are swiped by the ClipboardStack; OLInstruction fills their texts.
/// </summary>
public class InstructionStack : MonoBehaviour
{
}
