/*
 * Draws a Junction's state on screen by hooking the Junction's toggle, valid and invalid callbacks
 * in OnEnable and unhooking them in OnDisable. Port setters map Empty, Entry and Exit to sprite
 * indices on the matching port renderer. On a toggle it lights the port facing the new direction
 * and turns the sprite pivot toward it with an elastic eased coroutine. prevDir is the shared
 * state that both the port frames and the rotation choice read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Junction))]
public class JunctionRenderable : MonoBehaviour {
	public enum PortType {
		Empty,
		Entry,
		Exit
	}

	/******************************
	 * Logic and visuals
	 *****************************/

	public Junction logic;
	public SpeechRenderable speechBubble;

	public SpriteRenderer spriteRend;
	public Transform spriteRendPivot;

	[SerializeField]
	protected OgmoRenderable northPort;
	private PortType northPortType;

	[SerializeField]
	protected OgmoRenderable eastPort;
	private PortType eastPortType;

	[SerializeField]
	protected OgmoRenderable southPort;
	private PortType southPortType;

	[SerializeField]
	protected OgmoRenderable westPort;
	private PortType westPortType;

	[SerializeField]
	[ShowOnly]
	protected LogicCell.DirectionEnum prevDir = LogicCell.DirectionEnum.East;

	[SerializeField]
	[ShowOnly]
	protected Vector3 targetRotation = Vector3.zero;
	[Range(0.1f, 5.0f)]
	public float rotationDuration = 1.0f;

	public Squishable[] squishables = new Squishable[0];

	/// <summary>
	/// Fetches the sibling Junction on first use, so OnEnable works even when the field was left
	/// empty in the inspector.
	/// </summary>
	private Junction Logic {
		get {
			if (logic == null) {
				logic = GetComponent<Junction>();
			}
			return logic;
		}
	}

	public void OnValid() {
		if (speechBubble) {
			speechBubble.ShowValidatorBubble(true);
		}
	}

	public void OnInvalid() {
		if (speechBubble) {
			speechBubble.ShowValidatorBubble(false);
		}
	}

	public PortType NorthPort {
		get {
			return northPortType;
		}
		set {
			AssignPort(value, LogicCell.DirectionEnum.North, ref northPort);
			northPortType = value;
		}
	}
	public PortType EastPort {
		get {
			return eastPortType;
		}
		set {
			AssignPort(value, LogicCell.DirectionEnum.East, ref eastPort);
			eastPortType = value;
		}
	}
	public PortType SouthPort {
		get {
			return southPortType;
		}
		set {
			AssignPort(value, LogicCell.DirectionEnum.South, ref southPort);
			southPortType = value;
		}
	}
	public PortType WestPort {
		get {
			return westPortType;
		}
		set {
			AssignPort(value, LogicCell.DirectionEnum.West, ref westPort);
			westPortType = value;
		}
	}

	/// <summary>
	/// Empty hides the port sprite (-1) and Entry shows sprite 0. Exit shows sprite 1, with frame 1
	/// only when the port faces prevDir.
	/// </summary>
	private void AssignPort(PortType _type, LogicCell.DirectionEnum dir, ref OgmoRenderable port) {
		switch (_type) {
			case PortType.Empty: {
					port.ActiveSprite = -1;
					break;
				}
			case PortType.Entry: {
					port.ActiveSprite = 0;
					break;
				}
			case PortType.Exit: {
					port.ActiveSprite = 1;
					port.Frame = (prevDir == dir) ? 1 : 0;
					break;
				}
			default:
				break;
		}
	}

	public void OnToggle(LogicCell.DirectionEnum dir) {
		if (spriteRend == null) {
			return;
		}

		// While the junction is validating, the sprite is made clear and the toggle is otherwise
		// ignored, so prevDir keeps its old value.
		if (Logic.ShouldValidate) {
			spriteRend.color = Color.clear;
			return;
		}
		else {
			spriteRend.color = Color.white;
		}

		// Stops any running ease so two coroutines don't both write the pivot rotation.
		StopAllCoroutines();

		northPort.Frame = (dir == LogicCell.DirectionEnum.North) ? 1 : 0;
		eastPort.Frame = (dir == LogicCell.DirectionEnum.East) ? 1 : 0;
		southPort.Frame = (dir == LogicCell.DirectionEnum.South) ? 1 : 0;
		westPort.Frame = (dir == LogicCell.DirectionEnum.West) ? 1 : 0;

		switch (dir) {
			case LogicCell.DirectionEnum.North:
				targetRotation = new Vector3(0.0f, 0.0f, 90.0f);
				break;
			case LogicCell.DirectionEnum.West:
				targetRotation = new Vector3(0.0f, 0.0f, 180.0f);
				break;
			case LogicCell.DirectionEnum.South:
				targetRotation = new Vector3(0.0f, 0.0f, 270.0f);
				break;
			// East is 0 degrees when arriving from North and 360 degrees otherwise.
			default:
				targetRotation = (prevDir == LogicCell.DirectionEnum.North) ? Vector3.zero : new Vector3(0.0f, 0.0f, 360.0f);
				break;
		}

		// After Idle the pose snaps. A change of direction bounces and eases, and a repeated
		// direction leaves the rotation as it is.
		if (prevDir == LogicCell.DirectionEnum.Idle) {
			spriteRendPivot.localRotation = Quaternion.Euler(targetRotation);
		}
		else if (prevDir != dir) {
			foreach (Squishable squish in squishables) {
				squish.Bounce(new Vector2(1.1f, 1.2f));
			}
			StartCoroutine(EaseRotateFace());
		}

		prevDir = dir;
	}

	/// <summary>
	/// Time is clamped so the last sample is the ease at its end. Elastic easing overshoots 1,
	/// which SlerpUnclamped lets swing past the target, and the final assignment lands exactly on
	/// it.
	/// </summary>
	IEnumerator EaseRotateFace() {
		Quaternion prevRot = spriteRendPivot.localRotation;
		Quaternion destRot = Quaternion.Euler(targetRotation);

		float t = 0.0f, val = 0.0f;
		while (t < rotationDuration) {
			t += Time.deltaTime;
			val = Ease.ElasticEaseOut(Mathf.Clamp(t, 0.0f, rotationDuration), 0.0f, 1.0f, rotationDuration);

			spriteRendPivot.localRotation = Quaternion.SlerpUnclamped(prevRot, destRot, val);
			yield return 0;
		}

		spriteRendPivot.localRotation = destRot;
	}

	private void OnEnable() {
		Logic.RegisterOnToggle(OnToggle);
		Logic.OnValid = OnValid;
		Logic.OnInvalid = OnInvalid;

		// Seeds prevDir from the cell's current direction, so the first toggle eases from the real
		// pose.
		if (Logic.Cell != null) {
			prevDir = Logic.Cell.Direction;
		}
		else {
			prevDir = LogicCell.DirectionEnum.Idle;
		}
	}

	/// <summary>
	/// Clears the callbacks so the Junction stops calling a disabled renderer.
	/// </summary>
	private void OnDisable() {
		Logic.OnValid = null;
		Logic.OnInvalid = null;
		Logic.UnregisterOnToggle(OnToggle);
	}
}
