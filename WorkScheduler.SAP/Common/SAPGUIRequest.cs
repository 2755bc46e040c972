/*
 * Holds a SAPGUICmd command, an input date and a SAPGUIData list that the constructor starts empty
 * rather than null.
 */
using System;
using System.Collections.Generic;
using WorkScheduler.SAP.Common.Model;

namespace WorkScheduler.SAP.Common
{
    public class SAPGUIRequest
    {
        public SAPGUIRequest()
        {
            Data = [];
        }
        public SAPGUICmd Cmd { get; set; }

        public DateTime InputDate { get; set; }

        public List<SAPGUIData> Data { get; set; }
    }

}
