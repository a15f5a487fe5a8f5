using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitQpdUtils.Attributes;
using Welvidor.TemplateUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// The rules the family creation from product data rests on: part classes, templates, product data on types.
	/// </summary>
	[Collection("template database")] // TemplateXMLDB reads its one resource reader once: not from two threads
	public class ProductDataTests
	{
		/// <summary>A project with one loaded family of the category, with the types named.</summary>
		internal static Family loadedFamily(RevitApp app, Document project, BuiltInCategory category, string name, params string[] types)
		{
			Document doc = RevitHost.DemoProject.familyDocument(app);
			doc.OwnerFamily.Name = name;
			doc.OwnerFamily.FamilyCategory = Category.GetCategory(doc, category);
			using (Transaction t = new Transaction(doc, "types"))
			{
				t.Start();
				FamilyParameter radius = doc.FamilyManager.AddParameter("MC_R1", BuiltInParameterGroup.PG_MECHANICAL, ParameterType.PipeSize, false);
				foreach (string type in types)
				{
					doc.FamilyManager.NewType(type);
					doc.FamilyManager.Set(radius, 7.5 / 304.8);
				}
				t.Commit();
			}
			return doc.LoadFamily(project);
		}

		[Fact]
		public void PartClassNameGivesItsIdAndTheClassCategory()
		{
			Assert.Equal(201, QpdUtils.partClassNameToId("FAM_DUSR"));
			Assert.Equal(206, QpdUtils.partClassNameToId("FAM_CHBM"));
			Assert.Equal(-1, QpdUtils.partClassNameToId("FAM_NONE"));
			Assert.Equal(BuiltInCategory.OST_DuctTerminal, QpdUtils.getBuiltInCategory(101));
			Assert.Equal(BuiltInCategory.OST_MechanicalEquipment, QpdUtils.getBuiltInCategory(104));
		}

		[Fact]
		public void TemplateIsChosenByPartClassElseCategoryWithHostAndGeometryType()
		{
			CTemplate terminal = TemplateXMLDB.getTemplate(201, 100, 1);
			Assert.Equal("Metric Air Terminal.rfa", terminal.Name);
			Assert.Equal("XYZconnectorHolder", terminal.ConnectorHolder);
			Assert.Equal("Metric Air Terminal.rfa", TemplateXMLDB.getTemplate(208, 100, 2).Name);
			// lights are face based: no work plane based template, a face based one without a connector holder
			Assert.Null(TemplateXMLDB.getTemplate(502, 100, 1));
			CTemplate light = TemplateXMLDB.getTemplate(502, 200, 1);
			Assert.Equal("Metric Lighting Fixture Face Based.rfa", light.Name);
			Assert.True(string.IsNullOrEmpty(light.ConnectorHolder));
			// a fan has no template of its class: its category chooses
			Assert.Null(TemplateXMLDB.getTemplate(210, 100, 1));
			Assert.Equal("Metric Duct Accessory.rfa", TemplateXMLDB.getTemplate("OST_DuctAccessory", 100, 1).Name);
		}

		[Fact]
		public void TemplateBoundToBothTheClassAndTheCategoryIsFound()
		{
			Assert.Equal("Metric Air Terminal.rfa", TemplateXMLDB.getTemplate("OST_DuctTerminal", 201, 100, 1)?.Name);
		}

		[Fact]
		public void ProductDataStoredOnATypeIsReadBack()
		{
			RevitApp app = new RevitApp();
			Document project = app.NewProjectDocument("Project");
			FamilySymbol symbol = loadedFamily(app, project, BuiltInCategory.OST_DuctTerminal, "DSR", "DSR-125").Symbols().Single();
			using (Transaction t = new Transaction(project, "product data"))
			{
				t.Start();
				CMagiProductData data = new CMagiProductData(symbol);
				Assert.True(data.dataInLegacyFormat);
				data.productFamilyId = "DSR";
				data.qpdHex = "3C71706400";
				data.symbolId = "3-SU-007";
				data.flags |= 4;
				t.Commit();
			}

			CMagiProductData read = new CMagiProductData(symbol);
			Assert.False(read.dataInLegacyFormat);
			Assert.Equal("DSR", read.productFamilyId);
			Assert.Equal(new byte[] { 0x3C, 0x71, 0x70, 0x64, 0x00 }, read.qpdData.bytes.ToArray());
			Assert.Equal("3-SU-007", read.symbolId);
			Assert.Equal(4, read.flags);
		}

		[Fact]
		public void ProductTypeIsFoundByTheProductIdOrCodeItCarries()
		{
			RevitApp app = new RevitApp();
			Document project = app.NewProjectDocument("Project");
			Family family = loadedFamily(app, project, BuiltInCategory.OST_MechanicalEquipment, "RAD22", "RAD 300x600", "RAD 300x600 DN20");
			FamilySymbol[] types = family.Symbols().ToArray();
			using (Transaction t = new Transaction(project, "products"))
			{
				t.Start();
				types[0].get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set("RAD-22-300-600");
				types[0].get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).Set("RAD220306");
				types[1].get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).Set("RAD220306");
				types[1].LookupParameter("MC_R1").Set(10 / 304.8);
				t.Commit();
			}
			Assert.Same(types[0], CElementIter.productFamilySymbol(project, family, "RAD-22-300-600"));
			Assert.Same(types[0], CElementIter.productFamilySymbol(project, family, "RAD220306"));
			Assert.Same(types[1], CElementIter.productFamilySymbol(project, family, "RAD220306", 20 / 304.8));
			Assert.Null(CElementIter.productFamilySymbol(project, family, "RAD-22-500-600"));
		}

		/// <summary>A type that holds no product data gives no qpd data, as it gives no other value.</summary>
		[Fact]
		public void TypeWithoutProductDataGivesNoQpdData()
		{
			RevitApp app = new RevitApp();
			Document project = app.NewProjectDocument("Project");
			FamilySymbol symbol = loadedFamily(app, project, BuiltInCategory.OST_DuctTerminal, "DSR", "DSR-125").Symbols().Single();

			CMagiElementData data = new CMagiElementData(symbol);
			Assert.True(data.isEmpty);
			Assert.Null(data.qbData);
		}
	}
}
