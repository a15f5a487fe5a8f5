using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Configurators;
using Welvidor.RevitCommonUtils;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>Caldalix Addsewer (job 4) and the product data its export hands on.</summary>
	public class CaldalixTests
	{
		/// <summary>
		/// An export of products from two catalogue files is one qpd wrapping both: a product is selected
		/// across them, and its own family gives the class, the family and the bytes kept on the type.
		/// </summary>
		[Fact]
		public unsafe void WrappedQpdSelectsTheProductInItsOwnFamily()
		{
			string qpd = Path.GetTempFileName(), ddq = Path.Combine(Catalogue.ExeDir, "MagiQpd.ddq");
			File.WriteAllBytes(qpd, Catalogue.QpdOf(new[] { "FD-110", "GT-2" }.Select(id => Catalogue.All().First(p => p.Id == id))));
			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				fixed (char* d = ddq, q = qpd, gt = "GT-2", none = "NONE-1")
				{
					Assert.True(CQbase.open(qb, d, q));
					Assert.Equal("FD-75", new string(CQbase.productId(qb)));
					Assert.True(CQbase.selectProduct(qb, gt));
					Assert.Equal("FAM_SECO", new string(CQbase.partClassName(qb)));
					Assert.Equal("GT", new string(CQbase.familyId(qb)));
					XElement stored = XDocument.Parse(Encoding.UTF8.GetString(Enumerable.Range(0, CQbase.qpdSize(qb)).Select(i => CQbase.qpdData(qb)[i]).ToArray())).Root;
					Assert.Equal("FAM_SECO", (string)stored.Attribute("class"));
					Assert.Empty(stored.Elements("qpd"));
					Assert.False(CQbase.selectProduct(qb, none));
				}
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
				File.Delete(qpd);
			}
		}
	}
}
