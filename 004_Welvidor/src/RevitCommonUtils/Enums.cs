namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// MEP discipline of a family connector. The families set it under several names; the connector reads the
    /// MEP_ names: one value per discipline, the other names are aliases.
    /// </summary>
    public enum CMepDiscipline
    {
        MEP_DUCT = 1,
        Mechanical = MEP_DUCT,
        Mech = MEP_DUCT,
        DUCT = MEP_DUCT,
        Ventilation = MEP_DUCT,

        MEP_PIPE = 2,
        Plumbing = MEP_PIPE,
        Piping = MEP_PIPE,
        PIPE = MEP_PIPE,
        E_MEP_HI_SYSTEM = MEP_PIPE,

        MEP_ELECTRICAL = 3,
        Electrical = MEP_ELECTRICAL
    }

    /// <summary>
    /// How a family connector is created: STATIC on a face of a small cube of its own, MOVING on the face of a
    /// connector holder instance whose parameters place it. The families set it under several names; those
    /// that give holder parameters are MOVING. A connector left at 0 is not created (it comes with the template).
    /// </summary>
    public enum CConnectorCreationMethod
    {
        STATIC = 1,
        AlwaysCreateConnector = STATIC,

        MOVING = 2,
        ShouldNotBeUsed = MOVING,
        SetParam = MOVING,
        REVIT_ADD_ASSEMBLY = MOVING,
        CreateConnectorOnDemand = MOVING,
        E_UNDERSIDE = MOVING
    }

    /// <summary>
    /// Items of the product data kept on a family type (CMagiProductData).
    /// </summary>
    public enum MagiProductProperty
    {
        AdditionalSymbolId,
        Flags,
        PartTypeId,
        ProductFamilyId,
        Qpd,
        SymbolFile,
        SymbolId,
        XML
    }

    /// <summary>
    /// The kind of element the product data is kept on.
    /// </summary>
    public enum ProductDataHostType
    {
        ElementType,
        FamilySymbol,
        Family
    }

    /// <summary>
    /// Fields of the product data entity (CMagiElementData).
    /// </summary>
    public enum ElementDataField
    {
        additionalSymbolId,
        flags,
        family,
        qbd,
        symbolFileName,
        symbolId,
        XML
    }
}
