/*
 * Drives a grid of LED bulbs as a scrolling or flashing text sign. Start walks the child hierarchy
 * once to build a flat, row-major bulb array, and Update depends on it. AddMessage turns a string
 * into a boolean bitmap using a font strip texture and queues it. Update plays only the front
 * message, one tick per timer expiry, then dequeues it or cycles it to the back. The queue, the
 * timer and speedUpMessage are shared by AddMessage, PurgeQueue and Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LEDDisplay : MonoBehaviour
{
	[SerializeField]
	protected Transform ledsHolder;

	public Texture2D textBitmap;
	public LEDBulb[] bulbs = new LEDBulb[0];
	private Queue<LEDMessage> messages = new Queue<LEDMessage>();


	/// <summary>
	/// Cached all-white glyph, built on first need and reused for every non-letter.
	/// </summary>
	private Color[] kBlankChar = new Color[0];
	private float timer;
	/// <summary>
	/// True while a newer message is waiting: ticks run twice as fast and advance speedUpIter
	/// instead of animIter.
	/// </summary>
	private bool speedUpMessage = false;

	public int DisplayWidth{ get; private set; }
	public int DisplayHeight{ get; private set; }
	protected int CharWidth{ get { return 6; } }
	protected int CharHeight{ get { return 8; } }




	void Start()
	{
		if( ledsHolder == null )
		{
			ledsHolder = this.gameObject.transform;
		}
		try {
			// Each child of ledsHolder is a row and each grandchild a bulb; the first row fixes
			// the width, so 3 rows of 20 give 60 bulbs, with row 1 column 4 at index 24.
			for( int i = 0; i < ledsHolder.childCount; i++)
			{
				var row = ledsHolder.GetChild(i);
				for( int j = 0; j < row.childCount; j++ )
				{
					if( bulbs.Length == 0 )
					{
						bulbs = new LEDBulb[row.childCount * ledsHolder.childCount];
						DisplayWidth = row.childCount;
						DisplayHeight = ledsHolder.childCount;
					}
					bulbs[j + (i * DisplayWidth)] = row.GetChild(j).GetComponent<LEDBulb>();
				}
			}
		} catch( System.Exception e ) {
			// Any exception during the walk deactivates the GameObject, so Update never runs on a
			// partial array.
			GameStateManager.LogError("Unable to initialize LEDDisplay[" + this.gameObject.name +"].  Reason: " + e.Message, null );
			ledsHolder = null;
			this.gameObject.SetActive(false);
		}
	}




	/// <summary>
	/// A missing font or a non-letter gives the white glyph, which AddMessage reads as unlit.
	/// </summary>
	private Color[] CharToBitmap( char character )
	{
		if( textBitmap == null || !char.IsLetter(character) )
		{
			if( kBlankChar.Length != CharWidth * CharHeight )
			{
				kBlankChar = new Color[CharWidth * CharHeight];
				for( int i = 0; i < kBlankChar.Length; i++ )
				{
					kBlankChar[i] = Color.white;
				}
			}
			return kBlankChar;
		}

		// Letters sit side by side from x=0, one per 6 columns, so 'c' becomes 'C' and starts at
		// 12.
		int startX = (char.ToUpper(character) - 'A') * CharWidth;
		return textBitmap.GetPixels(startX,0,CharWidth,CharHeight);
	}








	public LEDMessage AddMessage( string message )
	{
		if( textBitmap == null )
		{
			GameStateManager.LogError("textBitmap is not defined!",this.gameObject);
			return null;
		}

		LEDMessage lm = new LEDMessage();
		// Five leading blanks make the message scroll in from an empty display.
		message = "     " + message;

		lm.message = message;
		// The stride is the total column count: "HI" becomes 7 characters, 42 columns and 42×8
		// cells.
		lm.bitmapStride = message.Length * CharWidth;

		lm.bitmapMessage = new bool[lm.bitmapStride * CharHeight];
		for( int i = 0; i < message.Length; i++ )
		{
			var bitmap = CharToBitmap(message[i]);
			for( int j = 0; j < bitmap.Length; j++ )
			{
				int x = j % CharWidth + i*CharWidth;
				// GetPixels returns bottom row first, so rows are flipped against the texture
				// height; with height 8, j=0 lands on y=7.
				int y = Mathf.Max( textBitmap.height - Mathf.FloorToInt((float)j / (float)CharWidth) - 1,0);

				if( x >= lm.bitmapStride || y >= lm.bitmapMessage.Length/lm.bitmapStride )
				{
					continue;
				}
				// Dark pixels (red below 0.5) become lit cells.
				lm.bitmapMessage[y * lm.bitmapStride + x] = bitmap[j].r < 0.5f;
			}
		}

		// Adding while a message is playing speeds up the current one so the queue moves on
		// sooner.
		if( messages.Count > 0 )
		{
			speedUpMessage = true;
		}
		messages.Enqueue(lm);
		return lm;
	}

	public void PurgeQueue()
	{
		messages.Clear();
		timer = 0;
		speedUpMessage = false;
	}



	void Update()
	{
		if( messages.Count <= 0 )
		{
			return;
		}

			// Animate message
		timer -= Time.deltaTime;

		LEDMessage lm = messages.Peek();
		if( timer < 0 )
		{
			// A speed of 0.1 gives 0.05 seconds per tick while sped up.
			timer = lm.speed * (speedUpMessage ? 0.5f : 1.0f) ;


			if( speedUpMessage ){ lm.speedUpIter++;}
			else { lm.animIter++; }

			lm.FillDisplay(ref bulbs,DisplayWidth,DisplayHeight);
			if( lm.IsDone() )
			{
				speedUpMessage = false;
				messages.Dequeue();
				// Messages marked keepInQueue are reset and sent to the back, so they repeat
				// forever.
				if( lm.keepInQueue )
				{
					lm.Reset();
					messages.Enqueue(lm);
				}
			}
		}
	}






	/// <summary>
	/// Tuple-esque structure that associates:
	/// 1. Message
	/// 2. Bit Map representation of the message
	/// 3. Animation Mode
	/// 4. Holds animation state
	/// </summary>
	public class LEDMessage
	{
		public enum AnimMode
		{
			ShiftLeft,
			Flash
		}

		public string message = string.Empty;
		public bool[] bitmapMessage = new bool[0];
		public int bitmapStride;

		public AnimMode mode;
		public int animIter = 0;
		public int speedUpIter = 0;
		public float speed = 0.1f;

		/// <summary>
		/// Flash ends once animIter plus speedUpIter exceeds this count.
		/// </summary>
		public int animTarget = 0;

		public bool keepInQueue = false;




		public void Reset()
		{
			animIter = 0;
			speedUpIter = 0;
		}


		/// <summary>
		/// ShiftLeft ends after scrolling past the full stride (42 columns → done at animIter 43)
		/// or after speedUpIter has moved every row up and out.
		/// </summary>
		public bool IsDone()
		{
			switch( mode )
			{
				case AnimMode.ShiftLeft:
					return (animIter > bitmapStride) || (speedUpIter > bitmapMessage.Length/bitmapStride);
				case AnimMode.Flash:
					return (animIter + speedUpIter) > animTarget;
			}
			return true;
		}

		public void FillDisplay( ref LEDBulb[] bulbs, int width, int height )
		{
			switch( mode )
			{
				case AnimMode.ShiftLeft:
					for( int y = 0; y < Mathf.Min(height,bitmapMessage.Length/bitmapStride); y++ )
					{
						for( int x = 0; x < Mathf.Min(width,bitmapStride + animIter); x++ )
						{
							// The source column is offset by animIter, capped at the stride, and
							// the row by speedUpIter; indices past the bitmap are skipped and stay
							// dark.
							int idx = ((y + speedUpIter) * bitmapStride) + x + Mathf.Min(animIter,bitmapStride);
							if( idx < bitmapMessage.Length && bitmapMessage[idx] )
							{
								bulbs[(y*width)+x].Light(this.speed);
							}
						}
					}
					break;
				case AnimMode.Flash:
					// Odd ticks draw nothing, which makes the text flash.
					if( animIter % 2 == 1 ){ break; }
					for( int y = 0; y < Mathf.Min(height,bitmapMessage.Length/bitmapStride); y++ )
					{
						for( int x = 0; x < Mathf.Min(width,bitmapStride - width); x++ )
						{
							// Flash reads from column `width` onward, skipping the display-width
							// span at the start of the bitmap.
							if( bitmapMessage[y*bitmapStride + x + width] )
							{
								bulbs[(y*width)+x].Light(this.speed);
							}
						}
					}
					break;
			}
		}
	}
}
