namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Options used when a product family is created
    /// </summary>
    public class CFamilyCreateOptions
    {
        public bool connectorsOnDemandAdd;
        public bool connectorsHasPositionParams;
        public bool connectorsRotationCheck;

        public CFamilyCreateOptions()
        {
        }
    }
}
