using UnityEngine;
using System.Collections.Generic;

namespace GameStates
{
	/// <summary>
	/// Debug level list: one LevelSelectEntry per line of Levels/LevelListing. Play starts the
	/// selected level on its own; Back returns to the debug menu. The first-run OOBEDecider on this
	/// object hides the list through SetChildrenEnable while its sequences play.
	/// </summary>
	public class FESelectLevel_DEBUG : GameState
	{
		public LevelSelectEntry entryPrefab;
		public Transform listRoot;
		private List<LevelSelectEntry> entries = new List<LevelSelectEntry>();
		private bool childrenEnabled = true;

		public override void OnActivate( params object[] param )
		{
			base.OnActivate( param );
			if( entries.Count == 0 )
			{
				foreach( string line in LevelBuilder.Get().LevelListing )
				{
					string path = line.Trim();
					LevelSelectEntry entry = Instantiate( entryPrefab, listRoot );
					entry.AssignLevelPath( path, LevelSelectEntry.GetPrettyNameFromPath( path ) );
					entry.name = entry.levelName;
					entry.OnDeselect = DeselectAll;
					entry.gameObject.SetActive( childrenEnabled );
					entries.Add( entry );
				}
			}
		}

		private void DeselectAll()
		{
			foreach( LevelSelectEntry entry in entries )
			{
				entry.Deselect();
			}
		}

		public void SetChildrenEnable( bool enable )
		{
			childrenEnabled = enable;
			foreach( LevelSelectEntry entry in entries )
			{
				entry.gameObject.SetActive( enable );
			}
		}

		public void OnPlayPressed()
		{
			LevelSelectEntry selected = entries.Find( entry => entry.IsSelected );
			if( selected != null && CurrentStatus == Status.RUNNING )
			{
				GameStateManager.Get( false ).GotoState( "IGBegin", IGBegin.OnIntroAction.AssignPlaylist, new string[] { selected.levelPath }, GameStateManager.UnlockedCutscenesEnum.None );
			}
		}

		public void OnBackPressed()
		{
			GameStateManager.Get( false ).GotoState( "FEMain_DEBUG" );
		}

		/// <summary>
		/// The list shows and hides with its object, so intro and outro take one frame each.
		/// </summary>
		public override void Update()
		{
			if( CurrentStatus == Status.INTRO )
			{
				CurrentStatus = Status.RUNNING;
			}
			else if( CurrentStatus == Status.OUTRO )
			{
				CurrentStatus = Status.FINISHED;
			}
		}

		public override string ToString()
		{
			return "FESelectLevel_DEBUG";
		}
	}
}
