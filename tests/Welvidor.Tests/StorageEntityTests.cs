using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Welvidor.RevitAPI.ExtStorage;
using Xunit;

namespace Welvidor.Tests
{
	public class StorageEntityTests
	{
		private static Schema schema()
		{
			Guid guid = Guid.NewGuid();
			SchemaBuilder b = new SchemaBuilder(guid);
			b.SetSchemaName("Test" + guid.ToString("N"));
			b.AddSimpleField("Name", typeof(string));
			b.AddArrayField("Codes", typeof(int));
			return b.Finish();
		}

		private static Element element(out Document doc)
		{
			doc = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument("Storage");
			return doc.ProjectInformation;
		}

		[Fact]
		public void ChangedValueIsSavedToTheElementAndAnUnchangedOneIsNotWritten()
		{
			Schema s = schema();
			Element e = element(out Document doc);
			StorageEntity se = StorageEntity.FromEntity(new Entity(s));
			using (Transaction t = new Transaction(doc, "save"))
			{
				t.Start();
				se.SetFieldValue("Name", "AHU-1");
				Assert.True(se.ChangesPending);
				se.SaveTo(e);
				Assert.False(se.ChangesPending);
				Assert.Equal("AHU-1", e.GetEntity(s).Get<string>("Name"));

				e.DeleteEntity(s);
				se.SetFieldValue("Name", "AHU-1");
				Assert.False(se.ChangesPending);
				se.SaveTo(e);
				Assert.False(e.GetEntity(s).IsValid());
				se.SaveTo(e, true);
				Assert.Equal("AHU-1", e.GetEntity(s).Get<string>("Name"));
				t.Commit();
			}
		}

		[Fact]
		public void ArrayValuesCompareByContent()
		{
			StorageEntity se = StorageEntity.FromEntity(new Entity(schema()));
			se.SetFieldValue<IList<int>>("Codes", new List<int> { 1, 2 });
			Assert.True(se.ChangesPending);
			Element e = element(out Document doc);
			using (Transaction t = new Transaction(doc, "save"))
			{
				t.Start();
				se.SaveTo(e);
				t.Commit();
			}
			se.SetFieldValue<IList<int>>("Codes", new List<int> { 1, 2 });
			Assert.False(se.ChangesPending);
			se.SetFieldValue<IList<int>>("Codes", new List<int> { 2, 1 });
			Assert.True(se.ChangesPending);
		}

		[Fact]
		public void FromEntityRefusesNull()
		{
			Assert.Throws<ArgumentNullException>(() => StorageEntity.FromEntity(null));
		}
	}
}
