// Stand-in for the ToggleSwitch control package, which no registry serves: a plain toggle
// button that gives Preference the IsChecked and IsEnabled it binds.
using System.Windows.Controls.Primitives;

namespace ToggleSwitch
{
	/// <summary>
	/// 横型トグルスイッチ (ToggleButton のまま)
	/// </summary>
	public class HorizontalToggleSwitch : ToggleButton
	{
	}
}
