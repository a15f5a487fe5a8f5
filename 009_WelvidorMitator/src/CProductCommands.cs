using Autodesk.Revit.Attributes;

namespace Welvidor.Mitator
{
	// The Product Storage buttons: each opens the product browser on its product class
	// (the part class id and name of the dictionary MagiQpd.ddq).

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdSupplyType : CProductClass
	{
		public CdSupplyType()
		{
			SetProductClass(201, "FAM_DUSR");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdExtractType : CProductClass
	{
		public CdExtractType()
		{
			SetProductClass(202, "FAM_DUEX");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CCoolingBeamType : CProductClass
	{
		public CCoolingBeamType()
		{
			SetProductClass(206, "FAM_CHBM");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdFlowDamperType : CProductClass
	{
		public CdFlowDamperType()
		{
			SetProductClass(203, "FAM_DUFL");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdFireDamperType : CProductClass
	{
		public CdFireDamperType()
		{
			SetProductClass(204, "FAM_DUFI");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdOutdoorType : CProductClass
	{
		public CdOutdoorType()
		{
			SetProductClass(207, "FAM_DUOU");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdExhaustType : CProductClass
	{
		public CdExhaustType()
		{
			SetProductClass(208, "FAM_DUEH");
		}
	}

	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CdOtherComponentType : CProductClass
	{
		public CdOtherComponentType()
		{
			SetProductClass(211, "FAM_DUOT");
		}
	}
}
