using UnityEngine;
using System.Collections;

/** @class SaveDataV02
* @brief The current save: SaveDataV01 plus the results-screen arms seen.
* 
* Level progress is the index of the next level to play (20 once all are done); scores keep the
* best result of each level; cutscenes and arms are bit masks.
* 
*/
public class SaveDataV02 : SaveData
{
	private static readonly string[] Keys = new string[] { versionStr, "LevelProg", "Cutscenes", "Scores", "Attempts", "ArmsSeen" };

	public override int Version { get { return 2; } }
	public override uint ChecksumID { get { return SaveDataV00.Checksum( Keys ); } }
	public override string Filename { get { return "SaveData"; } }

	protected override void Construct()
	{
		base.Construct();
		variables.Add( "LevelProg", 0 );
		variables.Add( "Cutscenes", 0 );
		variables.Add( "Scores", new float[ SaveDataV00.NUM_LEVELS ] );
		variables.Add( "Attempts", new int[ SaveDataV00.NUM_LEVELS ] );
		variables.Add( "ArmsSeen", 0 );
	}

	/// <summary>
	/// Older saves share these keys with the same meaning, so their values carry over as they are.
	/// </summary>
	protected override void BuildFromOldVersion( ref Hashtable oldVariables )
	{
		foreach( DictionaryEntry entry in oldVariables ) {
			if( !versionStr.Equals( entry.Key ) && variables.ContainsKey( entry.Key ) ) {
				variables[ entry.Key ] = entry.Value;
			}
		}
	}

	public int LevelProg { get { return Get<int>( "LevelProg" ); } }

	public bool IsCutsceneUnlocked( GameStateManager.UnlockedCutscenesEnum cutscene )
	{
		return ( Get<int>( "Cutscenes" ) & (int)cutscene ) != 0;
	}

	public void UnlockCutscene( GameStateManager.UnlockedCutscenesEnum cutscene )
	{
		variables[ "Cutscenes" ] = Get<int>( "Cutscenes" ) | (int)cutscene;
		isDirty = true;
	}

	/// <summary>
	/// Winning a level opens the one after it; replaying an earlier level changes nothing.
	/// </summary>
	public void SetLevelProgression( string levelID )
	{
		int idx = SaveDataV00.LevelNameToIdx( levelID );
		if( idx >= 0 && idx + 1 > LevelProg ) {
			variables[ "LevelProg" ] = idx + 1;
			isDirty = true;
		}
	}

	public void SetScoreAtLevel( string levelID, float score )
	{
		int idx = SaveDataV00.LevelNameToIdx( levelID );
		float[] scores = Get<float[]>( "Scores" );
		if( idx >= 0 && score > scores[ idx ] ) {
			scores[ idx ] = score;
			isDirty = true;
		}
	}

	public int GetLevelAttempts( string levelID )
	{
		int idx = SaveDataV00.LevelNameToIdx( levelID );
		return ( idx >= 0 ) ? Get<int[]>( "Attempts" )[ idx ] : 0;
	}

	public void IncrementLevelAttempts( string levelID )
	{
		int idx = SaveDataV00.LevelNameToIdx( levelID );
		if( idx >= 0 ) {
			Get<int[]>( "Attempts" )[ idx ]++;
			isDirty = true;
		}
	}

	public void ClearLevelAttempts( string levelID )
	{
		int idx = SaveDataV00.LevelNameToIdx( levelID );
		if( idx >= 0 ) {
			Get<int[]>( "Attempts" )[ idx ] = 0;
			isDirty = true;
		}
	}

	public void SetArmSeen( int armIdx )
	{
		variables[ "ArmsSeen" ] = Get<int>( "ArmsSeen" ) | ( 1 << armIdx );
		isDirty = true;
	}
}
