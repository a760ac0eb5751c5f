using UnityEngine;

/// <summary>
/// One week row of the level-select calendar: five days, levels week*5 to week*5+4 of the level
/// listing, where week is this row's place in FECalendar.weeks.
/// </summary>
public class CalendarWeek : MonoBehaviour {
	/// <summary>
	/// Where the calendar scrolls to show this week, in half content heights (FECalendar scrolls
	/// the content to yPosNotch * height / 2); ascending from the first week.
	/// </summary>
	public float yPosNotch;
	public CalendarDay[] days = new CalendarDay[5];

	public void InitDays(FECalendar calendar) {
		int week = System.Array.IndexOf(calendar.weeks, this);
		for (int i = 0; i < days.Length; i++) {
			days[i].Init(calendar, this, week * SaveDataV00.LEVELS_PER_WEEK + i);
		}
	}

	public void ResetSelection() {
		for (int i = 0; i < days.Length; i++) {
			days[i].SetSelected(false);
		}
	}

	/// <summary>
	/// Lets go of the icons before the calendar unloads them.
	/// </summary>
	public void ClearSprites() {
		for (int i = 0; i < days.Length; i++) {
			days[i].ClearSprite();
		}
	}
}
