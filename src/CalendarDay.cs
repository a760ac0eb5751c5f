using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day of the level-select calendar, standing for one level of the listing. Levels up to the
/// save's progression (LevelProg, the next level to play) are open; later ones are locked. Its
/// icon is the sprite of LevelSelectionIcons named after the level ("Levels/A0_Tomato" gives
/// "A0_Tomato"). Tapping an open day (its button) starts its level's playlist.
/// </summary>
public class CalendarDay : MonoBehaviour {
	[SerializeField]
	private Button button;
	[SerializeField]
	private Image icon;
	[SerializeField]
	private GameObject highlight;

	private FECalendar calendar;
	private CalendarWeek week;
	private int levelIdx = -1;

	private void Start() {
		button.onClick.AddListener(() => OnClick(false));
	}

	public int GetLevelIdx() {
		return levelIdx;
	}

	private bool IsLocked() {
		return !button.interactable;
	}

	private static string LevelName(string levelPath) {
		levelPath = levelPath.Trim();
		return levelPath.Substring(levelPath.LastIndexOf('/') + 1);
	}

	public void Init(FECalendar calendar, CalendarWeek week, int levelIdx) {
		this.calendar = calendar;
		this.week = week;
		this.levelIdx = levelIdx;

		string[] listing = LevelBuilder.Get().LevelListing;
		bool exists = listing != null && levelIdx >= 0 && levelIdx < listing.Length;
		button.interactable = exists && levelIdx <= GameStateManager.Get(false).saveData.LevelProg;
		icon.sprite = exists ? calendar.GetSprite(LevelName(listing[levelIdx])) : null;
		SetSelected(false);
	}

	/// <summary>
	/// Highlights this open day as the calendar's selection, in its week; unless preselect, the
	/// level's playlist then starts. A tap counts only while the calendar is running.
	/// </summary>
	public void OnClick(bool preselect) {
		if (IsLocked() || (!preselect && calendar.CurrentStatus != GameStates.GameState.Status.RUNNING)) {
			return;
		}
		calendar.AssignCurrentWeek(week);
		SetSelected(true);
		if (!preselect) {
			calendar.ChooseDay(this);
		}
	}

	public void SetSelected(bool selected) {
		highlight.SetActive(selected);
	}

	public void ClearSprite() {
		icon.sprite = null;
	}
}
