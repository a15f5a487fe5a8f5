using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>
	/// The wait dialogs find the window of the program they started and bring it to the front, through
	/// Welvidor.NativeMethods (under Mono: the user32 stand-in on the X display of xvfb-run).
	/// </summary>
	public class WaitDialogWindowTests
	{
		private const string ProbeSource =
			"using System; using System.Windows.Forms;\n" +
			"class Probe { [STAThread] static void Main(string[] a) {\n" +
			"  Form f = new Form(); f.Text = a[0];\n" +
			"  f.Shown += delegate { Console.WriteLine(\"shown\"); };\n" +
			"  Application.Run(f); } }\n";

		/// <summary>Starts a small WinForms program whose window has the given title; returns once it is shown.</summary>
		private static Process startProbe(string title)
		{
			string exe = Path.Combine(Path.GetTempPath(), "WelvidorWindowProbe.exe");
			CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll" }, exe) { GenerateExecutable = true };
			CompilerResults compiled = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(options, ProbeSource);
			Assert.False(compiled.Errors.HasErrors, compiled.Errors.Count > 0 ? compiled.Errors[0].ToString() : "");
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + title + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
			Process probe = Process.Start(psi);
			Assert.Equal("shown", probe.StandardOutput.ReadLine());
			return probe;
		}

		private static object field(Type type, string name, object value = null)
		{
			FieldInfo f = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
			if (value != null) f.SetValue(null, value);
			return f.GetValue(null);
		}

		private static IntPtr topWindow()
		{
			IntPtr top = IntPtr.Zero;
			NativeMethods.EnumWindows((hWnd, lParam) => { top = hWnd; return false; }, 0);
			return top;
		}

		[Theory]
		[InlineData(typeof(Welvidor.Privoza.CFakeDialog), "CFakeDialog_Activated", "m_processHandle")]
		[InlineData(typeof(Welvidor.Caldalix.CFakeDialog), "CFakeDialog_Activated", "m_processHandle")]
		[InlineData(typeof(Welvidor.Pelletix.ExSelAirDialog), "dlg_Activated", "m_exSelAirHandle")]
		public void ActivatedDialogFindsTheStartedProgramsWindowAndRaisesIt(Type dialogType, string activated, string handleField)
		{
			string title = "ExSelAir probe " + Guid.NewGuid().ToString("N");
			using (Process probe = startProbe(title))
			using (Form dialog = (Form)Activator.CreateInstance(dialogType))
			using (Form other = new Form() { Text = "above the probe" })
			{
				try
				{
					if (dialogType == typeof(Welvidor.Pelletix.ExSelAirDialog))
						field(dialogType, "m_exSelAirProcessId", probe.Id);
					else
						dialogType.GetMethod("init").Invoke(dialog, new object[] { probe, "Probe", title });
					other.Show();
					Application.DoEvents();
					int processId;
					NativeMethods.GetWindowThreadProcessId(topWindow(), out processId);
					Assert.Equal(Process.GetCurrentProcess().Id, processId);

					dialogType.GetMethod(activated, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { dialog, EventArgs.Empty });

					IntPtr window = (IntPtr)field(dialogType, handleField);
					Assert.NotEqual(IntPtr.Zero, window);
					NativeMethods.GetWindowThreadProcessId(window, out processId);
					Assert.Equal(probe.Id, processId);
					StringBuilder text = new StringBuilder(256);
					NativeMethods.GetWindowText(window, text, text.Capacity);
					Assert.Equal(title, text.ToString());
					Assert.Equal(window, topWindow());
				}
				finally
				{
					probe.Kill();
					probe.WaitForExit();
				}
			}
		}
	}
}
