using System.Windows.Forms;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.Extensions;

/// <summary>
/// The dialogs look like the program that opens them: its main window's icon, and its title
/// where a dialog has none of its own.
/// </summary>
public static class FormExtensions
{
	public static void InheritIconAndTitle(this Form form)
	{
		Form main = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
		if (main == null || main == form)
		{
			return;
		}
		form.Icon = main.Icon;
		if (string.IsNullOrEmpty(form.Text))
		{
			form.Text = main.Text;
		}
	}
}
