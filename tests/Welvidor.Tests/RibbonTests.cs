using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>
	/// The ribbons are WPF-bound (their images are WPF ImageSources), so under Mono OnStartup stops at
	/// the missing PresentationCore; what can be checked is that the host starts each manifest's
	/// application and that every image the startup asks for is embedded under its exact name.
	/// </summary>
	public class RibbonTests
	{
		internal static string Root => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

		internal static string RunHost(string manifest, string arguments = "", string input = "")
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "stubs/RevitHost/bin/Debug/RevitHost.exe") + "\" \"" + Path.Combine(Root, manifest) + "\" " + arguments)
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(psi))
			{
				p.StandardInput.Write(input);
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		[Theory]
		[InlineData("Welvidor.Privoza", "DIMsilencer_ribbon_16.bmp", "DIMsilencer_ribbon_32.bmp", "lindqst_ribbon_16.bmp", "lindqst_ribbon_32.bmp", "privoza_logo.bmp", "Logo.ico")]
		[InlineData("Welvidor.Pelletix", "pelletix_air_terminal_32.png", "pelletix_chilled_beam_32.png", "pelletix_dxf_file_32.png", "pelletix_dxf_url_32.png", "pelletix_dxf_server_32.png", "QuavevelLogo_B.ico")]
		[InlineData("Welvidor.Mitator", "Product Storage16x16.png", "Product Storage32x32.png", "mitator_logo.png", "supply_air_device32x32.png", "Extract air 32.png",
			"chilled_beams_32x32.png", "air_flow_damper32x32.png", "fire_damper_32x32.png", "outdoor_supply_air_device_32x32.png",
			"outdoor_exhaust_air_device_32x32.png", "Other duct component 32.png", "Mitator_logo_16x16.ico")]
		public void StartupImagesAreEmbeddedUnderTheirNames(string assembly, params string[] resources)
		{
			Assembly asm = Assembly.Load(assembly);
			foreach (string name in resources)
				Assert.True(asm.GetManifestResourceStream(name) != null, name + " is not embedded in " + assembly);
		}

		[Theory]
		[InlineData("002_WelvidorPrivoza", "Welvidor.Privoza", "Welvidor.Privoza.CAppPrivoza")]
		[InlineData("005_WelvidorPelletix", "Welvidor.Pelletix", "Welvidor.Pelletix.CAppPelleTix")]
		[InlineData("009_WelvidorMitator", "Welvidor.Mitator", "Welvidor.Mitator.CAppMitator")]
		public void HostStartsTheApplicationOfTheManifest(string folder, string assembly, string application)
		{
			string output = RunHost(folder + "/bin/Debug/" + assembly + ".addin");
			Assert.Contains("Application " + application + ":", output);
			// under Mono the WPF imaging of the ribbon cannot load; on Windows the panel is printed
			Assert.True(output.Contains("PresentationCore") || output.Contains("OnStartup: Succeeded"), output);
		}
	}
}
