/*
 * Declares per-process access to a product's diagrams and operation point. The technical diagram
 * and sound graph are drawn as images of a size the caller asks for. The operation point is set
 * either from a pixel position on that diagram or from a volume flow with an optional adjustment,
 * and can be read back.
 */
using TorviLix;
using System.Drawing;
using QProductBrowse.Common;

namespace QProductBrowse.Interfaces
{
    public interface IProcessProduct
    {
        /// <summary>
        /// Gets thread-safe operation point to given diagram for the highlight drawing purposes
        /// </summary>
        bool getTechDiagram(processId process, out CDiagram diagram, out Image diagramPng, Size diagramSize);        
        
        /// <summary>
        /// Takes the target image size from the caller, just as the diagram call does.
        /// </summary>
        bool getSoundGraph(processId process, out Image soundPng, Size soundSize);

        /// <summary>
        /// Sets product level operation point to desired location
        /// </summary>
        void setOperationPoint(processId process, int x, int y, Size diagramSize, float? adjustment);
        
        /// <summary>
        /// Sets product level operation point using volume flow and adjustment
        /// </summary>
        void setAdjustedOperationPoint(processId process, float qv_ls, float? adjustment);

        /// <summary>
        /// Gets the product level operation point
        /// </summary>
        bool getOperationPoint(processId process, out COperationPoint op);
    }
}
