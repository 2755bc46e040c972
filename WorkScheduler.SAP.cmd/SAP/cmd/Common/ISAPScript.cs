/*
 * Internal contract for driving an SAP time report: connect and configure a session, then read a
 * date's project lines or write new lines with optional saving.
 */
using System;
using System.Collections.Generic;

using WorkScheduler.SAP.Common.Model;

namespace WorkScheduler.SAP.cmd.Common
{
    internal interface ISAPScript
    {
        void Connect(SAPGUIConnect connect);
        bool IsConnected();
        void SetConfigure(SAPGUIConfigure cfg);
        List<SAPGUIProjectLine> ReadTimeReport(DateTime inputDate);
        void WriteTimeReport(DateTime inputDate, List<SAPGUIProjectLine> newData, bool saveAfterWrite);
    }
}
