/*
 * Implements the SAP script contract without contacting SAP. Connecting only sets a flag, reading
 * returns one fixed project line, and writing places a one-line summary of its arguments on the
 * clipboard through ClipboardCom.
 */
using System;
using System.Collections.Generic;

using WorkScheduler.SAP.Common.Model;

using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.SAP.cmd.Common
{
    internal class SAPScriptMock : ISAPScript
    {
        private readonly LogProxy logProxy_;

        private bool isConnected_;

        internal SAPScriptMock(LogProxy logProxy)
        {
            this.logProxy_ = logProxy ?? throw new ArgumentNullException(nameof(logProxy));
        }

        public void Connect(SAPGUIConnect connect)
        {
            // The connect settings are ignored, and IsConnected returns true from the first call
            // onward.
            this.isConnected_ = true;
        }

        public bool IsConnected()
        {
            return this.isConnected_;
        }

        public void SetConfigure(SAPGUIConfigure cfg)
        {
        }

        public List<SAPGUIProjectLine> ReadTimeReport(DateTime inputDate)
        {
            return new List<SAPGUIProjectLine>()
            {
                new SAPGUIProjectLine()
                {
                    Network = "1",
                    Activity = "2",
                    AttendanceAbsence= "3",
                    Overtime = "U",
                    Monday = 5
                }
            };
        }

        public void WriteTimeReport(DateTime inputDate, List<SAPGUIProjectLine> newData, bool saveAfterWrite)
        {
            // A null list yields a count of -1, so the text reads as the date's default string,
            // then " - -1 - False" when saving is off.
            ClipboardCom.SetText($"{inputDate} - {newData?.Count ?? -1} - {saveAfterWrite}");
        }
    }
}
