using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrowserControlLib;
using QProductBrowse;
using QProductBrowse.Common;
using QProductBrowse.Interfaces;
using QProductBrowse.QProductBrowserForm;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductProperties;
using TorviLix;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>The browser's tests open windows and use the browser's singletons: one at a time, apart from the other windows.</summary>
	[CollectionDefinition("browser", DisableParallelization = true)]
	public class BrowserCollection { }

	/// <summary>The product browser (006): its worker operations over the catalogue and the WinForms browse dialog under Xvfb.</summary>
	[Collection("browser")]
	public class BrowserTests
	{
		/// <summary>Runs a fetch of the thread manager and waits for its callback.</summary>
		private static CProductSearchItem[] fetch(Action<psItemsHandler> start)
		{
			CProductSearchItem[] result = null;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				start(items => { result = items; done.Set(); });
				Assert.True(done.WaitOne(20000));
			}
			return result;
		}

		[Fact]
		public void ThreadManagerFetchesTheManufacturersAndAProductList()
		{
			// the workers raise their messages without checking for handlers: the browser always has them
			CThreadManager.instance.statusMessage += s => { };
			CThreadManager.instance.errorMessage += s => { };
			CThreadManager.instance.noticeMessage += s => { };
			CThreadManager.instance.unhandledException += ex => { throw ex; };
			CProductSearchItem[] manufacturers = fetch(cb => CThreadManager.instance.fetchTreeItems(cb));
			CProductSearchItem mitator = manufacturers.First(m => m.isDatabase() && m.code == "Mitator" && m.pcId() == partClassId.acrd);
			CProductSearchItem[] groups = fetch(cb => CThreadManager.instance.fetchListItems(mitator, cb));
			CProductSearchItem dampers = groups.Single();
			Assert.True(dampers.isProductGroup());
			CProductSearchItem[] families = fetch(cb => CThreadManager.instance.fetchListSubItems(dampers, cb));
			Assert.Equal("IRD", families.Single().code);
		}

		[Fact]
		public void AhuDiagramOfASupplyOnlyUnitShowsItsSupplyPageAfterTheExtractPageWasChosen()
		{
			using (TabControl tabs = new TabControl { Size = new Size(600, 400) })
			{
				tabs.TabPages.Add(new TabPage("Properties"));
				tabs.CreateControl();
				CAHUProductDiagram diagram = new CAHUProductDiagram(tabs);
				diagram.display(CProductPropertiesItemFactory.createItem(partClassId.ahu, "AHU", null, null, null));
				tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Extract air");
				// the supply-only unit: its one page holds the info field with the supply diagram
				diagram.display(CProductPropertiesItemFactory.createItem(partClassId.ahu, "AHS", null, null, null));
				TabPage supply = tabs.TabPages.Cast<TabPage>().Single(p => p.Text != "Properties");
				Assert.Equal("Supply air", supply.Text);
				Assert.NotNull(supply.Controls.OfType<CDiagramInfoField>().Single().diagramPicture);
				Assert.Equal(supply, tabs.SelectedTab);
			}
		}

		[Fact]
		public void GeometryViewKeepsItsViewModeWhenTheZoomIsReset()
		{
			using (CGeometryControl control = new CGeometryControl { Size = new Size(400, 300) })
			{
				UserControl view = control.view3DControl;
				view.Size = new Size(200, 200);
				CGeometryViewControl geometry = new CGeometryViewControl(control);
				geometry.display(CProductPropertiesItemFactory.createItem(partClassId.acs, "DSR", "125", null, null));
				Func<Bitmap> shot = () =>
				{
					Bitmap b = new Bitmap(view.Width, view.Height);
					view.DrawToBitmap(b, new Rectangle(0, 0, view.Width, view.Height));
					return b;
				};
				using (Bitmap shown = shot())
				{
					geometry.resetZoom(true);
					using (Bitmap reset = shot())
						Assert.True(Enumerable.Range(0, shown.Width * shown.Height).All(i => shown.GetPixel(i % shown.Width, i / shown.Width) == reset.GetPixel(i % shown.Width, i / shown.Width)));
				}
			}
		}

		[Fact]
		public void BrowseDialogOpensOnAClassAndReturnsTheChosenSize()
		{
			CBrowseSettings settings = new CBrowseSettings { partClassId = "201" };
			settings.partClasses.Add(partClassId.acs);
			IBrowserDialog dialog = CBrowserDialogFactory.createBrowserDialog();
			CFormDirector director = (CFormDirector)dialog;
			int step = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				CProductBrowserForm form = director.form;
				if (form == null || ++step > 150) { timer.Stop(); if (form != null) form.Close(); return; }
				TreeView tree = (TreeView)form.Controls.Find("m_tree", true)[0];
				ListView list = (ListView)form.Controls.Find("m_lstProducts", true)[0];
				TreeView sizes = form.sizeTree;
				if (tree.SelectedNode == null && tree.Nodes.Count > 0)
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "PelleTix").Nodes[0];
				else if (list.Items.Count > 0 && list.SelectedItems.Count == 0)
					list.Items[0].Selected = true;
				else if (sizes.Nodes.Count > 0 && sizes.SelectedNode == null)
					sizes.SelectedNode = sizes.Nodes[0].Nodes.Count > 0 ? sizes.Nodes[0].Nodes[1] : sizes.Nodes[1];
				else if (sizes.SelectedNode != null && list.LargeImageList.Images.Count > 0)
				{
					timer.Stop();
					using (Bitmap shot = new Bitmap(form.Width, form.Height))
					{
						form.DrawToBitmap(shot, new Rectangle(0, 0, form.Width, form.Height));
						shot.Save(Path.Combine(Path.GetTempPath(), "browse_dialog.png"));
					}
					((Button)form.Controls.Find("m_btnOk", true)[0]).PerformClick();
				}
			};
			timer.Start();
			Assert.True(dialog.showDialog(settings));
			Assert.Equal("S;PelleTix;201;Ceiling diffusers;DSR;125", settings.selectedProduct.id);
			Assert.Equal("DSR-125", settings.productId);
			Assert.True(File.Exists(settings.qpdFile));
		}

		[Fact]
		public void ProductsOfSeveralClassesAreListedAndShowTheirDiagrams()
		{
			// opened as the flow damper command opens it, with three more classes checked
			CBrowseSettings settings = new CBrowseSettings { partClassId = "203" };
			settings.partClasses.AddRange(new[] { partClassId.acrd, partClassId.ahu, partClassId.rad, partClassId.pmp });
			IBrowserDialog dialog = CBrowserDialogFactory.createBrowserDialog();
			CFormDirector director = (CFormDirector)dialog;
			// each step acts once what it waits for is there: a tree node, a list item, a size, a diagram page (which then shows one info field with its product's diagram)
			TreeView tree = null, sizes = null;
			ListView list = null;
			TabControl tabs = null;
			Func<string, Func<bool>> node = path => () =>
			{
				TreeNode tn = tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == path.Split('/')[0]);
				if (tn == null) return false;
				tree.SelectedNode = path.Contains("/") ? tn.Nodes.Cast<TreeNode>().First(n => n.Text == path.Split('/')[1]) : tn;
				return true;
			};
			Func<string, Func<bool>> item = code => () => list.Items.Cast<ListViewItem>().Where(i => i.Text == code).Select(i => i.Selected = true).Any();
			Func<string, Func<bool>> size = name => () => sizes.Nodes.Count > 0 && (sizes.SelectedNode = sizes.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == name)) != null;
			Func<string, Func<bool>> page = text => () =>
			{
				TabPage tp = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Text == text);
				if (tp == null) return false;
				tabs.SelectedTab = tp;
				Assert.NotNull(tp.Controls.OfType<CDiagramInfoField>().Single().diagramPicture);
				return true;
			};
			Func<bool>[] steps =
			{
				// a manufacturer of two checked classes lists its families of both
				node("Acme Hydronics"), () =>
				{
					if (list.Items.Count == 0) return false;
					Assert.Equal(new[] { "CP", "RAD22" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
					return true;
				},
				// diagram pages after a product of another kind: radiator, pump, flow damper, AHU, flow damper again
				item("RAD22"), page("Heating"), item("CP"), page("Heating"),
				node("Mitator/Dampers"), item("IRD"), size("160"), page("Ventilation"),
				node("Acme Air"), item("AHU"), page("Extract air"), page("Supply air"), page("Extract air"), page("Supply air"),
				node("Mitator/Dampers"), item("IRD"), size("160"), page("Ventilation"),
				() => { ((Button)director.form.Controls.Find("m_btnOk", true)[0]).PerformClick(); return true; }
			};
			int step = 0, ticks = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				CProductBrowserForm form = director.form;
				if (form == null || step == steps.Length || ++ticks > 150) { timer.Stop(); if (form != null) form.Close(); return; }
				tree = (TreeView)form.Controls.Find("m_tree", true)[0];
				list = (ListView)form.Controls.Find("m_lstProducts", true)[0];
				sizes = form.sizeTree;
				tabs = (TabControl)form.Controls.Find("m_tabDetails", true)[0];
				if (steps[step]())
					++step;
			};
			timer.Start();
			Assert.True(dialog.showDialog(settings));
			Assert.Equal("IRD-160", settings.productId);
		}

		// ---- the browser's controls (007 BrowserControlLib) ----

		[Fact]
		public void ResizedImageFitsABoxWiderInProportionThanItself()
		{
			using (Bitmap source = new Bitmap(200, 100))
			{
				using (Graphics g = Graphics.FromImage(source))
					g.Clear(Color.Red);
				using (Bitmap fitted = BrowserControlLib.Utils.ImageUtils.CreateResizedBitmap(source, 400, 100))
					Assert.Equal(new Size(200, 100), fitted.Size);
				// on the full canvas the image stands centred between white bands, none of it cut off
				using (Bitmap padded = BrowserControlLib.Utils.ImageUtils.CreateResizedBitmap(source, 400, 100, true, Color.White))
				{
					Assert.Equal(Color.White.ToArgb(), padded.GetPixel(50, 50).ToArgb());
					Assert.Equal(Color.Red.ToArgb(), padded.GetPixel(200, 50).ToArgb());
					Assert.Equal(Color.White.ToArgb(), padded.GetPixel(350, 50).ToArgb());
				}
			}
		}
	}
}
