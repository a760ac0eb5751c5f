/*
 * Shows a level's instruction clipboard as an overlay. On activation it snaps the clipboard down
 * to hideY, fills the pages from the level's image resource and XML description, then slides it up
 * to showY. StartMovingThread keeps a single MoveTowards coroutine running, and the clipboard
 * stays locked while it moves. MoveTowards unlocks the clipboard and clears movementThread when it
 * arrives, and Update waits for that null before moving INTRO to RUNNING or OUTRO to FINISHED. The
 * clipboard's final swipe pops the overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;

namespace GameStates
{
	public class OLInstruction : GameState
	{
		public ClipboardStack			clipboard;
		public InstructionStack			stack;
		public Ease.EaseTypes			slideEasing		= Ease.EaseTypes.CubicEaseInOut;
		/// <summary>
		/// Holds the running slide coroutine. It is null when no slide is in progress, and Update
		/// reads that as the transition being done.
		/// </summary>
		protected Coroutine				movementThread;
		public float					showY;
		public float					hideY			= -20f;
		public float					secondsToShow 	= 2f;
		public Image					wdidImage;
		/// <summary>
		/// MaskLogoToColor indexes this array: entries 0 to 3 match the four logo names it checks,
		/// in that order.
		/// </summary>
		public Sprite[]					logos			= new Sprite[ 4 ];
		public Image					corpLogo;
		public Text						corpName;
		public Text						productText;
		public Text						shippable0Name;
		public Text						shippable1Name;
		public Text						flavorText;
		public Text						quota0Text;
		public Text						maxCap0Text;
		public GameObject				shippable1;
		public Text						quota1Text;
		public Text						maxCap1Text;
		public TransformSlider			continueBtn;

		#region Unity_Functions
		private void Start()
		{
			// Subscribed once in Start, so a final swipe on the clipboard closes this overlay.
			clipboard.OnFinalSwipe += OnFinalSwipe;
		}
		private void OnEnable()
		{
			Debug.Log( ToString() + " Enabled" );
		}
		#endregion // Unity_Functions

		#region My_Functions
		private void OnFinalSwipe()
		{
			GameStateManager.Get().PopOverlay();
		}
		protected void Show()
		{
			// Show resets the clipboard and plays the continue button before sliding up; Hide only
			// hides the button and slides down.
			clipboard.Init();
			continueBtn.Play();
			StartMovingThread( showY );
		}
		protected void Hide()
		{
			continueBtn.Hide();
			StartMovingThread( hideY );
		}
		/// <summary>
		/// Compares names case-insensitively, so "LOGO_HD" also matches. Any other name, e.g.
		/// "logo_x", returns null, and PopulatePages treats that as a missing logo and makes the
		/// image transparent.
		/// </summary>
		private Sprite MaskLogoToColor( string logoName )
		{
			if( logoName.Equals( "logo_hd", StringComparison.OrdinalIgnoreCase ) )
			{
				return logos[0];
			}
			if( logoName.Equals( "logo_hf", StringComparison.OrdinalIgnoreCase ) )
			{
				return logos[1];
			}
			if( logoName.Equals( "logo_r", StringComparison.OrdinalIgnoreCase ) )
			{
				return logos[2];
			}
			if( logoName.Equals( "logo_s", StringComparison.OrdinalIgnoreCase ) )
			{
				return logos[3];
			}
			return null;
		}
		protected void PopulatePages( string levelPath )
		{
			// Takes the second '/'-separated segment as the level name, e.g. "Levels/Factory1"
			// gives "Factory1". A path with no '/' throws IndexOutOfRangeException.
			string levelName = levelPath.Split('/')[1].Trim();
			if( wdidImage != null )
			{
				// The quota and cap texts are filled only when the instruction image loads. If it
				// fails, the image is cleared and made transparent, and those texts keep their
				// earlier values.
				if( ResourceManager.Get().Load( "Instruction", levelPath, "Level" ) )
				{
					Texture2D t = ResourceManager.Get().FindPrefab<Texture2D>( "Instruction" );
					// The sprite covers the whole texture, with its pivot at the bottom-left
					// corner (Vector2.zero).
					Sprite s = Sprite.Create( t, new Rect( 0f, 0f, t.width, t.height ), Vector2.zero );
					s.name = "GEN_WDID_" + levelName;
					wdidImage.sprite = s;
					wdidImage.color = Color.white;

					quota0Text.text = GameStateManager.Get().GetShippable( 0 ).quota.ToString();
					maxCap0Text.text = GameStateManager.Get().GetShippable( 0 ).max.ToString();
					// The second product panel is shown only when GameStateManager reports a
					// shippable at index 1, and only then are its texts filled.
					shippable1.SetActive( GameStateManager.Get().GetShippable( 1 ) != null );
					if( shippable1.activeSelf )
					{
						quota1Text.text = GameStateManager.Get().GetShippable( 1 ).quota.ToString();
						maxCap1Text.text = GameStateManager.Get().GetShippable( 1 ).max.ToString();
					}
				}
				else
				{
					GameStateManager.Log( "Couldn't load Instruction image for this level, \"" + levelName + "\".  Skipping...", gameObject );
					wdidImage.sprite = null;
					wdidImage.color = Color.clear;
				}
			}
			InstructionDesc desc = null;
			// Cover page and flavor text come from an XML file at levelPath + "/InstructionDesc".
			// If loading fails, those UI fields keep whatever they showed before.
			if( OgmoLoader.LoadXML<InstructionDesc>( levelPath + "/InstructionDesc", out desc ) )
			{
				if( desc.CoverPage != null )
				{
					if( corpLogo != null )
					{
						corpLogo.sprite = MaskLogoToColor( desc.CoverPage.LogoName );
						if( corpLogo.sprite != null )
						{
							corpLogo.color = Color.white;
						}
						else
						{
							GameStateManager.Log( "Couldn't load CorpLogo for this level, \"" + levelName + "\".  Skipping...", gameObject );
							corpLogo.color = Color.clear;
						}
					}
					if( shippable0Name != null )
					{
						shippable0Name.text = desc.CoverPage.Shippable0;
					}
					if( shippable1Name != null )
					{
						shippable1Name.text = desc.CoverPage.Shippable1;
					}
					// The label is singular or plural depending on whether a second shippable name
					// is present.
					if( String.IsNullOrEmpty( desc.CoverPage.Shippable1 ) )
					{
						productText.text = "Product:";
					}
					else
					{
						productText.text = "Products:";
					}
				}
				if( desc.FlavorText != null && flavorText != null )
				{
					// Joins the trimmed body, a blank line and the signature, then strips tabs,
					// e.g. indentation carried over from the XML text.
					string textToDisplay = desc.FlavorText.Text.Trim() + "\n\n" + desc.FlavorText.Signed;
					flavorText.text = textToDisplay.Replace( "\t", String.Empty );
				}
			}
		}
		protected void StartMovingThread( float dest )
		{
			// Stops the previous slide so two coroutines never fight over the position. The new
			// slide starts from wherever the old one left the clipboard.
			if( movementThread != null )
			{
				StopCoroutine( movementThread );
			}
			clipboard.Lock = true;
			movementThread = StartCoroutine( MoveTowards( dest ) );
		}
		#endregion // My_Functions

		#region GameState
		public override void OnActivate( params object[] param )
		{
			// Snaps to hideY before Show, so the intro slide starts from the hidden position even
			// if the last outro was cut short.
			Vector2 initPos = clipboard.Rect.anchoredPosition;
			initPos.y = hideY;
			clipboard.Rect.anchoredPosition = initPos;

			base.OnActivate( param );
			// Pages are repopulated only when a level path is passed; otherwise the previous
			// content is shown again.
			if( param.Length > 0 )
			{
				string levelPath = param[ 0 ] as string;
				PopulatePages( levelPath );
			}
			Show();
		}
		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}
		public override void RequestOutro()
		{
			// Starts the slide down; the OUTRO case in Update waits for this slide to finish.
			Hide();
			base.RequestOutro();
		}
		public override void Update()
		{
			switch( CurrentStatus )
			{
				case Status.INTRO:
					if( clipboard == null )
					{
						// Without a clipboard there is nothing to show, so the overlay is popped
						// at once.
						GameStateManager.Get().PopOverlay();
					}
					// Is the clip board stack still transitioning?
					else if( movementThread == null )
					{
						CurrentStatus = Status.RUNNING;
					}
					break;
				case Status.OUTRO:
					// Wait until the intro is finished before you outro
					if( movementThread == null )
					{
						CurrentStatus = Status.FINISHED;
					}
					break;
			}
		}
		#endregion // GameState
		#region Coroutines
		protected IEnumerator MoveTowards( float yDest )
		{
			float yStart = clipboard.Rect.anchoredPosition.y;
			Vector2 newPos = clipboard.Rect.anchoredPosition;
			// Uses unscaled time so the slide still runs when timeScale is 0. Normalized time i /
			// secondsToShow is eased, then lerped from start to destination; e.g. from -20 to 0,
			// an eased 0.5 gives y = -10. If secondsToShow is 0 or less, the loop is skipped and
			// the clipboard snaps to the destination.
			for( float i = 0f; i < secondsToShow; i += Time.unscaledDeltaTime )
			{
				newPos.y = Mathf.Lerp( yStart, yDest, Ease.EnumToFunc( slideEasing )( i / secondsToShow, 0f, 1f, 1f ) );
				clipboard.Rect.anchoredPosition = newPos;
				yield return 0;
			}
			// The loop stops before reaching exactly 1, so the final position is set here.
			// Unlocking the clipboard and clearing movementThread is what lets Update advance the
			// status.
			newPos.y = yDest;
			clipboard.Rect.anchoredPosition = newPos;
			clipboard.Lock = false;
			movementThread = null;
		}
		#endregion // Coroutines
		public override string ToString()
		{
			return "OLInstruction";
		}
	}
}
