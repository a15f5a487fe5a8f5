using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Document;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;
using Welvidor.RevitCommonUtils;
using WelvidorRevitAPI151;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// The Revit helpers of the WelvidorRevitAPI library on the stand-in's in-memory documents.
	/// </summary>
	public class ElementParameterTests
	{
		private const double FT = 0.3048;

		private static Document familyDocument(RevitApp app, BuiltInCategory category, string name, Action<Document> fill)
		{
			Document doc = RevitHost.DemoProject.familyDocument(app);
			doc.OwnerFamily.Name = name;
			doc.OwnerFamily.FamilyCategory = Category.GetCategory(doc, category);
			using (Transaction t = new Transaction(doc, "fill"))
			{
				t.Start();
				fill(doc);
				t.Commit();
			}
			return doc;
		}

		private static FamilyInstance place(Document project, Family family)
		{
			using (Transaction t = new Transaction(project, "place"))
			{
				t.Start();
				FamilySymbol symbol = family.Symbols().First();
				symbol.Activate();
				FamilyInstance instance = project.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
				t.Commit();
				return instance;
			}
		}

		[Fact]
		public void ValueSetBySharedIdReachesTheParameterWithThatGuid()
		{
			RevitApp app = new RevitApp();
			Document family = familyDocument(app, BuiltInCategory.OST_Sprinklers, "Sprinkler", doc => { });
			// the shared parameter is added to the family document (in a transaction of its own)
			CRevFamilyParam responseTime = new CRevFamilyParam(family, CSharedParamId.response_time);
			FamilyParameter shared = family.FamilyManager.get_Parameter(responseTime.name);
			Assert.True(shared.IsShared);

			Document project = app.NewProjectDocument("Project");
			FamilySymbol symbol = family.LoadFamily(project).Symbols().First();
			using (Transaction t = new Transaction(project, "set"))
			{
				t.Start();
				new CElementParameters(symbol).setValue<string>(CSharedParamId.response_time, "fast");
				t.Commit();
			}
			Assert.Equal("fast", symbol.get_Parameter(shared.GUID).AsString());
			string read = null;
			Assert.True(new CElementParameters(symbol).tryGetValue(CSharedParamId.response_time, ref read));
			Assert.Equal("fast", read);
		}

		[Fact]
		public void ValuesWithADisplayUnitAreStoredInInternalUnits()
		{
			RevitApp app = new RevitApp();
			Document family = familyDocument(app, BuiltInCategory.OST_PlumbingFixtures, "Floor drain",
				doc => doc.FamilyManager.AddParameter("Flow_Sewer", BuiltInParameterGroup.PG_PLUMBING, ParameterType.PipingFlow, true));
			Document project = app.NewProjectDocument("Project");
			FamilyInstance drain = place(project, family.LoadFamily(project));

			CElementParameters parameters = new CElementParameters(drain);
			using (Transaction t = new Transaction(project, "set"))
			{
				t.Start();
				parameters.setValue(CParamId.FLOW, 2.5, DisplayUnitType.DUT_LITERS_PER_SECOND);
				parameters.setValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, 1200, DisplayUnitType.DUT_MILLIMETERS);
				t.Commit();
			}
			Assert.Equal(0.0025 / (FT * FT * FT), drain.LookupParameter("Flow_Sewer").AsDouble(), 9);
			Assert.Equal(1.2 / FT, drain.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), 9);

			double flow = 0, elevation = 0;
			Assert.True(parameters.tryGetValue(CParamId.FLOW, ref flow));
			Assert.Equal(0.0025 / (FT * FT * FT), flow, 9);
			Assert.True(parameters.tryGetValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, ref elevation, DisplayUnitType.DUT_MILLIMETERS));
			Assert.Equal(1200, elevation, 6);
		}

		[Fact]
		public void MissingParameterIsNotReadAndCannotBeSet()
		{
			Document project = new RevitApp().NewProjectDocument("Project");
			CElementParameters parameters = new CElementParameters(project.ProjectInformation);
			double number = 7;
			string text = "kept";

			Assert.False(parameters.tryGetValue("concLocR", ref number));
			Assert.False(parameters.tryGetValue(CParamId.WATER_INPUT_TEMPERATURE, ref number));
			Assert.False(parameters.tryGetValue(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM, ref number, DisplayUnitType.DUT_CELSIUS));
			Assert.False(parameters.tryGetValue((CSharedParamId)SharedParamId.SYSTEM_PREFIX_SUFFIX, ref text));
			Assert.Equal(7, number);
			Assert.Equal("kept", text);
			// the exception the Caldalix command catches when the product has no flow parameter
			Assert.Throws<Autodesk.Revit.Exceptions.InvalidOperationException>(() => parameters.setValue(CParamId.FLOW, 1, DisplayUnitType.DUT_LITERS_PER_SECOND));
		}

		[Fact]
		public void FamilyIsFoundByCategoryAndName()
		{
			RevitApp app = new RevitApp();
			Document project = app.NewProjectDocument("Project");
			familyDocument(app, BuiltInCategory.OST_DuctAccessory, "Silencer", doc => doc.FamilyManager.NewType("Silencer 200")).LoadFamily(project);
			familyDocument(app, BuiltInCategory.OST_MechanicalEquipment, "Fan", doc => doc.FamilyManager.NewType("Fan 1")).LoadFamily(project);

			Family silencer = CElementIter.findFamily(project, BuiltInCategory.OST_DuctAccessory, "Silencer");
			Assert.Equal("Silencer", silencer.Name);
			Assert.Null(CElementIter.findFamily(project, BuiltInCategory.OST_MechanicalEquipment, "Silencer"));
			Assert.True(silencer.HasSymbols());
			FamilySymbol type = CElementIter.findFamilySymbol(project, BuiltInCategory.OST_DuctAccessory, "Silencer", "Silencer 200");
			Assert.Equal(type.Id, silencer.LookupSymbol().Id);
			Assert.Null(CElementIter.findFamilySymbol(project, BuiltInCategory.OST_DuctAccessory, "Silencer", "Fan 1"));
		}

		[Fact]
		public void FamilyParametersComeFromTheirDefinitions()
		{
			RevitApp app = new RevitApp();
			BuiltInCategory cat = BuiltInCategory.OST_PipeAccessory;
			CFamilyParamDef width = new CFamilyParamDef("W2D", ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY);
			width.categoryBindings.Add(new CCategoryBinding(cat, false, false, "10", ""));
			CFamilyParamDef angle = new CFamilyParamDef("ang2D", ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY);
			angle.categoryBindings.Add(new CCategoryBinding(cat, true, false, "", ""));
			CFamilyParamDef load = new CFamilyParamDef("Apparent Load", ParameterType.ElectricalApparentPower, BuiltInParameterGroup.PG_ELECTRICAL_LOADS);
			load.categoryBindings.Add(new CCategoryBinding(cat, false, false, "", "magiActivePower / magiCosPhi"));
			CParamDef partType = new CParamDef();
			partType.paramId = (int)BuiltInParameter.FAMILY_CONTENT_PART_TYPE;
			partType.categoryBindings.Add(new CCategoryBinding(cat, false, false, "20", ""));
			partType.partClassBindings.Add(new CPartClassBinding(307, false, false, "4", ""));

			Document family = familyDocument(app, cat, "Valve", doc =>
			{
				doc.OwnerFamily.AddParameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE, StorageType.Integer);
				using (CParameterManager manager = new CParameterManager(doc))
				{
					manager.addFamilyParameter(width, null);
					manager.addFamilyParameter(angle, null);
					manager.addFamilyParameter(load, null);
				}
				CElementParameters owner = new CElementParameters(doc.OwnerFamily);
				Assert.True(owner.parameter(partType).applyDefaultValue(cat, 307));
				Assert.Equal(4, doc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).AsInteger());
				Assert.True(owner.parameter(partType).applyDefaultValue(cat, 301));
				Assert.Equal(20, doc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).AsInteger());
			});

			FamilyManager fm = family.FamilyManager;
			Assert.False(fm.get_Parameter("W2D").IsInstance);
			Assert.Equal(10 / 304.8, fm.CurrentType.AsDouble(fm.get_Parameter("W2D")).Value, 9);
			Assert.True(fm.get_Parameter("ang2D").IsInstance);
			Assert.Equal("magiActivePower / magiCosPhi", fm.get_Parameter("Apparent Load").Formula);
		}

		[Fact]
		public void ASharedParameterIsBoundToTheElementsCategoryWhenFirstSet()
		{
			Document project = new RevitApp().NewProjectDocument("Bind");
			using (CParameterManager manager = new CParameterManager(project))
			{
				Assert.False(manager.parameter(CSharedParamId.ParamsCreated, project.ProjectInformation).bindingExists);
				using (Transaction t = new Transaction(project, "bind"))
				{
					t.Start();
					Assert.True(manager.parameter(CSharedParamId.ParamsCreated, project.ProjectInformation).set(""));
					t.Commit();
				}
				Assert.True(manager.parameter(CSharedParamId.ParamsCreated, project.ProjectInformation).bindingExists);
			}
		}
	}
}
