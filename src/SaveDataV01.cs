using UnityEngine;

/** @class SaveDataV01
* @brief The second save format: SaveDataV00 plus the attempts made at each level.
* 
*/
public static class SaveDataV01
{
	public const int VERSION = 1;

	public static readonly string[] Keys = new string[] { "Version", "LevelProg", "Cutscenes", "Scores", "Attempts" };

	public static bool MatchesOldVersion( uint checksum, int version )
	{
		return version == VERSION && checksum == SaveDataV00.Checksum( Keys );
	}
}
