using UnityEngine;
using System;

/** @class SaveDataV00
* @brief The first save format: level progress, unlocked cutscenes and best scores.
* 
* Only what later versions need to recognise it is kept: its version number and key names.
* Per-level values sit in arrays indexed by LevelNameToIdx, so the key set stays fixed.
* 
*/
public static class SaveDataV00
{
	public const int VERSION = 0;
	public const int NUM_LEVELS = 20;
	public const int LEVELS_PER_WEEK = 5;

	public static readonly string[] Keys = new string[] { "Version", "LevelProg", "Cutscenes", "Scores" };

	public static bool MatchesOldVersion( uint checksum, int version )
	{
		return version == VERSION && checksum == Checksum( Keys );
	}

	/// <summary>
	/// The same XOR of key hashes as SaveData.GetChecksum. String hashes differ per process, so
	/// it is worked out at run time from the names.
	/// </summary>
	public static uint Checksum( string[] keys )
	{
		uint sum = 0;
		foreach( string key in keys ) {
			sum ^= (UInt32)key.GetHashCode();
		}
		return sum;
	}

	/// <summary>
	/// A level ID is its week letter and day digit, e.g. "B3_ParallelParent" is week B, day 3,
	/// index 8. Anything outside the four weeks of five days (tutorials, tests) gives -1.
	/// </summary>
	public static int LevelNameToIdx( string levelID )
	{
		if( string.IsNullOrEmpty( levelID ) || levelID.Length < 2 ) {
			return -1;
		}
		int week = char.ToUpperInvariant( levelID[0] ) - 'A';
		int day = levelID[1] - '0';
		if( week < 0 || week >= NUM_LEVELS / LEVELS_PER_WEEK || day < 0 || day >= LEVELS_PER_WEEK ) {
			return -1;
		}
		return week * LEVELS_PER_WEEK + day;
	}
}
