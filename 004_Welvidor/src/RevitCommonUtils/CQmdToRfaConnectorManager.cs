/*
 * Collects connector parameter names from a model reached through Module1 calls and sorts them
 * into a duct list and a pipe list. getConnectorParameterNames walks the connection points from
 * Module1.gpp, stepping with Module1.gox, and asks connectorExist whether each one counts.
 * connectorExist decides by scanning the model's variable chain for a matching name. Both methods
 * take raw pointers, so they run in unsafe context, and the class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.Revit;
using System.Windows.Forms;

namespace Welvidor.RevitCommonUtils
{
    class  CQmdToRfaConnectorManager
    {
        /// <summary>
        /// Returns true at once when Module1.gph(c) is false, without looking at any variable.
        /// Otherwise the first variable whose name equals the name from Module1.gpi decides: a
        /// nonzero Module1.gmy gives true. No match gives false.
        /// </summary>
        unsafe public  bool connectorExist(CQmodelRfa* qmdRfaMdl, CQmrConnectionPoint* c)
        {
            char* WCP = null;
            if (Module1.gph(c))
                WCP = Module1.gpi(c);
            else 
                return true;

            unsafe
            {
                CQmrVariable* v = Module1.gpl(qmdRfaMdl);

                while (v != null)
                {
                    char* name = Module1.gmw(v);
                    // wcscmp returns 0 only for equal wide strings, and the method returns on the
                    // first match, so later variables with the same name are never reached.
                    if (Module1.wcscmp(name, WCP) == 0)
                    {
                        if (Module1.gmy(v) != 0)
                            return true;
                        else
                            return false;
                    }
                    v = Module1.gmv(v);
                }
                return false;
               
            }
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them and skips names already present, so
        /// repeated calls accumulate names without duplicates. Module1.gpb picks the branch: 201 to
        /// 299 go to the duct list and 301 to 699 to the pipe list. Any other value, including
        /// exactly 300, is skipped. For example, 250 is duct and 450 is pipe. The result is always
        /// true.
        /// </summary>
        unsafe public  bool getConnectorParameterNames(CQmodelRfa* qmdRfaMdl, ref List<string> ductConnectorParamNames,
            ref List<string> pipeConnectorParamNames)
        {
            string  paramName = null;
            string paramName2 = null, paramName3 = null;
            
            CQmrConnectionPoint* c = Module1.gpp(qmdRfaMdl);

            while (c!=null)
            {
                if (!connectorExist(qmdRfaMdl, c))
                {
                    c = Module1.gox(c);
                    continue;
                }
                
                if ((Module1.gpb(c) > 200 && Module1.gpb(c) < 300)) //duct connection
                {
                    paramName = "";
                    paramName2 = "";
                    paramName3 = "";
                    
                    // Module1.gpc chooses between one name from gpe and two names from gpf and
                    // gpg. The unused names stay empty and are filtered out by the checks below.
                    if(Module1.gpc(c))
                        paramName =  new string( Module1.gpe(c)) ;
                    else
                    {
                        paramName2  = new string( Module1.gpf(c) );
                        paramName3 = new string (Module1.gpg(c) );
                    }

                    if (!string.IsNullOrEmpty(paramName) && !ductConnectorParamNames.Contains(paramName))
			            ductConnectorParamNames.Add(paramName);
                    if (!string.IsNullOrEmpty(paramName2) && !ductConnectorParamNames.Contains(paramName2))
                        ductConnectorParamNames.Add(paramName2);
                    if (!string.IsNullOrEmpty(paramName3) && !ductConnectorParamNames.Contains(paramName3))
                        ductConnectorParamNames.Add(paramName3);
                }
                else if (Module1.gpb(c) > 300 && Module1.gpb(c) < 700)
                {
                    paramName = new string (Module1.gpe (c));

                    if (!string.IsNullOrEmpty(paramName) && !pipeConnectorParamNames.Contains(paramName))
			            pipeConnectorParamNames.Add(paramName);
                }
                else
                {
                    c = Module1.gox (c);
                    continue;
                }
                c = Module1.gox (c);
           }

           return true;
        }

    }
}
