/*
 * Reveals a page's panels one at a time: panelCounter holds the latest revealed panel, and Update,
 * Beat and the readiness checks all walk from that panel back to the first. Within a panel, items
 * are shown on beats in order, each waiting for the previous item's CanContinue. Once every item
 * can continue, each further beat counts down an end-of-panel buffer. Update moves on by itself
 * when every revealed panel is done, except on the last panel, which waits for the manager. The
 * page also eases a backing volume over its own timer.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Cutscene
{
	public class CutscenePage : MonoBehaviour
	{
        [SerializeField]
        protected List<CutscenePanel> panels = new List<CutscenePanel>();

        public float easeVolumeDuration;
        /// <summary>
        /// The manager stores this as previousBackingVolume when the page is replaced, so the next
        /// page eases from it.
        /// </summary>
        public float easeVolumeTo = 1;
        public Ease.EaseTypes easeVolumeFunc;

        protected float timer = 0;

        private int panelCounter = 0;

        public void Init()
        {
            timer = 0;
            panelCounter = 0;

            for( int i = 0; i < panels.Count; i++ )
            {
                panels[ i ].Init();
            }
        }

        /// <summary>
        /// Example: start 0.2, target 1, duration 2 and timer 1 feed 0.5 into the curve. A negative
        /// start (the manager's -1) or a duration of zero or less returns the target directly.
        /// </summary>
        public float GetBackingVolume( float start )
        {
            if( easeVolumeDuration > 0 && start >= 0 )
            {
                return Mathf.Lerp( start, easeVolumeTo, Ease.EnumToFunc( easeVolumeFunc )( Mathf.Clamp01(timer / easeVolumeDuration), 0, 1, 1 ) );
            }
            else
            {
                return easeVolumeTo;
            }
        }

        public bool IsPageDone()
        {
            // True once the last panel is revealed; with no panels, Count - 1 is -1 and this is
            // true immediately.
            return panelCounter >= ( panels.Count - 1 );
        }

        public void Advance()
        {
            // Capped at panels.Count, which is why the loops clamp the start index to Count - 1.
            panelCounter = Mathf.Min( panelCounter + 1, panels.Count );
        }

		public void Update()
		{
            timer += Time.unscaledDeltaTime;

			bool finished = true;

            for( int i = Mathf.Min( panelCounter, panels.Count - 1 ); i >= 0; i-- )
            {
                panels[ i ].UpdateTweens();
                finished &= panels[ i ].IsDone();
            }

            // Stops short of the last panel, so leaving the page always goes through the manager's
            // Advance.
            if( finished && panelCounter < ( panels.Count - 1 ) )
            {
                Advance();
            }
		}

		public void Beat()
		{
            for( int i = Mathf.Min( panelCounter, panels.Count - 1 ); i >= 0; i-- )
            {
			    panels[ i ].Beat();
            }
		}

        /// <summary>
        /// True only when the last panel is revealed and every panel has used up its end-of-panel
        /// buffer.
        /// </summary>
        public bool IsPagePending()
        {
            if( panelCounter < panels.Count - 1 )
            {
                return false;
            }

            for( int i = Mathf.Min( panelCounter, panels.Count - 1 ); i >= 0; i-- )
            {
                if( !panels[ i ].IsDone() )
                {
                    return false;
                }
            }

            return true;
        }

        public bool CanAdvance()
        {
            for( int i = Mathf.Min( panelCounter, panels.Count - 1 ); i >= 0; i-- )
            {
                if( !panels[ i ].CanAdvance() )
                {
                    return false;
                }
            }

            return true;
        }

        [System.Serializable]
        protected class CutscenePanel
		{
            [SerializeField]
            private CutsceneItem[] items = new CutsceneItem[0];

			/// <summary>
			/// The panel counts as done after five beats on which CanAdvance held, since the buffer
			/// goes from 4 to -1.
			/// </summary>
			protected const int EOP_BUFFER_SIZE = 4;
			protected int eopBuffer = EOP_BUFFER_SIZE;

			public void UpdateTweens()
			{
                for( int i = 0; i < items.Length; i++ )
                {
			        items[ i ].UpdateTweens();
                }
			}

			public void Beat()
			{
                if( CanAdvance() )
                {
                    eopBuffer--;
                }

				for(int i = 0; i < items.Length; i++)
				{
                    if( !items[ i ].ShowingTweens )
                    {
                        // The first item is always eligible; each later item waits until the one
                        // before it can continue.
                        if( i == 0 || items[ i - 1 ].CanContinue )
                        {
				            items[ i ].ShowCutsceneItem ();
                        }
                    }
				}
			}

			public bool IsDone()
			{
				return eopBuffer < 0;
			}

			public bool CanAdvance()
			{
                for( int i = 0; i < items.Length; i++ )
                {
                    if( !items[ i ].CanContinue )
                    {
                        return false;
                    }
                }

                return true;
			}

            public void Init()
            {
				eopBuffer = EOP_BUFFER_SIZE;
            }
        }
	}
}
