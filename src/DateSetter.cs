/*
 * Fills three Text fields with the local date as two-digit year, month and day, and hides itself
 * if any field is unassigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DateSetter : MonoBehaviour {
    [SerializeField]
    Text year;
    [SerializeField]
    Text month;
    [SerializeField]
    Text day;
    
    private void OnEnable() {
        SetDate(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
    }

    void SetDate(int _year, int _month, int _day) {
        if (year != null && month != null && day != null) {
            // Keeps the last two digits of the year, zero-padded, so a remainder of 5 shows as 05.
            year.text = (_year % 100).ToString("D2");
            month.text = _month.ToString("D2");
            day.text = _day.ToString("D2");
        } else {
            gameObject.SetActive(false);
        }
    }
}
