/*
 * Request message: a command, an input date and a list of typed payloads.
 */
using System.Collections.Generic;
using System;
using WorkScheduler.SAP.Common.Model;

namespace WorkScheduler.SAP.Common
{
    public class SAPGUIRequest
    {
        public SAPGUIRequest()
        {
            // Data starts as an empty list, so callers can add items without creating one.
            this.Data = new List<SAPGUIData>();
        }

        public SAPGUICmd Cmd { get; set; }

        public DateTime InputDate { get; set; }

        public List<SAPGUIData> Data { get; set; }
    }
}
