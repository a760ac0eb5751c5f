/*
 * Represents one entry in a level list: it holds a level path and display name, shows them in a
 * Text, and fades the text between base, selected and disabled colours. OnClick first invokes
 * OnDeselect and then selects this entry, so a handler that deselects every entry still leaves
 * this one selected. OnDeselect must be assigned before a click.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectEntry : MonoBehaviour 
{
	public UnityEngine.Events.UnityAction OnDeselect;
	public Text myText;

	[ShowOnly]
	public string levelPath = string.Empty;
	[ShowOnly]
	public string levelPrettyName = string.Empty;


		// Visual attributes
	private Color disabledColor = Color.grey;
	private Color baseColor = Color.white;
	private Color selectedColor = Color.red;
	public float timeToCrossfade = 0.1f;

		// Interaction
	[SerializeField]
	[ShowOnly]
	protected bool isSelected = false;
	[SerializeField]
	[ShowOnly]
	protected bool interactable = true;










		// Getter takes the pretty level name from the second segment of the level path
	public string levelName
	{
		get 
		{
			return GetPrettyNameFromPath(this.levelPath);
		}
	}

	/// <summary>
	/// Returns the segment after the first '/' up to the next one; a path with no '/' throws an
	/// index exception.
	/// </summary>
	public static string GetPrettyNameFromPath( string path )
	{
		return path.Split('/')[1];
	}

	public bool IsSelected
	{
		set
		{
			// Fades only on a real change while interactable, so a disabled entry keeps its grey.
			if( this.Interactable && this.isSelected != value )
			{
				this.myText.CrossFadeColor( value ? selectedColor : baseColor, timeToCrossfade, true, true );
			}
			this.isSelected = value;
		}
		get{ return this.isSelected; }
	}

	public bool Interactable
	{
		set
		{
			if( value == false )
			{
				// Disabling drops the selection without a fade; the fade below then goes to grey.
				this.isSelected = false;
			}
			this.myText.CrossFadeColor( value ? ( this.isSelected ? selectedColor : baseColor ) : disabledColor, timeToCrossfade, true, true );
			this.interactable = value;
		}
		get{ return this.interactable; }
	}

	public void AssignLevelPath( string path, string name )
	{
		this.levelPath = path;
		this.levelPrettyName = name;

		if( this.myText != null ) 
		{
			// Clearing the text lets Update rebuild it from the new path on the next frame.
			this.myText.text = string.Empty;
		}
	}






	public void OnClick()
	{
		if( this.Interactable )
		{
			this.OnDeselect.Invoke();
			this.IsSelected = true;
		}
	}

	public void Deselect()
	{
		this.IsSelected = false;
	}






	void OnEnable()
	{
		if( this.myText == null )
		{
			this.myText = this.GetComponent<Text>();
		}


		this.myText.text = this.ToString();
		this.IsSelected = false;

		// A zero-duration fade snaps straight to the base colour on enable, or the disabled one.
		this.myText.CrossFadeColor( this.Interactable ? baseColor : disabledColor, 0.0f, true, true );
	}

	void Update()
	{
		// Refills empty text once a path exists.
		if( this.myText.text.Length <= 0 && this.levelPath.Length > 0 )
		{
			this.myText.text = this.ToString();
		}
	}






	/// <summary>
	/// Empty until a path is assigned; otherwise "path - name".
	/// </summary>
	public override string ToString()
	{
		if( this.levelPath == string.Empty ) 
		{
			return string.Empty;
		}
		return this.levelPath + " - " + levelPrettyName;
	}
	




}
