using System;
using System.Linq;
using TorviLix;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>TorviLix's product search items and properties, over the stand-in catalogue.</summary>
	public class TorviLixTests
	{
		[Fact]
		public void FamilyAndSizeItemsAndTheirProperties()
		{
			CProductSearchItem family = new CProductSearchItem();
			Assert.True(family.initFamilyItem(partClassId.rad, "RAD22"));
			Assert.Equal("F;;301;0;RAD22", family.id);
			Assert.True(family.isProductFamily() && family.mayHasModel() && !family.isProductSize());

			CProductSearchItem size = new CProductSearchItem();
			Assert.False(size.initSizeItem(partClassId.rad, "RAD22", null));
			Assert.True(size.initSizeItem(partClassId.rad, "RAD22", "500-1000"));
			Assert.Equal("S;;301;0;RAD22;500-1000", size.id);

			using (CProductSearch ps = new CProductSearch())
			{
				CPropertyItem[] props = null;
				Assert.True(ps.getProductPropertiesInfo(ref size, ref props));
				Assert.Equal("Acme Hydronics", props.Single(p => p.propId == propertyId.manufacturer).txtValue);
				Assert.Equal(301, props.Single(p => p.propId == propertyId.partClass).iValue);
				Assert.Equal(980.0, props.Single(p => p.propId == propertyId.heatingPower).rValue);
				Assert.Equal(disciplineId.disWater, CProductSearch.disciplineOfPartClass(partClassId.rad));
			}
		}
	}
}
