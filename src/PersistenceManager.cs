/*
 * Stores level progress in PlayerPrefs as level numbers that are scene build indices minus 3, and
 * the methods ending in _buildId convert between the two forms. The last started level is read
 * back only when the stored build version equals buildVersion; otherwise the last played level is
 * returned instead. SetLastStartedLevel_buildId writes the last played level first (for
 * non-negative ids), then stamps the version, then writes the last started level, so one call
 * keeps all three keys consistent.
 */
using UnityEngine;

[System.Serializable]
public class PersistenceManager : MonoBehaviour {
	[System.NonSerialized]
	static int buildVersion = 3;

	public static void UpdateLastSaveBuildVersion() {
		PlayerPrefs.SetInt("lastSaveBuildVersion", buildVersion);
	}
	
	public static int GetLastSaveBuildVersion() {
		return PlayerPrefs.GetInt("lastSaveBuildVersion", -42);
	}
	
	/// <summary>
	/// The stored count only ever grows: finishing build index 5 gives 5-3+1 = 3, and replaying an
	/// earlier level keeps the higher stored value through Mathf.Max.
	/// </summary>
	public static void UnlockNextLevel(int actLevelId) {
		PlayerPrefs.SetInt("numLevelsFinished", Mathf.Max(actLevelId - 3 + 1, 
														  PlayerPrefs.GetInt("numLevelsFinished", 0)));
	}

	public static void UnlockNextLevel() {
		// Uses the build index of the currently loaded scene as the level just finished.
		UnlockNextLevel(Application.loadedLevel);
	}
	
	public static int GetNumLevelsFinished() {
		// Clamped to the number of playable scenes, e.g. with 10 scenes in the build at most 7 are
		// reported even if the stored value is larger.
		return Mathf.Min(PlayerPrefs.GetInt("numLevelsFinished", 0), Application.levelCount - 3);
	}

	/// <summary>
	/// Same rule as UnlockNextLevel but on its own key; the result is always false.
	/// </summary>
	public static bool UnlockNextLoadingScreen(int actLevelId) {
		PlayerPrefs.SetInt("maxUnlockedLoadingScreen", Mathf.Max(actLevelId - 3 + 1, 
														  		 PlayerPrefs.GetInt("maxUnlockedLoadingScreen", 0)));
		return false;
	}
	
	/// <summary>
	/// Defaults to 1 when nothing was saved, and the result is capped at 27.
	/// </summary>
	public static int GetMaxLoadingScreenIdFromOne() {
		return Mathf.Min(PlayerPrefs.GetInt("maxUnlockedLoadingScreen", 1), 27);
	}

	public static void SetLastStartedLevel_buildId(int levelIdInBuild) {
		if (levelIdInBuild >= 0)
			SetLastPlayedLevel_buildId(levelIdInBuild);
		UpdateLastSaveBuildVersion();
		// Non-negative build ids are stored offset (build index 4 is stored as 1); negative ids
		// such as -1 are stored unchanged as a "no level" marker.
		PlayerPrefs.SetInt("lastStartedLevel", levelIdInBuild >= 0 ? levelIdInBuild - 3 : levelIdInBuild);
	}
	
	public static int GetLastStartedLevel_buildId() {
		int oldVal = GetLastStartedLevel();
		// Inverse of the stored offset, leaving negative markers untouched.
		return oldVal >= 0 ? oldVal + 3 : oldVal;
	}
	
	public static int GetLastStartedLevel() {
		// A save without a version stamp reads the default -42, which differs from buildVersion,
		// so old or missing saves fall back to the last played level.
		if (GetLastSaveBuildVersion() != buildVersion)
			return GetLastPlayedLevel();
		int lastStartedLevel = PlayerPrefs.GetInt("lastStartedLevel", -1);
		// Stored values that point past the current build's playable scenes are turned into -1.
		return lastStartedLevel < Application.levelCount - 3 ? lastStartedLevel : -1;
	}

	public static void SetLastPlayedLevel_buildId(int levelIdInBuild) {
		PlayerPrefs.SetInt("lastPlayedLevel", levelIdInBuild - 3);
	}
	
	public static int GetLastPlayedLevel_buildId() {
		return GetLastPlayedLevel() + 3;
	}
	
	public static int GetLastPlayedLevel() {
		return PlayerPrefs.GetInt("lastPlayedLevel", 0);
	}
}
