/// <summary>
/// Helpers for the widget editor views; WidgetViewItem imports it.
/// </summary>
namespace WidgetUtils
{
}
