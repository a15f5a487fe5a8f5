using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Welvidor.RevitCommonUtils;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>The rules the add-ins' result checks and the family builders rest on.</summary>
	public class XmlParserTests
	{
		private const string Result =
			"<result><device qpdManufacturerProdId='PX-200' airflow_ls='12,5'><name>Silencer</name></device>" +
			"<family><Class>FAM_DUSR</Class><variant selected='0'><Qv>1</Qv></variant><variant selected='1'><Qv>42.5</Qv></variant></family>" +
			"<warning/></result>";

		private static CXmlParser open(string xml)
		{
			CXmlParser parser = new CXmlParser();
			Assert.True(parser.openXmlForRead(new StringReader(xml)), parser.errorDesc());
			return parser;
		}

		[Fact]
		public void ValueNotFoundLeavesTheRefUntouchedAndReturnsFalse()
		{
			using (CXmlParser parser = open(Result))
			{
				string text = "kept";
				double number = 7;
				Assert.False(parser.queryStringValue("//error", ref text));
				Assert.False(parser.queryStringValue("//device/@cooling_power_W", ref text));
				Assert.Equal("kept", text);
				Assert.False(parser.queryDoubleValue("//Block/prop[@id='SupplyPressureRise']", ref number));
				Assert.False(parser.queryDoubleValue("//family/Class", ref number));
				Assert.Equal(7, number);
				Assert.Null(parser.navigatorToElement("//Block"));
				// an empty element is found, with empty text
				Assert.True(parser.queryStringValue("//warning", ref text));
				Assert.Equal("", text);
			}
		}

		[Fact]
		public void AttributeAndPredicateXPathsReadValues()
		{
			using (CXmlParser parser = open(Result))
			{
				string text = null;
				double number = 0;
				Assert.True(parser.queryStringValue("//device/@qpdManufacturerProdId", ref text));
				Assert.Equal("PX-200", text);
				Assert.True(parser.queryDoubleValue("//device/@airflow_ls", ref number));
				Assert.Equal(12.5, number);
				Assert.True(parser.queryDoubleValue("//family/variant[@selected='1']/Qv", ref number));
				Assert.Equal(42.5, number);
				Assert.Equal("device", parser.navigatorToElement("//device").Name);
			}
		}

		[Fact]
		public void FailedOpenReturnsFalseWithTheReasonAndFindsNothing()
		{
			using (CXmlParser parser = new CXmlParser())
			{
				Assert.False(parser.openXmlForRead(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "output.xml")));
				Assert.NotEqual("", parser.errorDesc());
				Assert.Null(parser.navigatorToElement("//device"));
				Assert.False(parser.openXmlForRead(new StringReader("<result><device></result>")));
				Assert.NotEqual("", parser.errorDesc());
			}
		}

		[Fact]
		public void NestedInsertsRoundTripThroughSaveXmlStream()
		{
			Stream stream = new MemoryStream();
			using (CXmlParser parser = new CXmlParser())
			{
				Assert.True(parser.createXmlFile("CreateFamily"));
				parser.insertStringValue("QPDClass/Name", "FAM_DUSR");
				parser.insertStringValue("ProductID", "PX-200");
				parser.insertStringValue("QPD/Filename", "/tmp/x/output.qpd");
				parser.insertStringValue("Application/Name", "Privoza");
				Assert.True(parser.saveXmlStream(stream));
			}
			// the stream is handed on at the start of the document
			Assert.Equal(0, stream.Position);
			using (CXmlParser parser = new CXmlParser())
			{
				Assert.True(parser.openXmlForRead(new StreamReader(stream)));
				string text = null;
				Assert.True(parser.queryStringValue("/CreateFamily/QPDClass/Name", ref text));
				Assert.Equal("FAM_DUSR", text);
				Assert.True(parser.queryStringValue("//QPD/Filename", ref text));
				Assert.Equal("/tmp/x/output.qpd", text);
				Assert.True(parser.queryStringValue("//ProductID", ref text));
				Assert.Equal("PX-200", text);
				Assert.Equal(4, parser.navigatorToElement("/CreateFamily").SelectChildren(XPathNodeType.Element).Count);
			}
		}

		[Fact]
		public void WhatIsWrittenThroughTheNavigatorIsSavedAndOpenedForWrite()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				using (CXmlParser parser = new CXmlParser())
				{
					parser.createXmlFile("Welvidor");
					foreach (string id in new[] { "AHU-1", "AHU-2" })
					{
						XmlWriter writer = parser.navigator.AppendChild();
						writer.WriteStartElement("Block");
						writer.WriteAttributeString("id", id);
						writer.WriteEndElement();
						writer.Close();
					}
					Assert.True(parser.saveXmlFile(path));
				}
				using (CXmlParser parser = new CXmlParser())
				{
					Assert.True(parser.openXmlFileForWrite(path));
					XPathNavigator block = parser.navigatorToElement("//Block");
					Assert.Equal("AHU-1", block.GetAttribute("id", ""));
					Assert.True(block.MoveToNext("Block", ""));
					Assert.Equal("AHU-2", block.GetAttribute("id", ""));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
