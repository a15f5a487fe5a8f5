using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.RevitQpdUtils.Attributes
{
    /// <summary>
    /// Product data (QPD) and dictionary (DDQ) helpers of the family creation: opening, part classes, categories.
    /// </summary>
    public static class QpdUtils
    {
        /// <summary>
        /// Opens the dictionary and the product data file into qb (the first product selected).
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool openQb(CQbase* qb, string ddqPath, string qpdPath, [MarshalAs(UnmanagedType.U1)] bool showError)
        {
            bool opened = false;
            fixed (char* ddq = ddqPath, qpd = qpdPath)
            {
                opened = CQbase.open(qb, ddq, qpd);
            }
            if (!opened && showError)
            {
                MessageBox.Show("Cannot open product data:\n" + new string(CQbase.lastError(qb)), "MagiCAD", MessageBoxButtons.OK);
            }
            return opened;
        }

        /// <summary>
        /// Part class id of a part class name ("FAM_DUSR" gives 201), -1 when the dictionary has no such class.
        /// </summary>
        public static unsafe int partClassNameToId(string partClassName)
        {
            fixed (char* name = partClassName)
            {
                return CQbase.partClassIdOf(null, name);
            }
        }

        /// <summary>
        /// The built-in category of an RFA category id of the dictionary (101 gives OST_DuctTerminal).
        /// </summary>
        public static unsafe BuiltInCategory getBuiltInCategory(int rfaCategory)
        {
            char* name = CQbase.builtInCategoryOf(null, rfaCategory);
            BuiltInCategory category = BuiltInCategory.INVALID;
            if (name != null)
            {
                Enum.TryParse<BuiltInCategory>(new string(name), out category);
            }
            return category;
        }

        /// <summary>
        /// Makes the product productId (of the part class partClassId) the one whose attributes qb gives.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool copyFamilyAttributes(CQbase* qb, int partClassId, string productId)
        {
            fixed (char* id = productId)
            {
                if (!CQbase.selectProduct(qb, id))
                {
                    return false;
                }
            }
            return CQbase.partClassId(qb) == partClassId;
        }
    }
}
