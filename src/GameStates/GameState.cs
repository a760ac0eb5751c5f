using UnityEngine;

namespace GameStates
{
	/// <summary>
	/// Base for screens and modes; subclasses supply Update and ToString, and ToString drives type
	/// checks, hash and analytics naming.
	/// </summary>
	public abstract class GameState : MonoBehaviour 
    {
        // GameState constants
        public static readonly int INVALID_HASH = -1;

        
        // Current status of the GameState
        public enum Status
        {
            INTRO,
            RUNNING,
            OUTRO,
            FINISHED
        };

        
        // Serialized fields
        [SerializeField][ShowOnly]
        GameState.Status currentStatus; // Field for updating Status from Unity
        [SerializeField]
        protected Status InitStatus; // Should this GameState be INTRO first?

        
		// Pure virtual functions
		public abstract void Update();
        public abstract override string ToString();

		
        // Properties
        public virtual Status CurrentStatus
        {
            get { return currentStatus; }
            protected set { currentStatus = value; }
        }
    
		
		// State type functions
        public bool IsInGameState()
        {
            return this.ToString()[0] == 'I';
        }
        public bool IsOverlayState()
        {
            return this.ToString()[0] == 'O';
        }
        public bool IsFrontendState()
        {
            return this.ToString()[0] == 'F'; 
        }

        
        /// <summary>
        /// Gets a hash for this GameState
        /// </summary>
        /// <returns>The integer GameState hash</returns>
        public int Hash
        {
            // Hash follows the name, so two states with equal ToString share a hash.
            get{ return this.ToString().GetHashCode(); }
        }


        
        /// <summary>
        /// Called whenever prepping this GameState to become active
        /// </summary>
        /// <param name="param">Generic list of parameters specific to this GameState</param>
        public virtual void OnActivate(params object[] param)
        {
            // Status is reset to InitStatus before showing, so each activation starts at the
            // configured stage.
            CurrentStatus = InitStatus;
            this.gameObject.SetActive(true);
            // Notify Analytics that this GameState was activated.
            AnalyticEvents.GameStateActivated(this.ToString());
        }


        
        /// <summary>
        /// Called whenever removing this GameState
        /// </summary>
        public virtual void OnDeactivate()
        {
            // Status is left untouched here, so it keeps its last stage while hidden.
            this.gameObject.SetActive(false);
        }


        /// <summary>
        /// Called whenever requesting the outro of this game state
        /// </summary>
        public virtual void RequestOutro()
        {
            // A FINISHED state stays finished; only earlier stages move to OUTRO.
            if(CurrentStatus != Status.FINISHED)
                CurrentStatus = Status.OUTRO;
        }
	}
}
