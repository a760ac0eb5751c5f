/*
 * Shows one character on a split-flap tile by moving its quad's UVs over a character atlas.
 * CharToX and CharToY give the atlas column and row. ReassignUVs turns those into the four corner
 * UVs, offset by half a cell when isTop is set, and the CurrentChar setter applies them to the
 * mesh. Start builds the four-entry UV list and shows a space, so it must run before CurrentChar
 * is set.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SplitFlap : MonoBehaviour
{
	[SerializeField]
	private MeshFilter _filter;
	[SerializeField]
	private MeshRenderer _renderer;

	public bool isTop = false;
	/// <summary>
	/// MeshFilter.mesh gives this filter its own mesh instance, so UV edits affect only this flap.
	/// </summary>
	protected Mesh mesh
	{
		get
		{
			return _filter.mesh;
		}
	}

	public void SetMaterial(Material mat)
	{
		if(_renderer)
		{
			_renderer.sharedMaterial = mat;
		}
	}

	List<Vector2> uvs = new List<Vector2>();
	private readonly float  width = 0.1132813f;
	private readonly float height = 0.09f;

	private char currentChar = ' ';
	/// <summary>
	/// The setter upper-cases first and does nothing when the character is unchanged, so setting
	/// 'a' after 'A' costs no mesh update.
	/// </summary>
	public char CurrentChar { get { return currentChar; } set { if(char.ToUpper(value) != currentChar) { currentChar = char.ToUpper(value); ReassignUVs(currentChar); mesh.SetUVs(0, uvs); if(!_renderer.enabled) { _renderer.enabled = true; } } } }

	void Start ()
	{
		// Get the base quad.
		if(_filter == null)
		{
			_filter = GetComponent<MeshFilter>();
		}
		if(_renderer == null)
		{
			_renderer = GetComponent<MeshRenderer>();
		}

		// 0 - BL
		uvs.Add(Vector2.zero);
		//1 - TR
		uvs.Add(Vector2.one);
		// 2 - BR
		uvs.Add(new Vector2(1.0f,0.0f));
		// 3 - TL
		uvs.Add(new Vector2(0.0f,1.0f));

		ReassignUVs(' ');
		
		// Reassign.
		mesh.SetUVs(0, uvs);
		if(!_renderer.enabled)
		{
			_renderer.enabled = true;
		}

		// Set our current char.
		currentChar = ' ';
	}

	/// <summary>
	/// Columns run from 0 to 7; the default case also catches space and any unlisted character.
	/// </summary>
	public int CharToX(char letter)
	{
		switch(char.ToUpper(letter))
		{
			case '1':
			case '9':
			case 'D':
			case 'L':
			case 'T':
				return 7;
			case '0':
			case '8':
			case 'C':
			case 'K':
			case 'S':
				return 6;
			case '7':
			case 'B':
			case 'J':
			case 'R':
			case 'Z':
				return 5;
			case '6':
			case 'A':
			case 'I':
			case 'Q':
			case 'Y':
				return 4;
			case '5':
			case 'H':
			case 'P':
			case 'X':
			case '/':
				return 3;
			case '4':
			case 'G':
			case 'O':
			case 'W':
				return 2;
			case '3':
			case 'F':
			case 'N':
			case 'V':
				return 1;
			case '2':
			case 'E':
			case 'M':
			case 'U':
			default:
				return 0;
		}
	}
	/// <summary>
	/// Rows run from 0 to 4; together with CharToX, unlisted characters land in column 0 of row 4,
	/// a cell that no listed character uses.
	/// </summary>
	public int CharToY(char letter)
	{
		switch(char.ToUpper(letter))
		{
			case '2':
			case '3':
			case '4':
			case '5':
			case '6':
			case '7':
			case '8':
			case '9':
				return 0;
			case '0':
			case '1':
			case 'U':
			case 'V':
			case 'W':
			case 'X':
			case 'Y':
			case 'Z':
				return 1;
			case 'M':
			case 'N':
			case 'O':
			case 'P':
			case 'Q':
			case 'R':
			case 'S':
			case 'T':
				return 2;
			case 'E':
			case 'F':
			case 'G':
			case 'H':
			case 'I':
			case 'J':
			case 'K':
			case 'L':
				return 3;
			case '/':
			case 'A':
			case 'B':
			case 'C':
			case 'D':
			default:
				return 4;
		}
	}

	void ReassignUVs(char letter)
	{
		float x = CharToX(letter) * width;
		// Each row is two cell heights tall, bottom half first and top half second: 'A' (column 4,
		// row 4) starts at u ≈ 0.453 and v = 0.72, or v = 0.81 for the top flap.
		float y = CharToY(letter) * height * 2.0f + (isTop ? height : 0.0f);

		// 0 - BL
		uvs[0] = new Vector2(x, y);
		//1 - TR
		uvs[1] = new Vector2(x + width, y + height);
		// 2 - BR
		uvs[2] = new Vector2(x + width, y);
		// 3 - TL
		uvs[3] = new Vector2(x, y + height);
	}
}
