/*
 * Draws one grid cell's layered sprite: a main SpriteRenderer plus chains of underlay and overlay
 * renderers, each fed from an AnimDefinition picked by ActiveSprite. Frames are advanced on each
 * metronome beat through AnimOccasionBeat and on each Unity frame through Update, UpdateAnim and
 * UpdateAnimOccasion. The "occasion" state (PreGame, Idle, Mistake, Tap and so on) picks which
 * tween moves the squishPivot transform and sets alpha. Setters either call RefreshSprite at once
 * or set spriteDirty, which Update then clears by refreshing. Init must bind a LogicCell and
 * register the beat ticker before beat-locked tweens and cell-based sounds can run, and OnEnable
 * resets the occasion to PreGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OgmoRenderable : PooledMonoBehaviour // Meant to be rendered as part of the Ogmo LevelEditor
{
   public enum FrameEnum { FRAME0, FRAME1, FRAME2, FRAME3 }

   #region Sorting
   /// <summary>
   /// Caches how the main renderer's sorting layer name ends; INVALID means not yet worked out.
   /// </summary>
   private enum BackgroundEnum
   {
      INVALID = -1,
      Background = 0,
      Foreground = 1,
      Neither = 2,
   }

   /// <summary>
   /// Base sorting order. Underlays draw at SortIndex, the main sprite at SortIndex plus the
   /// underlay count, and overlays one above that.
   /// </summary>
   [SerializeField] protected int sortIndex = 0;
   protected const int SORT_DEPTH = 3;
   /// <summary>
   /// Index into spriteDefs[ActiveSprite].sprites for the main renderer.
   /// </summary>
   [SerializeField][ShowOnly] protected int frame = 0;
   /// <summary>
   /// Set when an underlay or overlay frame changes; Update calls RefreshSprite while it is set. It
   /// starts true so the first Update draws.
   /// </summary>
   protected bool spriteDirty = true;


   private BackgroundEnum isBackgroundSprite = BackgroundEnum.INVALID;
   /// <summary>
   /// Index into spriteDefs; -1 shows nothing and clears every renderer in RefreshSprite.
   /// </summary>
   [SerializeField] protected int activeSprite = -1;
   /// <summary>
   /// Frame per underlay renderer, by layer index; -1 hides that layer, because
   /// UpdateSecondarySprites clears the sprite for any index below 0.
   /// </summary>
   [SerializeField] protected int[] underlayFrame = new[] { 0 };

   [SerializeField] protected int[] overlayFrame = new[] { 0 };

   [SerializeField] protected SpriteRenderer spriteRend;

   /// <summary>
   /// Receives tween position, rotation and scale. Repivot puts it at the pivot point and puts the
   /// renderers at the negated point.
   /// </summary>
   [SerializeField] protected Transform squishPivot;

   /// <summary>
   /// Seconds since the current occasion began. UpdateAnim advances it, and both the
   /// CurrentOccasion setter and OnBeatRegister reset it to 0.
   /// </summary>
   [SerializeField][ShowOnly] protected float TweenTimer;
   [SerializeField][ShowOnly] protected float LastBeat;
   /// <summary>
   /// Set by TriggerMistake and reduced by MistakeDecay per second in UpdateAnimOccasion; while
   /// positive it drives the default wobble.
   /// </summary>
   [SerializeField][ShowOnly] protected float MistakeMagnitude;
   /// <summary>
   /// Created once in Init. Its OnBeat runs AnimOccasionBeat, and it supplies total beats and
   /// elapsed time to the tweens.
   /// </summary>
   protected Metronome.Beat ticker;
   public AnimDefinition[] spriteDefs = new AnimDefinition[0];

   [SerializeField] protected SpriteRenderer[] underlayLayers = new[] { (SpriteRenderer)null };
   [SerializeField] protected SpriteRenderer[] overlayLayers = new[] { (SpriteRenderer)null };

   /// <summary>
   /// Bitwise OR of every occasion the active sprite's tweens handle, plus Mistake; rebuilt by
   /// InitOccasionFlags.
   /// </summary>
   [SerializeField][ShowOnly] protected TweenDefinition.OccasionEnum occasionFlags;
   [ShowOnly][SerializeField] protected TweenDefinition.OccasionEnum currentOccasion = TweenDefinition.OccasionEnum.PreGame;
   /// <summary>
   /// True when any underlay or overlay definition has a time-driven flipbook or an alpha tween;
   /// only then are secondary layers updated every frame.
   /// </summary>
   protected bool secondariesHaveAnim;
   /// <summary>
   /// When true, SetFrameMessage, SetFrameRandomly and SetAllFramesMessage do nothing.
   /// </summary>
   public bool ignoreSetFrameMessages;

   /// <summary>
   /// Works the value out once after each Init, from the sorting layer name's suffix; for example a
   /// layer named "WorldBackground" gives Background. If no renderer is found it stays INVALID and
   /// is tried again on the next call.
   /// </summary>
   private void UpdateIsBackgroundSprite()
   {
      if(isBackgroundSprite == BackgroundEnum.INVALID && SpriteRend != null)
      {
         if(SpriteRend.sortingLayerName.EndsWith("Background"))
         {
            isBackgroundSprite = BackgroundEnum.Background;
         }
         else if(SpriteRend.sortingLayerName.EndsWith("Foreground"))
         {
            isBackgroundSprite = BackgroundEnum.Foreground;
         }
         else
         {
            isBackgroundSprite = BackgroundEnum.Neither;
         }
      }
   }
   public bool IsBackgroundSprite()
   {
      UpdateIsBackgroundSprite();
      return isBackgroundSprite == BackgroundEnum.Background;
   }
   public bool IsForegroundSprite()
   {
      UpdateIsBackgroundSprite();
      return isBackgroundSprite == BackgroundEnum.Foreground;
   }

   /// <summary>
   /// The value is clamped to [-1, spriteDefs.Length - 1]: 7 with three definitions gives 2, and
   /// with an empty array every value gives -1. Setting the current index again returns early, so
   /// frames are not reset. A real change resets the main frame to 0, shows or hides every
   /// secondary layer, rebuilds the occasion flags and redraws.
   /// </summary>
   public virtual int ActiveSprite
   {
      get { return activeSprite; }
      set
      {
         int newIdx = Mathf.Clamp(value, -1, spriteDefs.Length - 1);
         if(activeSprite == newIdx)
         {
            return;
         }

         activeSprite = newIdx;

         // Writes the field directly, because the Frame setter returns early when ActiveSprite is
         // -1.
         frame = 0;
         for(int i = 0; i < UnderlayFrameCount; ++i)
         {
            // Every underlay layer starts at frame 0 if the new sprite has any top-level underlay,
            // and at -1 otherwise.
            SetUnderlayFrame(i, AnyUnderlayForSprite(newIdx) ? 0 : -1);
         }

         for(int i = 0; i < OverlayFrameCount; ++i)
         {
            SetOverlayFrame(i, AnyOverlayForSprite(newIdx) ? 0 : -1);
         }

         InitOccasionFlags();
         RefreshSprite();
      }
   }

   /// <summary>
   /// Negative values and the current value are ignored without redrawing.
   /// </summary>
   public int SortIndex
   {
      get { return sortIndex; }
      set
      {
         if(sortIndex == value || value < 0)
         {
            return;
         }
         sortIndex = value;
         RefreshSprite();
      }
   }

   /// <summary>
   /// Ignored while no sprite is active. Otherwise the value is clamped to the frame count, so 9
   /// with four sprites gives 3; RefreshSprite's catch path deals with any frame it cannot index.
   /// </summary>
   public int Frame
   {
      get { return frame; }
      set
      {
         if(ActiveSprite < 0)
         {
            return;
         }
         var max = spriteDefs[ActiveSprite].sprites.Length;
         int newFrame = Mathf.Clamp(value, 0, max - 1);

         if(frame == newFrame)
         {
            return;
         }

         frame = newFrame;
         RefreshSprite();
      }
   }

   /// <summary>
   /// Getter with side effects. When there are more underlay renderers than stored frames, it logs
   /// a warning, replaces the array with one full of -1 (hiding every layer) and marks the sprite
   /// dirty. A longer array is left as it is.
   /// </summary>
   public int UnderlayFrameCount
   {
      get
      {
         var layerCt = UnderlayLayerCount;
         if(layerCt > underlayFrame.Length)
         {
            GameStateManager.LogWarning(name + "::underlayFrame.Length[" + underlayFrame.Length + "] != retVal[" + layerCt + "]", gameObject);
            underlayFrame = new int[layerCt];
            for(int i = 0; i < underlayFrame.Length; ++i)
            {
               underlayFrame[i] = -1;
            }
            spriteDirty = true;
         }
         return layerCt;
      }
   }

   /// <summary>
   /// An index out of range reads as -1, the hidden value.
   /// </summary>
   public int GetUnderlayFrame(int layerIdx)
   {
      return (layerIdx >= 0 && layerIdx < underlayFrame.Length) ? underlayFrame[layerIdx] : -1;
   }

   /// <summary>
   /// Out-of-range layers are ignored. Only a real change marks the sprite dirty, and the redraw
   /// waits for the next Update.
   /// </summary>
   public void SetUnderlayFrame(int layerIdx, int frame)
   {
      if(layerIdx < 0 || layerIdx >= underlayFrame.Length)
      {
         return;
      }
      if(underlayFrame[layerIdx] != frame)
      {
         underlayFrame[layerIdx] = frame;
         spriteDirty = true;
      }
   }

   public void SetAllUnderlayFrames(int frame)
   {
      // The loop condition reads UnderlayFrameCount, which grows the array before the first index
      // is used.
      for(int i = 0; i < UnderlayFrameCount; ++i)
      {
         spriteDirty |= (underlayFrame[i] != frame);
         underlayFrame[i] = frame;
      }
   }

   /// <summary>
   /// Works the same way as UnderlayFrameCount, for overlay renderers and overlayFrame.
   /// </summary>
   public int OverlayFrameCount
   {
      get
      {
         var layerCt = OverlayLayerCount;
         if(layerCt > overlayFrame.Length)
         {
            GameStateManager.LogWarning(name + "::overlayFrame.Length[" + overlayFrame.Length + "] != retVal[" + layerCt + "]", gameObject);
            overlayFrame = new int[layerCt];
            for(int i = 0; i < overlayFrame.Length; ++i)
            {
               overlayFrame[i] = -1;
            }
            spriteDirty = true;
         }
         return layerCt;
      }
   }

   /// <summary>
   /// An index out of range reads as -1, the hidden value.
   /// </summary>
   public int GetOverlayFrame(int layerIdx)
   {
      return (layerIdx >= 0 && layerIdx < overlayFrame.Length) ? overlayFrame[layerIdx] : -1;
   }

   /// <summary>
   /// Out-of-range layers are ignored; a change marks the sprite dirty for the next Update.
   /// </summary>
   public void SetOverlayFrame(int layerIdx, int frame)
   {
      if(layerIdx < 0 || layerIdx >= overlayFrame.Length)
      {
         return;
      }
      if(overlayFrame[layerIdx] != frame)
      {
         overlayFrame[layerIdx] = frame;
         spriteDirty = true;
      }
   }

   public void SetAllOverlayFrames(int frame)
   {
      // The count is read first so that overlayFrame is grown before it is indexed.
      for(int i = 0; i < OverlayFrameCount; ++i)
      {
         spriteDirty |= (overlayFrame[i] != frame);
         overlayFrame[i] = frame;
      }
   }
   #endregion
   #region General OR Primary Frame
   /// <summary>
   /// Sets the main frame through Frame, so the value is clamped, unless ignoreSetFrameMessages is
   /// set.
   /// </summary>
   public virtual void SetFrameMessage(int frame)
   {
      if(!ignoreSetFrameMessages)
      {
         Frame = frame;
      }
   }

   /// <summary>
   /// Adds a random offset in [0, count - 2] (the integer Random.Range excludes its upper bound)
   /// and wraps. With four sprites at frame 3 and offset 2, the result is 5 % 4 = 1. An offset of 0
   /// can leave the frame unchanged.
   /// </summary>
   public void SetFrameRandomly()
   {
      if(!ignoreSetFrameMessages && spriteDefs[ActiveSprite] != null)
      {
         Frame = (Frame + UnityEngine.Random.Range(0, spriteDefs[ActiveSprite].sprites.Length - 1)) % spriteDefs[ActiveSprite].sprites.Length;
      }
   }

   /// <summary>
   /// Uses the top-level underlay definition's sprite count for every layer index. A layer at -1
   /// stays hidden because of the curFrame check.
   /// </summary>
   public void SetUnderlayFrameRandomly(int layerIdx)
   {
      var underlay = GetUnderlayDef();
      var curFrame = GetUnderlayFrame(layerIdx);
      if(underlay != null && curFrame >= 0)
      {
         int randomFrame = curFrame + UnityEngine.Random.Range(0, underlay.sprites.Length - 1);
         SetUnderlayFrame(layerIdx, randomFrame % underlay.sprites.Length);
      }
   }

   /// <summary>
   /// Mirrors SetUnderlayFrameRandomly for overlays; hidden layers are left alone.
   /// </summary>
   public void SetOverlayFrameRandomly(int layerIdx)
   {
      var overlay = GetOverlayDef();
      var curFrame = GetOverlayFrame(layerIdx);
      if(overlay != null && curFrame >= 0)
      {
         int randomFrame = curFrame + UnityEngine.Random.Range(0, overlay.sprites.Length - 1);
         SetOverlayFrame(layerIdx, randomFrame % overlay.sprites.Length);
      }
   }

   /// <summary>
   /// Secondary frames are stored without clamping, since UpdateSecondarySprites clamps them when
   /// drawing; the main frame is clamped by Frame.
   /// </summary>
   public virtual void SetAllFramesMessage(int frame)
   {
      if(ignoreSetFrameMessages)
      {
         return;
      }
      SetAllUnderlayFrames(frame);
      SetAllOverlayFrames(frame);
      Frame = frame;
   }
   #endregion

   #region Layer Accessors
   /// <summary>
   /// A null array counts as zero layers.
   /// </summary>
   public int UnderlayLayerCount { get { return (underlayLayers == null) ? 0 : underlayLayers.Length; } }

   /// <summary>
   /// Returns null when the array is null or the index is past its end.
   /// </summary>
   public SpriteRenderer GetUnderlayLayer(int layerIdx)
   {
      return (underlayLayers != null && layerIdx < underlayLayers.Length) ? underlayLayers[layerIdx] : null;
   }
   /// <summary>
   /// Looks up the SpriteRenderer on the same GameObject on first use. Repivot reads the field, not
   /// this property, so it needs the renderer assigned or fetched first.
   /// </summary>
   public SpriteRenderer SpriteRend
   {
      get
      {
         if(spriteRend == null)
         {
            spriteRend = GetComponent<SpriteRenderer>();
         }
         return spriteRend;
      }
   }


   /// <summary>
   /// A null array counts as zero layers.
   /// </summary>
   public int OverlayLayerCount { get { return (overlayLayers == null) ? 0 : overlayLayers.Length; } }

   public SpriteRenderer GetOverlayLayer(int layerIdx)
   {
      return (overlayLayers != null && layerIdx < overlayLayers.Length) ? overlayLayers[layerIdx] : null;
   }
   #endregion

   public Transform SquishPivot { get { return squishPivot; } }
   /// <summary>
   /// Acts only when no tween of the active sprite handles the current occasion. It then moves the
   /// main sprite to the point (.5, -.5), leaving the secondary layers where they are, and resets
   /// the pivot's transform.
   /// </summary>
   public void ForceResetSquishPivot()
   {
      if(squishPivot != null)
      {
         // The code treats INVALID as the empty flag set, so this test means that the current
         // occasion shares no flag with OccasionFlags.
         if((CurrentOccasion & OccasionFlags).Equals(TweenDefinition.OccasionEnum.INVALID))
         {
            var center = new Vector3(.5f, -.5f, 0);
            Repivot(center, false, false);
            squishPivot.localPosition = center;
            squishPivot.localRotation = Quaternion.identity;
            squishPivot.localScale = Vector3.one;
         }
      }
   }

   /// <summary>
   /// Goes through the CurrentOccasion setter, so during pregame the occasion becomes PreGame
   /// rather than Mistake; the magnitude is stored either way.
   /// </summary>
   public void TriggerMistake(float magnitude)
   {
      CurrentOccasion = TweenDefinition.OccasionEnum.Mistake;
      MistakeMagnitude = magnitude;
   }

   public TweenDefinition.OccasionEnum OccasionFlags { get { return occasionFlags; } }
   public bool HasAlphaTween { get { return secondariesHaveAnim; } }
   /// <summary>
   /// Mistake is always added once a sprite is active, so the default wobble in UpdateAnimOccasion
   /// can run without a Mistake tween. With no active sprite the flags stay INVALID and
   /// secondariesHaveAnim keeps its old value. When no secondary layer animates, every secondary
   /// renderer is made opaque white and set to frame 0 or -1, depending on whether a top-level
   /// definition exists.
   /// </summary>
   protected virtual void InitOccasionFlags()
   {
      occasionFlags = TweenDefinition.OccasionEnum.INVALID;
      if(ActiveSprite >= 0)
      {
         if(spriteDefs.Length > ActiveSprite && spriteDefs[ActiveSprite] != null)
         {
            foreach(var tween in spriteDefs[ActiveSprite].Tweens)
            {
               occasionFlags |= tween.Occasion;
            }

            occasionFlags |= TweenDefinition.OccasionEnum.Mistake;
         }
         else
         {
            GameStateManager.LogError("Uhhhhh...");
         }
         secondariesHaveAnim = false;
         var over = GetOverlayDef();
         var under = GetUnderlayDef();
         InitSecondariesHaveAnim(over);
         if(!secondariesHaveAnim)
         {
            InitSecondariesHaveAnim(under);
         }
         if(!secondariesHaveAnim)
         {
            for(int i = 0; i < OverlayLayerCount; ++i)
            {
               overlayLayers[i].color = new Color(1, 1, 1, 1);
               SetOverlayFrame(i, (over) ? 0 : -1);
            }

            for(int i = 0; i < UnderlayLayerCount; ++i)
            {
               underlayLayers[i].color = new Color(1, 1, 1, 1);
               SetUnderlayFrame(i, (under) ? 0 : -1);
            }
         }
      }
   }
   /// <summary>
   /// Searches a definition and, recursively, both its underlay and overlay children, stopping at
   /// the first hit. The flipbook-style test sits inside the tween loop, so a definition with no
   /// tweens never counts, whatever its style.
   /// </summary>
   protected void InitSecondariesHaveAnim(AnimDefinition anim)
   {
      if(anim == null)
      {
         return;
      }
      foreach(var tween in anim.Tweens)
      {
         if(anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimeConsecutive ||
            anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimePingPong)
         {
            secondariesHaveAnim = true;
            return;
         }
         foreach(var alpha in tween.TweenStack)
         {
            if(alpha.Type == TweenDefinition.Tween.TweenTypeEnum.Alpha)
            {
               secondariesHaveAnim = true;
               return;
            }
         }
      }

      InitSecondariesHaveAnim(anim.underlay);
      InitSecondariesHaveAnim(anim.overlay);
   }

   /// <summary>
   /// Any assignment of Tink plays the tink sound for the cell's X when Tink is in OccasionFlags.
   /// During pregame, every value except Tap, Tink and React is replaced by PreGame, and TweenTimer
   /// is left running. Otherwise the value is stored, the timer restarts, a Mistake occasion gets
   /// its rotation reset, and animated secondary layers get their alpha and frame recomputed at
   /// once.
   /// </summary>
   public TweenDefinition.OccasionEnum CurrentOccasion
   {
      get { return currentOccasion; }
      set
      {
         if(Cell != null && value == TweenDefinition.OccasionEnum.Tink)
         {
            if(!(value & OccasionFlags).Equals(TweenDefinition.OccasionEnum.INVALID))
            {
               GameStateManager.Get().PlayTinkSound(Cell.X);
            }
         }
         if(GameStateManager.IsInPreGame()
            && value != TweenDefinition.OccasionEnum.Tap
            && value != TweenDefinition.OccasionEnum.Tink
            && value != TweenDefinition.OccasionEnum.React)
         {
            currentOccasion = TweenDefinition.OccasionEnum.PreGame;
         }
         else
         {
            if(currentOccasion == TweenDefinition.OccasionEnum.Mistake)
            {
               ResetDefaultMistakeAnim();
            }
            currentOccasion = value;
            TweenTimer = 0;
            if(secondariesHaveAnim)
            {
               int oldFrame;
               var underlay = GetUnderlayDef();
               // Walks the definition chain and the layer index together, and stops when either
               // the chain or the layers run out.
               for(int i = 0; underlay != null && i < UnderlayFrameCount; underlay = underlay.underlay, ++i)
               {
                  oldFrame = GetUnderlayFrame(i);
                  SetUnderlayFrame(i, UpdateSecondaryTweens(underlay, GetUnderlayLayer(i), oldFrame));
               }
               var overlay = GetOverlayDef();
               for(int i = 0; overlay != null && i < OverlayFrameCount; overlay = overlay.overlay, ++i)
               {
                  oldFrame = GetOverlayFrame(i);
                  SetOverlayFrame(i, UpdateSecondaryTweens(overlay, GetOverlayLayer(i), oldFrame));
               }
            }
         }
      }
   }

   /// <summary>
   /// Needs both squishPivot and the spriteRend field. It also resets the pivot's rotation and
   /// scale.
   /// </summary>
   public virtual bool Repivot(Vector3 repivot, bool repivotUnderlay = true, bool repivotOverlay = true)
   {
      if(squishPivot != null && spriteRend != null)
      {
         if(repivotUnderlay && underlayLayers != null)
         {
            // Pivot offsets build up down the chain. With repivot (.5, -.5) and a matching
            // underlay tween pivot of (.1, 0), layer 0 sits at (-.4, .5). Layers past the end of
            // the chain keep the last offset.
            var origin = -repivot;
            var underlay = GetUnderlayDef();
            for(int i = 0; i < underlayLayers.Length; ++i)
            {
               if(underlay != null)
               {
                  foreach(var tween in underlay.Tweens)
                  {
                     if(tween.Occasion == CurrentOccasion)
                     {
                        origin += new Vector3(tween.Pivot.x, tween.Pivot.y, 0);
                        break;
                     }
                  }
                  underlay = underlay.underlay;
               }
               underlayLayers[i].transform.localPosition = origin;
            }
         }

         spriteRend.transform.localPosition = -repivot;

         if(repivotOverlay && overlayLayers != null)
         {
            var origin = -repivot;
            var overlay = GetOverlayDef();
            for(int i = 0; i < overlayLayers.Length; ++i)
            {
               if(overlay != null)
               {
                  foreach(var tween in overlay.Tweens)
                  {
                     if(tween.Occasion == CurrentOccasion)
                     {
                        origin += new Vector3(tween.Pivot.x, tween.Pivot.y, 0);
                        break;
                     }
                  }
                  overlay = overlay.overlay;
               }
               overlayLayers[i].transform.localPosition = origin;
            }
         }
         squishPivot.localPosition = repivot;
         squishPivot.localRotation = Quaternion.identity;
         squishPivot.localScale = Vector3.one;
         return true;
      }
      Debug.LogWarning("Unable to Repivot " + name
      + "; missing squishPivot[" + (squishPivot == null ? "(NULL)" : squishPivot.name)
      + "] or spriteRend[" + (spriteRend == null ? "(NULL)" : spriteRend.name) + "]"
      , gameObject);
      return false;
   }

   /// <summary>
   /// When the magnitude is used up, it switches to Idle. Otherwise the tilt weight is magnitude /
   /// (MistakeDecay * .5), clamped to 1: with decay 2 and magnitude .5, the sprite turns halfway
   /// toward a random angle in [-10, 10], picked anew each frame. Repivot resets the rotation, so
   /// the rotation is assigned after it.
   /// </summary>
   protected virtual void HandleDefaultMistakeAnim()
   {
      if(squishPivot == null)
      {
         return;
      }
      var q = Quaternion.identity;
      if(MistakeMagnitude <= 0)
      {
         CurrentOccasion = TweenDefinition.OccasionEnum.Idle;
      }
      else
      {
         float lerp = Mathf.Clamp01(MistakeMagnitude / (GameStateManager.Get().MistakeDecay * .5f));
         float angleOffs = Random.Range(-10f, 10f);
         q = Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(0, 0, angleOffs), lerp);
      }
      var squishPoint = new Vector2(.5f, -.5f);
      Repivot(squishPoint);
      squishPivot.localRotation = q;
      squishPivot.localPosition = squishPoint;
   }

   /// <summary>
   /// Only the rotation is undone, since the wobble changes nothing else.
   /// </summary>
   protected virtual void ResetDefaultMistakeAnim()
   {
      if(squishPivot == null)
      {
         return;
      }
      squishPivot.localRotation = Quaternion.identity;
   }

   /// <summary>
   /// Scratch fields for UpdateAnimOccasion, set to null after each pass.
   /// </summary>
   AnimDefinition _cachedUnderlayDef;
   AnimDefinition _cachedOverlayDef;
   TweenDefinition _cachedTween;
   /// <summary>
   /// Runs each frame while a sprite is active. First it updates animated secondary layers. Then it
   /// applies the first main tween whose occasion matches, and if none matches during Mistake it
   /// falls back to the default wobble.
   /// </summary>
   protected virtual void UpdateAnimOccasion()
   {
      if(secondariesHaveAnim)
      {
         int oldFrame;
         _cachedUnderlayDef = GetUnderlayDef();
         for(int i = 0; _cachedUnderlayDef != null && i < UnderlayLayerCount; ++i)
         {
            oldFrame = GetUnderlayFrame(i);
            SetUnderlayFrame(i, UpdateSecondaryTweens(_cachedUnderlayDef, GetUnderlayLayer(i), oldFrame));
            _cachedUnderlayDef = _cachedUnderlayDef.underlay;
         }
         _cachedUnderlayDef = null;

         _cachedOverlayDef = GetOverlayDef();
         for(int i = 0; _cachedOverlayDef != null && i < OverlayLayerCount; ++i)
         {
            oldFrame = GetOverlayFrame(i);
            SetOverlayFrame(i, UpdateSecondaryTweens(_cachedOverlayDef, GetOverlayLayer(i), oldFrame));
            _cachedOverlayDef = _cachedOverlayDef.overlay;
         }
         _cachedOverlayDef = null;
      }

      // Mistake always passes this test, because InitOccasionFlags always adds it.
      if(squishPivot == null || (CurrentOccasion & OccasionFlags).Equals(TweenDefinition.OccasionEnum.INVALID)) // No animation at all
      {
         return;
      }

      if(MistakeMagnitude > 0)
      {
         // With MistakeDecay 2, a magnitude of 1 reaches 0 after about half a second.
         MistakeMagnitude -= GameStateManager.Get().MistakeDecay * Time.deltaTime;
      }

      _cachedTween = null;
      for(int i = 0; i < spriteDefs[ActiveSprite].Tweens.Length; ++i)
      {
         _cachedTween = spriteDefs[ActiveSprite].Tweens[i];
         if(_cachedTween.Occasion == CurrentOccasion)
         {
            float percent = 0;
            // A beat-locked tween uses the fractional beat: 3.25 total beats gives .25. Before the
            // first beat, it shows the end pose only while TweenTimer is 0. Without a cell it
            // returns before applying anything.
            if(_cachedTween.IsToBeat)
            {
               if(Cell == null)
               {
                  return; // BAIL BAIL BAIL BAIL
               }
               if(ticker.GetTotalBeats() <= 0)
               {
                  percent = (TweenTimer > 0) ? 0 : 1;
               }
               else
               {
                  percent = ticker.GetTotalBeats() % 1f;
               }
            }
            else
            {
               // A duration of 0 counts as one second. For example, .3 s into a 1.2 s tween gives
               // .25.
               percent = TweenTimer / ((Mathf.Approximately(_cachedTween.DurationInSeconds, 0f)) ? 1f : _cachedTween.DurationInSeconds);

               // During pregame, the PreGame tween loops on Time.time rather than on TweenTimer.
               if(GameStateManager.IsInPreGame() && CurrentOccasion == TweenDefinition.OccasionEnum.PreGame)  // pregame tweens are only meant to be loops
               {
                  percent = (Time.time / ((Mathf.Approximately(_cachedTween.DurationInSeconds, 0f)) ? 1f : _cachedTween.DurationInSeconds)) % 1;
               }
               else
               {
                  // The switch to Idle restarts TweenTimer, but this frame still applies the old
                  // tween at the clamped percent.
                  if(CurrentOccasion == TweenDefinition.OccasionEnum.PreGame || percent > 1) // explicitly outside of gameplay, so set back to Idle when finished
                  {
                     CurrentOccasion = TweenDefinition.OccasionEnum.Idle;
                  }
               }
               percent = Mathf.Clamp01(percent);

               if(spriteDefs[ActiveSprite].flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimeConsecutive)
               {
                  // Spreads the percent across the frames: .4 with four sprites gives round(1.2) =
                  // 1.
                  Frame = Mathf.RoundToInt(percent * (spriteDefs[ActiveSprite].sprites.Length - 1));
               }
            }
            // Repivot runs before the transform is applied, because it resets rotation and scale.
            // The pivot is then added to the tween's position, so the motion is relative to the
            // pivot point.
            if(_cachedTween.AssignPivot)
            {
               Repivot(_cachedTween.Pivot, _cachedTween.RepivotUnderlay, _cachedTween.RepivotOverlay);
            }
            Vector3 outPosition, outScale;
            Quaternion outRotation;

            _cachedTween.GetTransformation(percent, out outPosition, out outRotation, out outScale);

            var outAlpha = _cachedTween.GetAlpha(percent);

            if(_cachedTween.AssignPivot)
            {
               outPosition.x += _cachedTween.Pivot.x;
               outPosition.y += _cachedTween.Pivot.y;
            }
            squishPivot.localPosition = outPosition;
            squishPivot.localRotation = outRotation;
            squishPivot.localScale = outScale;
            // Replaces any tint on the main renderer with white at the tween's alpha.
            spriteRend.color = new Color(1, 1, 1, outAlpha);
            return; // BAIL BAIL BAIL BAIL BAIL
         }
      }
      _cachedTween = null;

      if(CurrentOccasion == TweenDefinition.OccasionEnum.Mistake)
      {
         HandleDefaultMistakeAnim();
      }
   }

   /// <summary>
   /// Returns the frame for one secondary layer and sets that renderer's alpha; the result is -1
   /// when the definition or renderer is missing. Consecutive frames are not clamped here, because
   /// UpdateSecondarySprites clamps them when drawing. With no matching tween, the layer becomes
   /// opaque, and time-driven styles go back to frame 0.
   /// </summary>
   protected int UpdateSecondaryTweens(AnimDefinition anim, SpriteRenderer target, int frameTarget)
   {
      if(anim == null || target == null)
      {
         return -1;
      }
      foreach(var tween in anim.Tweens)
      {
         if(tween.Occasion == CurrentOccasion)
         {
            float percent = 0;
            if(tween.IsToBeat)
            {
               if(Cell == null)
               {
                  // Without a cell, the frame and colour are left as they were.
                  return frameTarget;
               }
               if(ticker.GetTotalBeats() <= 0)
               {
                  percent = (TweenTimer > 0) ? 0 : 1;
               }
               else
               {
                  percent = ticker.GetTotalBeats() % 1f;
               }
            }
            else
            {
               if(anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimeConsecutive)
               {
                  // Adds the cell's X to the time, so columns run out of phase: with a 4 s
                  // duration, X = 1 shifts the cycle by a quarter.
                  percent = (Time.unscaledTime + ((cell != null) ? cell.X : 0)) / ((Mathf.Approximately(tween.DurationInSeconds, 0f)) ? 1f : tween.DurationInSeconds);
               }
               else
               {
                  percent = TweenTimer / ((Mathf.Approximately(tween.DurationInSeconds, 0f)) ? 1f : tween.DurationInSeconds);
               }

               if(anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimePingPong)
               {
                  // Ping-pong is worked out from the unwrapped percent, so it keeps bouncing past
                  // 1.
                  frameTarget = Mathf.RoundToInt((anim.sprites.Length - 1) * Mathf.PingPong(percent, 1));
               }

               if(CurrentOccasion == TweenDefinition.OccasionEnum.PreGame || tween.Loop)
               {
                  percent %= 1;
               }

               if(anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimeConsecutive)
               {
                  frameTarget = Mathf.RoundToInt(percent * (anim.sprites.Length - 1));
               }

               percent = Mathf.Clamp01(percent);
            }
            float alpha = tween.GetAlpha(percent);
            target.color = new Color(1, 1, 1, alpha);
            return frameTarget;
         }
      }
      target.color = new Color(1, 1, 1, 1);
      if(anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimeConsecutive
         || anim.flipBookAnim == AnimDefinition.FlipBookAnimStyle.TweenTimePingPong)
      {
         frameTarget = 0;
      }
      return frameTarget;
   }

   /// <summary>
   /// Called by the ticker on each beat. Overlay and underlay layers are stepped using the
   /// top-level definition's style and sprite count for every layer index. A consecutive layer at
   /// -1 advances to 0 and so becomes visible.
   /// </summary>
   public void AnimOccasionBeat(Metronome ticker)
   {
      if(ActiveSprite >= 0 && spriteDefs[ActiveSprite] != null)
      {
         if(spriteDefs[ActiveSprite].flipBookAnim == AnimDefinition.FlipBookAnimStyle.OnBeatRandom)
         {
            SetFrameRandomly();
         }
         else if(spriteDefs[ActiveSprite].flipBookAnim == AnimDefinition.FlipBookAnimStyle.OnBeatConsecutive)
         {
            // Wraps around: frame 3 of four sprites goes to 0.
            Frame = (Frame + 1) % spriteDefs[ActiveSprite].sprites.Length;
         }

         var overlay = GetOverlayDef();
         for(int i = 0; i < OverlayLayerCount; ++i)
         {
            if(overlay != null)
            {
               if(overlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.OnBeatRandom)
               {
                  SetOverlayFrameRandomly(i);
               }
               else if(overlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.OnBeatConsecutive)
               {
                  SetOverlayFrame(i, (GetOverlayFrame(i) + 1) % overlay.sprites.Length);
               }
            }
         }

         var underlay = GetUnderlayDef();
         for(int i = 0; i < UnderlayLayerCount; ++i)
         {
            if(underlay != null)
            {
               if(underlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.OnBeatRandom)
               {
                  SetUnderlayFrameRandomly(i);
               }
               else if(underlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.OnBeatConsecutive)
               {
                  SetUnderlayFrame(i, (GetUnderlayFrame(i) + 1) % underlay.sprites.Length);
               }
            }
         }
      }
      // turn back into Idle.
      if(currentOccasion == TweenDefinition.OccasionEnum.PreGame && !GameStateManager.IsInPreGame())
      {
         CurrentOccasion = TweenDefinition.OccasionEnum.Idle;
      }
      else if(ActiveSprite >= 0)
      {
         foreach(var tween in spriteDefs[ActiveSprite].Tweens)
         {
            if(tween != null && tween.Occasion == currentOccasion && tween.IsToBeat)
            {
               CurrentOccasion = TweenDefinition.OccasionEnum.Idle;
               return;
            }
         }
      }
   }

   /// <summary>
   /// Coroutine that eases squishPivot's x and y scale with a bounce from `from` to `to`, taking
   /// 1/speed seconds per segment (speed 2 gives .5 s). It snaps to each target, then goes on
   /// through andThen in order. With no andThen it ends after the first segment.
   /// </summary>
   public IEnumerator TransformFromTo(float speed, Vector3 from, Vector3 to, params Vector3[] andThen)
   {
      var current = from;
      var dest = to;
      float timer = 0;
      int vargsIter = -1;
      do
      {
         while(timer <= 1)
         {
            current.x = Ease.BounceEaseOut(timer, from.x, to.x - from.x, 1);
            current.y = Ease.BounceEaseOut(timer, from.y, to.y - from.y, 1);

            squishPivot.localScale = current;

            timer += Time.deltaTime * speed;
            yield return 0;
         }
         squishPivot.localScale = dest;
         if(++vargsIter < andThen.Length)
         {
            current = dest;
            dest = andThen[vargsIter];
            from = current;
            to = dest;
            timer = 0;
         }
      }
      while(vargsIter < andThen.Length);
   }

   #region Sprite Stuff
   /// <summary>
   /// Set by Init and cleared by OnDisable. Beat-locked tweens, tink sounds and the column phase
   /// offset all need it.
   /// </summary>
   protected LogicCell cell;
   public LogicCell Cell { get { return cell; } }

   /// <summary>
   /// _cell must not be null, since it is used right away. A previous cell and metronome
   /// registration are released first. When the frame arrays are too short they end up sized to the
   /// layer count and filled with zeros. Setting ActiveSprite to -1 does nothing if it is already
   /// -1. The ticker is built once but registered on every call.
   /// </summary>
   public virtual void Init(LogicCell _cell)
   {
      if(cell != null)
      {
         cell.UnregisterRenderable(this);
         ticker.UnregisterWithMetronome();
      }
      cell = _cell;

      cell.RegisterRenderable(this);

      // Reading UnderlayFrameCount here first refills the array with -1 and logs a warning, and
      // then the new zero-filled array replaces it.
      if(underlayFrame.Length < UnderlayLayerCount)
      {
         underlayFrame = new int[UnderlayFrameCount];
      }
      for(int i = 0; i < UnderlayLayerCount; ++i)
      {
         underlayLayers[i].enabled = true;
      }
      if(overlayFrame.Length < OverlayLayerCount)
      {
         overlayFrame = new int[OverlayLayerCount];
      }
      for(int i = 0; i < OverlayLayerCount; ++i)
      {
         overlayLayers[i].enabled = true;
      }


      ActiveSprite = -1;
      if(ticker == null)
      {
         ticker = new Metronome.Beat("OgmoRenderable[" + name + "]::(" + cell.X + "," + cell.Y + ")");
         ticker.OnBeat += AnimOccasionBeat;
         ticker.OnRegister += OnBeatRegister;
      }

      ticker.RegisterWithMetronome();

      isBackgroundSprite = BackgroundEnum.INVALID;

      if(squishPivot != null)
      {
         squishPivot.localRotation = Quaternion.identity;
         squishPivot.localScale = Vector3.one;
      }

      RefreshSprite();
   }

   /// <summary>
   /// Restarts TweenTimer when the ticker registers with a metronome.
   /// </summary>
   public void OnBeatRegister(Metronome beat)
   {
      TweenTimer = 0;
   }

   /// <summary>
   /// Writes the field directly, skipping the setter's sound, pregame check and timer reset.
   /// </summary>
   public virtual void OnEnable()
   {
      currentOccasion = TweenDefinition.OccasionEnum.PreGame;
      InitOccasionFlags();
   }

   /// <summary>
   /// Clearing cell means a later Init does not unregister a second time. The ticker is removed
   /// from GameStateManager's ticker, not with UnregisterWithMetronome.
   /// </summary>
   public virtual void OnDisable()
   {
      if(cell != null)
      {
         cell.UnregisterRenderable(this);
         cell = null;
         if(GameStateManager.GetTicker() != null)
         {
            GameStateManager.GetTicker().UnregisterOnTick(ticker);
         }
      }
   }
   #endregion

   /// <summary>
   /// Any exception, such as a frame outside the sprite array, clears every renderer and logs an
   /// error, and the method returns false. spriteDirty is cleared in every case, so a failed
   /// refresh is not retried until something marks the sprite dirty again.
   /// </summary>
   protected virtual bool RefreshSprite()
   {
      if(ActiveSprite < 0)
      {
         SpriteRend.sprite = null;
         for(int i = 0; i < underlayLayers.Length; ++i)
         {
            underlayLayers[i].sprite = null;
         }
         for(int i = 0; i < overlayLayers.Length; ++i)
         {
            overlayLayers[i].sprite = null;
         }
         spriteDirty = false;
         return true;
      }
      bool ret = false;
      try
      {
         SpriteRend.sprite = spriteDefs[ActiveSprite].sprites[Frame];
         // The main sprite's sorting order is SortIndex plus the underlay count, so it sorts above
         // the underlays and below the overlays. For example, SortIndex 2 with 3 underlay layers
         // gives order 5.
         SpriteRend.sortingOrder = SortIndex + (UnderlayFrameCount);

         var curDef = spriteDefs[ActiveSprite];
         for(int i = 0; i < UnderlayLayerCount; ++i)
         {
            if(HasUnderlay(i))
            {
               // curDef moves down the chain only when layer i is present, so each layer reads the
               // sprites of the definition at its own depth.
               UpdateSecondarySprites(GetUnderlayFrame(i), ref underlayLayers[i], ref curDef.underlay.sprites, 0, curDef.underlayLayerOverride);
               curDef = curDef.underlay;
            }
         }

         curDef = spriteDefs[ActiveSprite];
         for(int i = 0; i < OverlayLayerCount; ++i)
         {
            if(HasOverlay(i))
            {
               // Overlays sort one above the main sprite: with SortIndex 2 and three underlays,
               // the underlays are at 2, the main sprite at 5 and the overlays at 6.
               UpdateSecondarySprites(GetOverlayFrame(i), ref overlayLayers[i], ref curDef.overlay.sprites, UnderlayFrameCount + 1, curDef.overlayLayerOverride);
               curDef = curDef.overlay;
            }
         }
         ret = true;
      }
      catch(System.Exception)
      {
         if(SpriteRend)
         {
            SpriteRend.sprite = null;
         }
         SpriteRenderer renderer;
         for(int i = 0; i < UnderlayLayerCount; ++i)
         {
            renderer = GetUnderlayLayer(i);
            if(renderer != null)
            {
               renderer.sprite = null;
            }
         }
         for(int i = 0; i < OverlayLayerCount; ++i)
         {
            renderer = GetOverlayLayer(i);
            if(renderer != null)
            {
               renderer.sprite = null;
            }
         }
         GameStateManager.LogError("Attempting to assign frame (" + Frame + ") outside of spriteTable range (size:" + spriteDefs[ActiveSprite].sprites.Length + ")", gameObject);
      }
      spriteDirty = false;
      return ret;
   }
   public bool HasUnderlay(int layerIndex) { return HasUnderlayForSprite(layerIndex, ActiveSprite); }
   /// <summary>
   /// True when the sprite index is valid, a renderer exists at layerIndex, and the chain has a
   /// definition with at least one sprite at that depth. For example, layerIndex 2 needs the third
   /// underlay in the chain.
   /// </summary>
   public bool HasUnderlayForSprite(int layerIndex, int spriteIdx)
   {
      var underlay = GetUnderlayDef(spriteIdx);
      if(spriteIdx >= 0 && spriteIdx < spriteDefs.Length && GetUnderlayLayer(layerIndex) != null && underlay != null)
      {
         for(int i = 0; i < layerIndex; ++i)
         {
            if(underlay.underlay == null)
            {
               return false;
            }
            underlay = underlay.underlay;
         }
         // At this point, underlay should either be NULL or a valid AnimDef.
         return (underlay != null) && (underlay.sprites != null && underlay.sprites.Length > 0);
      }
      return false;
   }

   /// <summary>
   /// Checks only the top-level underlay's sprites and whether any underlay renderer exists; deeper
   /// levels are not checked.
   /// </summary>
   public bool AnyUnderlayForSprite(int spriteIdx)
   {
      if(spriteIdx >= 0 && spriteIdx < spriteDefs.Length && GetUnderlayDef(spriteIdx) != null && GetUnderlayDef(spriteIdx).sprites.Length > 0)
      {
         for(int i = 0; i < underlayLayers.Length; ++i)
         {
            if(GetUnderlayLayer(i) != null)
            {
               return true;
            }
         }
      }
      return false;
   }

   public bool HasOverlay(int layerIndex) { return HasOverlayForSprite(layerIndex, ActiveSprite); }
   public bool HasOverlayForSprite(int layerIndex, int spriteIdx)
   {
      var overlay = GetOverlayDef(spriteIdx);
      if(spriteIdx >= 0 && spriteIdx < spriteDefs.Length && GetOverlayLayer(layerIndex) != null && overlay != null)
      {
         for(int i = 0; i < layerIndex; ++i)
         {
            if(overlay.overlay == null)
            {
               return false;
            }
            overlay = overlay.overlay;
         }
         // At this point, overlay should either be NULL or a valid AnimDef.
         return (overlay != null && (overlay.sprites != null && overlay.sprites.Length > 0));
      }
      return false;
   }

   /// <summary>
   /// Checks only the top-level overlay's sprites and whether any overlay renderer exists.
   /// </summary>
   public bool AnyOverlayForSprite(int spriteIdx)
   {
      if(spriteIdx >= 0 && spriteIdx < spriteDefs.Length && GetOverlayDef(spriteIdx) != null && GetOverlayDef(spriteIdx).sprites.Length > 0)
      {
         for(int i = 0; i < overlayLayers.Length; ++i)
         {
            if(GetOverlayLayer(i) != null)
            {
               return true;
            }
         }
      }
      return false;
   }

   #region AnimDefinition Recursion Accessors
   ///
   /// Gets top-level underlay for specified sprite idx if available,
   /// otherwise returns null.
   ///
   public virtual AnimDefinition GetUnderlayDef(int spriteIdx)
   {
      return (spriteIdx >= 0 && spriteIdx < spriteDefs.Length && spriteDefs[spriteIdx] != null) ? spriteDefs[spriteIdx].underlay : null;
   }
   ///
   /// Gets top-level underlay for current sprite idx if available,
   /// otherwise returns null.
   ///
   public AnimDefinition GetUnderlayDef()
   {
      return GetUnderlayDef(ActiveSprite);
   }

   /// <summary>
   /// Counts the chain: underlay, then its underlay, then null gives 2.
   /// </summary>
   public int GetUnderlayDepth()
   {
      var anim = GetUnderlayDef();
      int d = 0;
      for(; anim != null; anim = anim.underlay)
      {
         ++d;
      }
      return d;
   }

   ///
   /// Gets top-level overlay for specified sprite idx if available, otherwise
   /// returns null.
   ///
   public virtual AnimDefinition GetOverlayDef(int spriteIdx)
   {
      return (spriteIdx >= 0 && spriteIdx < spriteDefs.Length && spriteDefs[spriteIdx] != null) ? spriteDefs[spriteIdx].overlay : null;
   }
   ///
   /// Gets top-level overlay for current sprite idx if available,
   /// otherwise returns null.
   ///
   public AnimDefinition GetOverlayDef()
   {
      return GetOverlayDef(ActiveSprite);
   }

   /// <summary>
   /// Counts the overlay chain the same way GetUnderlayDepth counts underlays.
   /// </summary>
   public int GetOverlayDepth()
   {
      var anim = GetOverlayDef();
      int d = 0;
      for(; anim != null; anim = anim.overlay)
      {
         ++d;
      }
      return d;
   }
   #endregion

   /// <summary>
   /// The frame is clamped to [-1, count - 1]: 7 with four sprites shows 3, and -5 hides the layer.
   /// An empty override copies the main renderer's sorting layer. A non-empty override that is not
   /// a valid sorting layer leaves the target's layer unchanged.
   /// </summary>
   protected void UpdateSecondarySprites(
      int frameIdx,
      ref SpriteRenderer target,
      ref Sprite[] sprites,
      int sortOrderOffset,
      string layerOverride = "")
   {
      int index = Mathf.Clamp(frameIdx, -1, sprites.Length - 1);
      if(index >= 0)
      {
         if(!string.IsNullOrEmpty(layerOverride))
         {
            var id = SortingLayer.NameToID(layerOverride);
            if(SortingLayer.IsValid(id))
            {
               target.sortingLayerID = id;
            }
         }
         else
         {
            target.sortingLayerID = SpriteRend.sortingLayerID;
         }
         target.sprite = sprites[index];
         target.sortingOrder = SortIndex + sortOrderOffset;
      }
      else
      {
         target.sprite = null;
      }
   }

   /// <summary>
   /// Animation runs first, so secondary frames changed in this frame are drawn by the dirty check
   /// right after.
   /// </summary>
   private void Update()
   {
      if(ActiveSprite >= 0)
      {
         UpdateAnim();
      }
      if(spriteDirty)
      {
         RefreshSprite();
      }
   }

   /// <summary>
   /// Advances TweenTimer, runs the occasion tweens, then applies flipbook styles driven by the
   /// ticker's elapsed time. InTickConsecutive maps elapsed .5 with five sprites to frame 2.
   /// InTickPingPong goes up, peaks at elapsed .5 and comes back. FrameRandom picks any frame each
   /// Unity frame. Secondary chains are walked in step with the layer index.
   /// </summary>
   protected virtual void UpdateAnim()
   {
      TweenTimer += Time.deltaTime;

      UpdateAnimOccasion();


      // ANIM FLIPBOOK UPDATING
      if(spriteDefs[ActiveSprite] != null)
      {
         var animDef = spriteDefs[ActiveSprite];
         switch(animDef.flipBookAnim)
         {
            case AnimDefinition.FlipBookAnimStyle.InTickConsecutive:
               Frame = Mathf.RoundToInt(ticker.GetElapsedTime() * (animDef.sprites.Length - 1)); break;
            case AnimDefinition.FlipBookAnimStyle.InTickPingPong:
               Frame = Mathf.RoundToInt(Mathf.PingPong(ticker.GetElapsedTime() * 2, 1) * (animDef.sprites.Length - 1)); break;
            case AnimDefinition.FlipBookAnimStyle.FrameRandom:
               Frame = Random.Range(0, animDef.sprites.Length); break;
         }

         var overlay = animDef.overlay;
         for(int i = 0; i < OverlayLayerCount && overlay != null; overlay = overlay.overlay, ++i)
         {
            if(overlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.InTickConsecutive)
            {
               SetOverlayFrame(i, Mathf.RoundToInt(ticker.GetElapsedTime() * (overlay.sprites.Length - 1)));
            }
            else if(overlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.InTickPingPong)
            {
               SetOverlayFrame(i, Mathf.RoundToInt(Mathf.PingPong(ticker.GetElapsedTime() * 2, 1) * (overlay.sprites.Length - 1)));
            }
         }

         var underlay = animDef.underlay;
         for(int i = 0; i < UnderlayLayerCount && underlay != null; underlay = underlay.underlay, ++i)
         {
            if(underlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.InTickConsecutive)
            {
               SetUnderlayFrame(i, Mathf.RoundToInt(ticker.GetElapsedTime() * (underlay.sprites.Length - 1)));
            }
            if(underlay.flipBookAnim == AnimDefinition.FlipBookAnimStyle.InTickPingPong)
            {
               SetUnderlayFrame(i, Mathf.RoundToInt(Mathf.PingPong(ticker.GetElapsedTime() * 2, 1) * (underlay.sprites.Length - 1)));
            }
         }
      }
   }
}
