/*
 * Animates one split-flap digit that steps through twelve states: ' ', '/', then '0' to '9', and
 * back to ' '. Each flip writes the next character to the back flaps, rotates the top flap over a
 * timer, then copies the back flaps to the front. Setting Character moves the digit one flip at a
 * time towards the target. ForceNextChar jumps to its character in a single slower flip. IsDone
 * reports when no flip is running and the front shows the target.
 */
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplitFlapDigit : MonoBehaviour
{
	[SerializeField] 
	private SplitFlap frontTopFlap, frontBottomFlap;
	[SerializeField] 
	private SplitFlap backTopFlap, backBottomFlap;
	public Material matToUse;
	[SerializeField] 
	private Transform topFlapPivot;

	private static readonly char EMPTY_CHAR = '\0';
	public Vector3 startDir = Vector3.up, endDir = Vector3.down;
    private Quaternion rotation = new Quaternion();
	public float lastFlipTime = 0.5f;
    public float rotationTime = 0.1f;
    public float fastRotationTime = 0.08f;
    protected float timer = -1;
	protected float currentMaxRotTime = -1;
	/// <summary>
	/// Any other character assigned to Character becomes ' '.
	/// </summary>
	public bool IsValidChar(char character) => char.IsDigit(character) || character == '/';

	private char _character = ' ';
	public char Character
	{
		get => _character;
		set
		{
			_character = IsValidChar(value) ? value : ' ';
		}
	}

	private char _overrideChar = EMPTY_CHAR;
	public void ForceNextChar(char value)
	{
		// A forced value equal to the current target is ignored; an invalid one clears any pending
		// override.
		if (value != Character)
		{
			_overrideChar = IsValidChar(value) ? value : EMPTY_CHAR;
		}
	}

	public char NextChar(char currChar)
	{
		if (IsValidChar(currChar))
		{
			// Offsets from '/' give '/'=0, '0'=1 and '9'=10. So '9' goes to offset 11, which is
			// ':', above '9', and becomes ' '; ' ' then goes to '/'.
			currChar = (char)((((currChar - '/') + 1) % 12) + '/');
			if (currChar > '9')
			{
				currChar = ' ';
			}
		}
		else
		{
			if (currChar == ' ')
				currChar = '/';
		}
		return currChar;
	}
	/// <summary>
	/// Maps '/' to 0, '0' to 9 in order as 1 to 10, and ' ' to 11, matching the order NextChar
	/// steps through.
	/// </summary>
	public int CharToNum(char currentChar)
	{
		int result = (((currentChar - '/')) % 12) + '/';
		if (currentChar == ' ')
			result = '9' + 1;

		return result - '/';
	}
	
	public void NextChar(ref char currChar) => currChar = NextChar(currChar);

	private void Start()
	{
		rotation = Quaternion.FromToRotation(startDir, endDir);
		if (matToUse)
		{
			frontTopFlap.SetMaterial(matToUse);
			frontBottomFlap.SetMaterial(matToUse);
			backTopFlap.SetMaterial(matToUse);
			backBottomFlap.SetMaterial(matToUse);
		}
	}

	public bool IsDone()
	{
		return ((timer <= 0) && (frontTopFlap.CurrentChar == Character));
	}

	private void Update()
	{
		if (timer > 0)
		{
            // The rotation is recomputed each frame, so changes to startDir or endDir apply to a
            // flip already running.
            rotation = Quaternion.FromToRotation(startDir, endDir);
            timer -= Time.deltaTime;
			// Once the timer runs out, the front flaps take the back character and the pivot
			// returns flat, ready for the next flip.
			if (timer < 0) // Snap to new character 
			{
				frontTopFlap.CurrentChar = backTopFlap.CurrentChar;
				frontBottomFlap.CurrentChar = backBottomFlap.CurrentChar;
				topFlapPivot.localRotation = Quaternion.identity;
			}
			else if (Mathf.Approximately(lastFlipTime, currentMaxRotTime))
			{
				topFlapPivot.localRotation = Quaternion.Slerp(Quaternion.identity, rotation, Ease.BounceEaseOut(Mathf.Clamp01(1 - (Mathf.Max(timer, 0) / currentMaxRotTime)), 0, 1, 1));
			}
			else
			{
				topFlapPivot.localRotation = Quaternion.Slerp(Quaternion.identity, rotation, Ease.QuintEaseIn(Mathf.Clamp01(1 - (Mathf.Max(timer, 0) / currentMaxRotTime)), 0, 1, 1));
			}
		}
		else
		{
			if (_overrideChar != EMPTY_CHAR || frontTopFlap.CurrentChar != Character)
			{
				char charToUse = NextChar(frontTopFlap.CurrentChar);
				if (_overrideChar != EMPTY_CHAR)
				{
					charToUse = _overrideChar;
					Character = _overrideChar;
					_overrideChar = EMPTY_CHAR;
					// A forced character arrives in one flip, so it always gets the slow
					// final-flip timing.
					currentMaxRotTime = lastFlipTime;
				}
				else
				{
					int modNum = 12;
					// This counts the flips still needed. For example, current '0' (1) and target
					// '5' (6) give 5.
					int distance = Maths.Mod(CharToNum(Character) - CharToNum(frontTopFlap.CurrentChar), modNum);
					if (distance <= 1)
					{
						currentMaxRotTime = lastFlipTime;
					}
					else
					{
						// Longer runs flip faster: with distance 5, Lerp(0.1, 0.08, 5/6) gives
						// about 0.083 s per flip. Distances of 6 or more use fastRotationTime.
						currentMaxRotTime = Mathf.Lerp(rotationTime, fastRotationTime, Mathf.Clamp01((float)distance / (modNum / 2)));
					}
				}
				timer = currentMaxRotTime;
				backTopFlap.CurrentChar = charToUse;
				backBottomFlap.CurrentChar = charToUse;
			}
		}
	}
}
