// Stand-in for Fluent.RibbonWindow: a plain WPF window (the ribbon chrome is not drawn).
namespace Fluent
{
	public class RibbonWindow : System.Windows.Window
	{
	}
}
