/*
 * Contract for an object that takes in widgets, reports its contents, and clears, merges or
 * consumes them, with Merge run as a coroutine.
 */
using System.Collections;
using UnityEngine;

public interface IWidgetWatcher
{
    BaseLogic Logic { get; }

    void OnWidgetEnter(Widget widget);

    string GetContentName();

    void ClearWidget(Widget widget);

    bool CanMerge();

    IEnumerator Merge(string rhsWidgetName);

    void Consume();
}
