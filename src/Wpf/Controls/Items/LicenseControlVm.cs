/*
 * Builds a read-only rich text box and fills it with the license RTF during construction, using
 * the German text for German UI cultures and the English text otherwise.
 */
using System; 
using System.Windows; 
using System.Windows.Controls;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Properties;
using System.IO;
using System.Globalization;
using System.Text;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Items;

internal class LicenseControlVm : VmBase 
{

	public RichTextBox Viewer => _viewer;

	private readonly RichTextBox _viewer = new RichTextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, BorderThickness = new Thickness(0.0) };

	public LicenseControlVm()
	{
		LoadLicense();
	}

	private bool IsGerman()
	{
		try
		{ 
			// Any culture name starting with "de", such as de-DE or de-CH, counts as German; if
			// the culture cannot be read, English is used.
			return CultureInfo.CurrentUICulture.Name.StartsWith("de"); 
		}
		catch(Exception ex)
		{ 
			FileLogger.LogInfo("Failed read current culture, exception: " + ex.Message); 
			return false; 
		}
	}

	private void LoadLicense()
	{
		string rtfString = IsGerman() ? Resources.eula : Resources.eula_en;
		using MemoryStream memory = new MemoryStream(Encoding.UTF8.GetBytes(rtfString));
		memory.Position = 0L;
		// Selecting everything first makes Selection.Load replace the whole document with the RTF.
		Viewer.SelectAll();
		Viewer.Selection.Load(memory, DataFormats.Rtf);
	}
}
