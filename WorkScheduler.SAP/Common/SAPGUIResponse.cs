/*
 * Pairs a SAPGUIResult with a SAPGUIData list that starts empty, so Data is not null after
 * construction.
 */
using System.Collections.Generic;
using WorkScheduler.SAP.Common.Model;

namespace WorkScheduler.SAP.Common
{
    public class SAPGUIResponse
    {
        public SAPGUIResponse()
        {
            Data = [];
        }
        public SAPGUIResult Result { get; set; }

        public List<SAPGUIData> Data { get; set; }
    }

}
