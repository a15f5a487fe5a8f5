using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using QProductBrowse.Common;
using QProductBrowse.QProductBrowserForm;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QProductBrowse.SrcProperties.ViewModels;
using QProductBrowse.ViewModel;
using QProductProperties;
using QSiteItems;
using TorviLix;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>
	/// The product properties (006 properties items and view models over the TorviLix calculators) and
	/// the rules of the browser's search, size tree and units.
	/// </summary>
	[Collection("browser")]
	public class ProductPropertiesTests
	{
		private static readonly Size DiagramSize = new Size(400, 300);

		/// <summary>The pixel of the diagram at a value on the x axis and the top (or bottom) of the plot.</summary>
		private static Point pixelAt(CDiagram d, float x, bool top)
		{
			int px = Enumerable.Range(0, DiagramSize.Width).First(i => d.isPixelInsideDiagram(i, DiagramSize.Height / 2) && d.xPixelToReal(i) >= x);
			int py = top ? Enumerable.Range(0, DiagramSize.Height).First(i => d.isPixelInsideDiagram(px, i))
			             : Enumerable.Range(0, DiagramSize.Height).Last(i => d.isPixelInsideDiagram(px, i));
			return new Point(px, py);
		}

		[Fact]
		public void PropertiesPanelShowsTheSizeAndAClickSetsTheOperatingPointOnTheTerminalsCurve()
		{
			CProductPropertiesItem item = CProductPropertiesItemFactory.createItem(partClassId.acs, "DSR", "125", null, null);
			Assert.Equal("PelleTix", item.GetProperties()["Manufacturer"].GetValue(item));
			Assert.Equal(new[] { "DSR-100", "DSR-125", "DSR-160", "DSR-200" }, item.sizes.Select(s => s.ToString()));

			ProductPropertiesVM vm = new ProductPropertiesVM();
			vm.init(item);
			ProductProcessVM process = vm.Processes.Single();
			Assert.Same(process, vm.SelectedProcess);
			Assert.Equal(processId.AIR_SUPPLY_FLOW, process.ProcessId);
			Assert.Equal("Supply air", process.Title);
			Assert.NotNull(process.DiagramImage);

			process.DiagramImageSize = DiagramSize;
			Point p = pixelAt(process.Diagram, 20f, true);
			process.DiagramClickPointX = p.X;
			process.DiagramClickPointY = p.Y;
			COperationPoint op;
			Assert.True(item.getOperationPoint(processId.AIR_SUPPLY_FLOW, out op));
			// q = k·√Δp with k = 2.6 for DSR-125: the click lands on the curve at its flow
			Assert.Equal(Math.Pow(op.qv_ls / 2.6, 2), op.dpTot_pa, 1);
			Assert.Equal(op.qv_ls.ToString("F1"), process.ProductData.flows[(int)processId.AIR_SUPPLY_FLOW].DataValue);

			// a flow typed in: the point moves along the curve
			process.ProductData.flows[(int)processId.AIR_SUPPLY_FLOW].DataValue = "26";
			Assert.True(item.getOperationPoint(processId.AIR_SUPPLY_FLOW, out op));
			Assert.Equal(26f, op.qv_ls);
			Assert.Equal(100.0, op.dpTot_pa, 1);
		}

		[Fact]
		public void SwitchingProductsLeavesNoSectionOrProcessOfTheEarlierProduct()
		{
			ProductPropertiesVM vm = new ProductPropertiesVM();
			// the supply-only AHU names a web link and a design program
			vm.init(CProductPropertiesItemFactory.createItem(partClassId.ahu, "AHS", null, null, null));
			Assert.True(vm.WebLinkVisible && vm.DesignSoftwareVisible);
			Assert.Same(vm.Processes.Single(), vm.SelectedProcess);
			// a light: no links and no processes, so nothing is selected
			vm.init(CProductPropertiesItemFactory.createItem(partClassId.lgt, "DL", null, null, null));
			Assert.False(vm.WebLinkVisible || vm.DesignSoftwareVisible);
			Assert.Empty(vm.Processes);
			Assert.Null(vm.SelectedProcess);
			// a supply terminal takes up the supply process again
			vm.init(CProductPropertiesItemFactory.createItem(partClassId.acs, "DSR", "125", null, null));
			Assert.Same(vm.Processes.Single(), vm.SelectedProcess);
		}

		[Fact]
		public void CopyFromASizeTakesItsSearchItemAndItsFamilysSizes()
		{
			CProductPropertiesItem size = CProductPropertiesItemFactory.createItem(partClassId.acs, "DSR", "125", null, null);
			CProductPropertiesItem copy = CProductPropertiesItemFactory.createItem(partClassId.acs, "DSR", null, null, null);
			copy.copyFrom(size);
			Assert.Same(size.productItem, copy.productItem);
			Assert.Equal(new[] { "DSR-100", "DSR-125", "DSR-160", "DSR-200" }, copy.sizes.Select(s => s.ToString()));
		}

		[Fact]
		public void AdjustedOperatingPointGoesToTheMidpointInTheFlowRangeElseToTheMinimum()
		{
			CProductPropertiesItem item = CProductPropertiesItemFactory.createItem(partClassId.acs, "DSR", "125", null, null);
			COperationPoint op;
			// beyond qvMax 36.8 l/s the diagram's pressure range 5..150 Pa holds: the point goes to its minimum
			item.setAdjustedOperationPoint(processId.AIR_SUPPLY_FLOW, 100f);
			Assert.True(item.getOperationPoint(processId.AIR_SUPPLY_FLOW, out op));
			Assert.Equal(5f, op.dpTot_pa);
			// in the range the limits are the curve's pressure (q/k)² at 20 l/s: their midpoint
			item.setAdjustedOperationPoint(processId.AIR_SUPPLY_FLOW, 20f);
			Assert.True(item.getOperationPoint(processId.AIR_SUPPLY_FLOW, out op));
			Assert.Equal(Math.Pow(20 / 2.6, 2), op.dpTot_pa, 1);
			Assert.True(op.totalSound > 0);
		}

		[Fact]
		public void AhuClickIsClampedToTheSteplessPressureLimits()
		{
			CProductPropertiesItem ahu = CProductPropertiesItemFactory.createItem(partClassId.ahu, "AHU", null, null, null);
			Assert.IsType<CProductPropertiesFanItem>(ahu);
			Assert.Equal(new[] { processId.SUPPLY_AIR, processId.EXTRACT_AIR }, ahu.processInfo.processIds.ToArray());
			CDiagram d;
			Image png;
			Assert.True(ahu.getTechDiagram(processId.SUPPLY_AIR, out d, out png, DiagramSize));
			Image sound;
			Assert.True(ahu.hasSoundData(processId.SUPPLY_AIR) && ahu.getSoundGraph(processId.SUPPLY_AIR, out sound, DiagramSize));

			foreach (bool top in new[] { true, false })
			{
				Point p = pixelAt(d, 600f, top);
				float qv = d.xPixelToReal(p.X), min = 0, max = 0;
				Assert.True(ahu.processInfo.ahuProduct.getDpTotLimitsStepless(systemTypeId.SUPPLY_SYSTEM, qv, ref min, ref max));
				ahu.setOperationPoint(processId.SUPPLY_AIR, p.X, p.Y, DiagramSize);
				COperationPoint op;
				Assert.True(ahu.getOperationPoint(processId.SUPPLY_AIR, out op));
				Assert.Equal(top ? max : min, op.dpTot_pa, 1);
			}
		}

		[Fact]
		public void PumpClickFindsWhereTheNetworkCurveMeetsThePumpCurve()
		{
			CProductPropertiesItem pump = CProductPropertiesItemFactory.createItem(partClassId.pmp, "CP", "25", null, null);
			CDiagram d;
			Image png;
			Assert.True(pump.getTechDiagram(processId.HEATING, out d, out png, DiagramSize));
			Point p = new Point(DiagramSize.Width / 2, DiagramSize.Height / 3);
			float qvClick = d.xPixelToReal(p.X), dpClick = d.yPixelToReal(p.Y) * 1000;   // l/s, kPa
			pump.setOperationPoint(processId.HEATING, p.X, p.Y, DiagramSize);
			COperationPoint op;
			Assert.True(pump.getOperationPoint(processId.HEATING, out op));
			// on the pump curve 45000 - 6000·qv² (Pa) and on the network curve k·qv² through the click
			Assert.Equal(45000 - 6000 * op.qv_ls * op.qv_ls, op.dpTot_pa, 0);
			Assert.Equal(dpClick / (qvClick * qvClick), op.dpTot_pa / (op.qv_ls * op.qv_ls), 0);
		}

		[Fact]
		public void UnitsConvertBetweenModelAndPresentationUnits()
		{
			double v = 10;
			Assert.True(TorviLix.CUnits.convertValue(ref v, unitId.uiLiterPerSec, unitId.uiCubicMeterPerHour));
			Assert.Equal(36.0, v, 6);
			Assert.False(TorviLix.CUnits.convertValue(ref v, unitId.uiLiterPerSec, unitId.uiPascal));
			string label = null;
			Assert.True(TorviLix.CUnits.getUnitLabel(unitId.uiKiloPascal, ref label, true));
			Assert.Equal("[kPa]", label);

			QProductBrowse.Common.CUnits units = (QProductBrowse.Common.CUnits)QProductBrowse.Common.CUnits.current.Clone();
			units.airQvUnitId = unitId.uiCubicMeterPerHour;
			units.liqDpUnitId = unitId.uiPascal;
			COperationPoint op = new COperationPoint(processId.AIR_SUPPLY_FLOW, 20f, 50f, new CConnectionSize { width = 125 });
			float qv, dp, ve;
			Assert.True(op.getPresentationValues(out qv, out dp, out ve, units));
			Assert.Equal(72f, qv, 3);
			Assert.Equal(50f, dp);
			Assert.Equal(20 / 1000.0 / (Math.PI / 4 * 0.125 * 0.125), ve, 3);
			// liquid processes take the liquid units: kPa by default, shown here in Pa
			double dpLiquid = 2;
			Assert.True(units.convertDpUnits(processId.LIQUID_FLOW, false, ref dpLiquid));
			Assert.Equal(2000.0, dpLiquid, 6);
			Assert.Equal("72", units.qvToString(processId.AIR_SUPPLY_FLOW, 72.4));
		}

		[Fact]
		public void SearchParametersAreValidatedAndNarrowTheSearch()
		{
			CPropertyItem[] props = new CPropertyItem[0];
			CProductSearchItem cls = new CProductSearchItem { id = "C;;201" };
			Assert.True(CProductSearchManager.instance.productSearcher.getSearchPropertiesInfo(ref cls, ref props));
			CSearchProperty airFlow = props.Select(p => new CSearchProperty(p)).Single(p => p.CriteriaId == searchCriteriaId.scAirFlow);

			CProductSearchItem[] found = null;
			ManualResetEvent done = new ManualResetEvent(false);
			string error = null;
			CThreadManager.instance.statusMessage += s => { };
			CThreadManager.instance.noticeMessage += s => { };
			CThreadManager.instance.errorMessage += s => { error = s; done.Set(); };
			CThreadManager.instance.unhandledException += ex => { throw ex; };
			CSearchParamsVM search = new CSearchParamsVM(items => { found = items; done.Set(); });
			CProductSearchFilter supplyTerminals = new CProductSearchFilter();
			supplyTerminals.addPartClass(partClassId.acs);
			CProductSearchManager.instance.commonFilter = supplyTerminals;

			CBoundarySearchProperty range = (CBoundarySearchProperty)search.addParam(airFlow).Model;
			CSearchParamCommonVM common = new CSearchParamCommonVM(range);
			common.SelectedComboIndex = common.ComparisonItems.Count - 1;   // between
			Assert.True(common.Value2Visible);
			common.Value1 = "25";
			common.Value2 = "10";
			Assert.Null(search.createFilter(out error));
			Assert.Equal("Nominal air flow: Invalid value", error);
			common.Value2 = "abc";
			Assert.False(range.ValidateValues(out error));

			foreach (string[] between in new[] { new[] { "10", "20" }, new[] { "25", "60" } })
			{
				common.Value1 = between[0];
				common.Value2 = between[1];
				done.Reset();
				search.SearchCommand.Execute(null);
				Assert.True(done.WaitOne(20000));
				Assert.Equal(between[0] == "10" ? new[] { "DSR", "SPV" } : new[] { "DSR" }, found.Select(f => f.code).ToArray());
			}
			CProductSearchManager.instance.commonFilter = null;
		}

		[Fact]
		public void SizeTreeGroupsCodesAtTheSeparatorAndSortsNumbersByValue()
		{
			CProductSearchItem[] sizes = new[] { "DSR-100", "DSR-80", "DSR-125", "X-1-a", "X-1-b", "Y" }
				.Select(c => new CProductSearchItem { id = "S;;201;0;DSR;" + c, code = c }).ToArray();
			CSizeItem root = CSizeItemVM.GetSizeTree(sizes, null);
			Assert.Equal(new[] { "DSR", "X-1", "Y" }, root.Items.Select(i => i.Name));
			Assert.Equal(new[] { "80", "100", "125" }, root.Items[0].Items.Select(i => i.Name));
			Assert.Equal("X-1-b", root.Items[1].Items[1].Product.code);
			Assert.Equal("Y", root.Items[2].Product.code);
		}

		[Fact]
		public void ContentIndexUpdateIndexesEveryCatalogueFile()
		{
			CThreadManager.instance.statusMessage += s => { };
			CThreadManager.instance.errorMessage += s => { };
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				CThreadManager.instance.contentIndexUpdate((s, e) => done.Set());
				Assert.True(done.WaitOne(20000));
			}
			Assert.True(QpdSrv.isContentIndexUpdateChecked());
			string[] toAdd = null, toDelete = null;
			Assert.True(QpdSrv.checkContentIndexUpdate(ref toAdd, ref toDelete));
			Assert.Empty(toAdd);
			Assert.Empty(toDelete);
		}
	}
}
