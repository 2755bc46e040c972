/*
 * Response message: a result and a list of typed payloads.
 */
using System.Collections.Generic;
using WorkScheduler.SAP.Common.Model;

namespace WorkScheduler.SAP.Common
{
    public class SAPGUIResponse
    {
        public SAPGUIResponse()
        {
            // Starts empty so payloads can be added directly.
            this.Data = new List<SAPGUIData>();
        }

        public SAPGUIResult Result { get; set; }
        public List<SAPGUIData> Data { get; set; }
    }
}
