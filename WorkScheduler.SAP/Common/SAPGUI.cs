/*
 * Starts a helper executable as a child process and exchanges JSON requests and replies with it
 * over a named pipe, turning weekly time-sheet lines into ProjectLine lists and back. The
 * constructor first replays every setting through the setting handler to fill the fields and the
 * shared SAPGUIConfigure. Then it starts the helper with a random pipe name, opens the pipe client
 * and sends the configuration; Connect, Read and Write rely on that state. Helper output goes to
 * the log, a helper ending with a nonzero code is restarted and reconfigured, and disposal asks it
 * to exit before killing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows;

using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Common.InterprocessCommunication;
using WorkScheduler.Base.Interface;
using WorkScheduler.SAP.Common.Model;
using WorkScheduler.SAP.Model;

namespace WorkScheduler.SAP.Common;

/// <summary>
/// Owns the helper process and the pipe client for its whole lifetime; DisposeCore releases both.
/// </summary>
internal class SAPGUI : Disposable
{
    private const string pluginName_ = "SAPGUI";

    internal const string clk_Exception = "SAPGUI.Exception";
    internal const string clk_Exception_ApplicationNotStarted = "SAPGUI.Exception.ApplicationNotStarted";

    /// <summary>
    /// Setting names handled by ApplicationConfiguration_SettingChanged; the constructor reads each
    /// of them once at startup.
    /// </summary>
    internal const string SettingOvertimeComment = "SAPGUI.OvertimeComment";
    internal const string SettingSaveAfterWrite = "SAPGUI.SaveAfterWrite";
    internal const string SettingTrimComment = "SAPGUI.TrimComment";
    internal const string SettingPipeTimeout = "SAPGUI.PipeTimeout";
    internal const string SettingOutputAllColumns = "SAPGUI.OutputAllColumns";
    internal const string SettingSAPPersonalNumber = "SAPGUI.SAPPersonalNumber";
    internal const string SettingSapIDTableCat = "SAPGUI.SapId.TableCat";
    internal const string SettingSapIDColLinetype = "SAPGUI.SapId.ColLinetype";
    internal const string SettingSapIDColRecCCtr = "SAPGUI.SapId.ColReceiverCostCenter";
    internal const string SettingSapIDColNetwork = "SAPGUI.SapId.ColNetwork";
    internal const string SettingSapIDColActivity = "SAPGUI.SapId.ColActivity";
    internal const string SettingSapIDColAttendanceAbsence = "SAPGUI.SapId.ColAttendanceAbsence";
    internal const string SettingSapIDColOvertime = "SAPGUI.SapId.ColOvertime";
    internal const string SettingSapIDColMonday = "SAPGUI.SapId.ColMonday";
    internal const string SettingSapIDColTuesday = "SAPGUI.SapId.ColTuesday";
    internal const string SettingSapIDColWednesday = "SAPGUI.SapId.ColWednesday";
    internal const string SettingSapIDColThursday = "SAPGUI.SapId.ColThursday";
    internal const string SettingSapIDColFriday = "SAPGUI.SapId.ColFriday";
    internal const string SettingSapIDColSaturday = "SAPGUI.SapId.ColSaturday";
    internal const string SettingSapIDColSunday = "SAPGUI.SapId.ColSunday";
    internal const string SettingNumberFormat = "SAPGUI.NumberFormat";
    internal const string SettingDateFormat = "SAPGUI.DateFormat";

    private readonly IApplicationConfiguration applicationConfiguration_;
    private readonly IAppInformation appInformation_;
    private readonly ILogProvider logProvider_;

    /// <summary>
    /// Marker written to and compared with a line's Overtime field; a null setting keeps the
    /// current value.
    /// </summary>
    protected string overtimeComment_ = "U";
    protected bool saveAfterWrite_;
    /// <summary>
    /// Milliseconds handed to NamedPipeClient; the setting replay in the constructor replaces the
    /// -1 start value before any client is created.
    /// </summary>
    protected int pipeTimeout_ = -1;
    protected bool trimComment_;

    /// <summary>
    /// Edited by the setting handler and sent with every configure request; the helper sees edits
    /// only at the next configure.
    /// </summary>
    protected readonly SAPGUIConfigure configure_ = new();

    /// <summary>
    /// Kept for the object's life, so a restarted helper and its new pipe client meet on the same
    /// name.
    /// </summary>
    private readonly string pipename_;
    private readonly Process sapCmd_;
    private NamedPipeClient? pipeClient_;
    /// <summary>
    /// Set by Connect and cleared when the helper exits; after a restart it stays false until
    /// Connect runs again.
    /// </summary>
    private bool isConnected_;

    public SAPGUI(IApplicationConfiguration applicationConfiguration, IAppInformation appInformation, ILogProvider logProvider)
    {
        applicationConfiguration_ = applicationConfiguration ?? throw new ArgumentNullException(nameof(applicationConfiguration_));
        appInformation_ = appInformation ?? throw new ArgumentNullException(nameof(appInformation));
        logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));

        // Later changes update the fields too, but pipeTimeout_ and configure_ only take effect
        // when a pipe client is created or a configure request is sent.
        applicationConfiguration_.SettingChanged += ApplicationConfiguration_SettingChanged;

        // Startup values go through the same handler as later changes, so both share one parsing
        // path; this must finish before the pipe client is created and configure_ is sent below.
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingOvertimeComment, applicationConfiguration_.GetOptionAsString(SettingOvertimeComment), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSaveAfterWrite, applicationConfiguration_.GetOptionAsString(SettingSaveAfterWrite), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingTrimComment, applicationConfiguration_.GetOptionAsString(SettingTrimComment), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingPipeTimeout, applicationConfiguration_.GetOptionAsString(SettingPipeTimeout), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingOutputAllColumns, applicationConfiguration_.GetOptionAsString(SettingOutputAllColumns), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSAPPersonalNumber, applicationConfiguration_.GetOptionAsString(SettingSAPPersonalNumber), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDTableCat, applicationConfiguration_.GetOptionAsString(SettingSapIDTableCat), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColLinetype, applicationConfiguration_.GetOptionAsString(SettingSapIDColLinetype), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColRecCCtr, applicationConfiguration_.GetOptionAsString(SettingSapIDColRecCCtr), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColNetwork, applicationConfiguration_.GetOptionAsString(SettingSapIDColNetwork), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColActivity, applicationConfiguration_.GetOptionAsString(SettingSapIDColActivity), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColAttendanceAbsence, applicationConfiguration_.GetOptionAsString(SettingSapIDColAttendanceAbsence), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColOvertime, applicationConfiguration_.GetOptionAsString(SettingSapIDColOvertime), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColMonday, applicationConfiguration_.GetOptionAsString(SettingSapIDColMonday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColTuesday, applicationConfiguration_.GetOptionAsString(SettingSapIDColTuesday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColWednesday, applicationConfiguration_.GetOptionAsString(SettingSapIDColWednesday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColThursday, applicationConfiguration_.GetOptionAsString(SettingSapIDColThursday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColFriday, applicationConfiguration_.GetOptionAsString(SettingSapIDColFriday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColSaturday, applicationConfiguration_.GetOptionAsString(SettingSapIDColSaturday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingSapIDColSunday, applicationConfiguration_.GetOptionAsString(SettingSapIDColSunday), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingNumberFormat, applicationConfiguration_.GetOptionAsString(SettingNumberFormat), false));
        ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingDateFormat, applicationConfiguration_.GetOptionAsString(SettingDateFormat), false));

        // A new GUID per instance keeps two instances from sharing a pipe.
        pipename_ = Guid.NewGuid().ToString();
        // The helper lives in a sap.cmd folder next to the running executable and runs with that
        // folder as its working directory.
        var workdir = Path.Combine(appInformation_.ExecutedLocation.DirectoryName, "sap.cmd");
        // The trailing backslash is trimmed because, under the usual Windows argument rules, a
        // backslash just before the closing quote would escape the quote and merge the next
        // argument into the folder.
        var cmdArgs = $"\"/logfolder={appInformation_.LogLocation.TrimEnd('\\')}\" /pipename={pipename_}";
        // Trace adds /vv and Debug adds /v; other log levels pass no verbosity flag.
        if (logProvider_.MinLogLevel == WorkScheduler.Base.Interface.LogLevel.Trace)
            cmdArgs += " /vv";
        else if (logProvider_.MinLogLevel == WorkScheduler.Base.Interface.LogLevel.Debug)
            cmdArgs += " /v";
        logProvider_.Trace($"Parametrize sap.cmd in '{workdir}' with: {cmdArgs}");

        // Standard input is redirected so DisposeCore can send exit, output and error feed the log
        // handlers, and EnableRaisingEvents is required for Exited to fire. On Windows the file
        // name gets .exe appended.
        sapCmd_ = new Process
        {
            StartInfo = new ProcessStartInfo(Path.Combine(workdir, $"{nameof(WorkScheduler)}.SAP.cmd{(OperatingSystem.IsWindows() ? ".exe" : "")}"))
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = workdir,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                Arguments = cmdArgs,
            },
            EnableRaisingEvents = true,
        };
        sapCmd_.ErrorDataReceived += new DataReceivedEventHandler(SapCmd_ErrorDataReceived);
        sapCmd_.OutputDataReceived += new DataReceivedEventHandler(SapCmd_OutputDataReceived);
        // A helper that fails to start or has already ended makes the constructor throw.
        if (!sapCmd_.Start())
            throw new Exception(BasePlugin.GetLanguageText(clk_Exception_ApplicationNotStarted));
        if (sapCmd_.HasExited)
            throw new Exception(BasePlugin.GetLanguageText(clk_Exception_ApplicationNotStarted));
        // Asynchronous reads can begin only after Start, and they must be cancelled before a
        // restart can begin them again, as SapCmd_Exited does.
        sapCmd_.BeginErrorReadLine();
        sapCmd_.BeginOutputReadLine();
        sapCmd_.Exited += new EventHandler(SapCmd_Exited);

        // The client uses the timeout parsed above. A configure reply that is not a success throws
        // out of the constructor.
        pipeClient_ = new NamedPipeClient(pipename_, pipeTimeout_);
        SendAndCheckResponse(new SAPGUIRequest { Cmd = SAPGUICmd.configure, Data = [configure_], });
    }
    /// <summary>
    /// Closes the pipe first, then turns off EnableRaisingEvents so the Exited handler cannot
    /// restart the helper while it is being shut down.
    /// </summary>
    protected override void DisposeCore()
    {
        pipeClient_?.Dispose();
        sapCmd_.EnableRaisingEvents = false;
        if (!sapCmd_.HasExited)
        {
            // Asks the helper to end by itself and gives it 200 ms; Refresh drops cached process
            // state before HasExited is read again.
            sapCmd_.StandardInput.WriteLine("exit");
            Thread.Sleep(200);
            sapCmd_.Refresh();
        }
        if (!sapCmd_.HasExited)
        {
            // A helper still running after the wait is killed.
            sapCmd_.Kill();
        }
        sapCmd_.Dispose();
    }
    /// <summary>
    /// Called for each setting change and once per setting from the constructor; unknown names are
    /// ignored. A flag is true only for text that bool.TryParse reads as true, so null, empty or
    /// other text gives false. PipeTimeout is given in seconds: "10" becomes 10000 ms, and
    /// unparsable text becomes 5000 ms.
    /// </summary>
    protected virtual void ApplicationConfiguration_SettingChanged(object? sender, SettingEventArgs e)
    {
        switch (e.SettingName)
        {
            case SettingOvertimeComment:
                overtimeComment_ = e.NewValue ?? overtimeComment_;
                break;
            case SettingSaveAfterWrite:
                saveAfterWrite_ = bool.TryParse(e.NewValue, out var ba) && ba;
                break;
            case SettingTrimComment:
                trimComment_ = bool.TryParse(e.NewValue, out var bb) && bb;
                break;
            case SettingPipeTimeout:
                pipeTimeout_ = int.TryParse(e.NewValue, out var iPipeTimeout) ? iPipeTimeout * 1000 : 5000;
                break;
            case SettingOutputAllColumns:
                configure_.OutputAllColumns = bool.TryParse(e.NewValue, out var bc) && bc;
                break;
            case SettingSAPPersonalNumber:
                // Text settings turn null into an empty string, so this handler never stores null
                // in configure_.
                configure_.SAPPersonalNumber = e.NewValue ?? "";
                break;
            case SettingSapIDTableCat:
                configure_.TableCatsd = e.NewValue ?? "";
                break;
            case SettingSapIDColLinetype:
                configure_.ColLinetype = e.NewValue ?? "";
                break;
            case SettingSapIDColRecCCtr:
                configure_.ColReceiverCostCenter = e.NewValue ?? "";
                break;
            case SettingSapIDColNetwork:
                configure_.ColNetwork = e.NewValue ?? "";
                break;
            case SettingSapIDColActivity:
                configure_.ColActivity = e.NewValue ?? "";
                break;
            case SettingSapIDColAttendanceAbsence:
                configure_.ColAttendcanceAbsence = e.NewValue ?? "";
                break;
            case SettingSapIDColOvertime:
                configure_.ColOvertime = e.NewValue ?? "";
                break;
            case SettingSapIDColMonday:
                configure_.ColMonday = e.NewValue ?? "";
                break;
            case SettingSapIDColTuesday:
                configure_.ColTuesday = e.NewValue ?? "";
                break;
            case SettingSapIDColWednesday:
                configure_.ColWednesday = e.NewValue ?? "";
                break;
            case SettingSapIDColThursday:
                configure_.ColThursday = e.NewValue ?? "";
                break;
            case SettingSapIDColFriday:
                configure_.ColFriday = e.NewValue ?? "";
                break;
            case SettingSapIDColSaturday:
                configure_.ColSaturday = e.NewValue ?? "";
                break;
            case SettingSapIDColSunday:
                configure_.ColSunday = e.NewValue ?? "";
                break;
            case SettingNumberFormat:
                // An empty code is treated like any unknown code by GetNumberFormat and
                // GetDateFormat.
                configure_.NumberFormat = e.NewValue ?? "";
                break;
            case SettingDateFormat:
                configure_.DateFormat = e.NewValue ?? "";
                break;
        }
    }
    /// <summary>
    /// Raised after Connect and after a restart of the helper; handlers read IsConnected for the
    /// new state.
    /// </summary>
    public event EventHandler? ConnectionChanged;
    /// <summary>
    /// Skips the dispatcher call when nobody listens; otherwise it hands the raise to
    /// DispatcherHelper.CheckInvokeOnUI. The inner null check covers a handler removed before the
    /// delegate runs.
    /// </summary>
    protected void RaiseConnectionChanged()
    {
        if (ConnectionChanged != null)
        {
            DispatcherHelper.CheckInvokeOnUI(() => ConnectionChanged?.Raise(this));
        }
    }
    /// <summary>
    /// Helper error lines are logged as errors and output lines as trace; the null line that ends a
    /// stream logs a dash.
    /// </summary>
    private void SapCmd_ErrorDataReceived(object? sender, DataReceivedEventArgs e)
    {
        logProvider_.Error(e.Data ?? "-");
    }
    private void SapCmd_OutputDataReceived(object? sender, DataReceivedEventArgs e)
    {
        logProvider_.Trace(e.Data ?? "-");
    }
    /// <summary>
    /// Runs on a background thread when the helper ends, except during disposal. Exit code 0 only
    /// marks the connection lost and raises no event. Any other code restarts the same Process with
    /// the same arguments and pipe name, creates a new pipe client, resends configure_ and raises
    /// ConnectionChanged; Connect must be called again to be connected.
    /// </summary>
    private void SapCmd_Exited(object? sender, EventArgs e)
    {
        try
        {
            isConnected_ = false;
            if (sapCmd_.ExitCode != 0)
            {
                // The ended helper's streams are read to their end and their reads ended, so the
                // restarted helper's streams are read as at the first start.
                sapCmd_.WaitForExit();
                sapCmd_.CancelErrorRead();
                sapCmd_.CancelOutputRead();
                sapCmd_.Start();
                sapCmd_.BeginErrorReadLine();
                sapCmd_.BeginOutputReadLine();

                pipeClient_ = new NamedPipeClient(pipename_, pipeTimeout_);
                SendAndCheckResponse(new SAPGUIRequest
                {
                    Cmd = SAPGUICmd.configure,
                    Data =
                    [
                        configure_,
                    ],
                });
                RaiseConnectionChanged();
            }
        }
        catch (Exception ex)
        {
            // Restart failures, including an error reply to configure, are only logged, since an
            // exception here would escape on the event thread.
            logProvider_.Error(ex);
        }
    }
    /// <summary>
    /// Returns null when the helper has exited, there is no pipe client, or the reply is null or
    /// empty, so callers treat null as no answer. A reply that is not a success, including the JSON
    /// literal null, throws the first SAPGUIError message in its Data or a generic text.
    /// </summary>
    protected SAPGUIResponse? SendAndCheckResponse(SAPGUIRequest req)
    {
        string? resp;
        if (sapCmd_.HasExited)
            return null;
        resp = pipeClient_?.SendRequest(JsonSerializer.Serialize(req));
        if (String.IsNullOrEmpty(resp))
            return null;
        var response = JsonSerializer.Deserialize<SAPGUIResponse>(resp);
        if ((response?.Result ?? SAPGUIResult.error) != SAPGUIResult.success)
        {
            var error = response?.Data.OfType<SAPGUIError>().FirstOrDefault();
            throw new Exception(error != null ? error.ErrorMessage : "unknown error on sap gui");
        }
        return response;
    }
    /// <summary>
    /// A line whose Overtime field equals the configured marker becomes an overtime line, and every
    /// other line a normal one. With the default "U", a field of "U" gives Overtime and "" gives
    /// Normal. Comments are copied untrimmed.
    /// </summary>
    protected ProjectLine FromSAPGUI(SAPGUIProjectLine pl) => new(pl.Overtime == overtimeComment_
                ? ProjectLineTypes.Overtime
                : ProjectLineTypes.Normal)
    {
        ReceiverCostCenter = pl.ReceiverCostCenter,
        Network = pl.Network,
        Activity = pl.Activity,
        AttendanceAbsence = pl.AttendanceAbsence,

        Total = pl.Total,
        Monday = pl.Monday,
        MondayComment = pl.MondayComment,
        Tuesday = pl.Tuesday,
        TuesdayComment = pl.TuesdayComment,
        Wednesday = pl.Wednesday,
        WednesdayComment = pl.WednesdayComment,
        Thursday = pl.Thursday,
        ThursdayComment = pl.ThursdayComment,
        Friday = pl.Friday,
        FridayComment = pl.FridayComment,
        Saturday = pl.Saturday,
        SaturdayComment = pl.SaturdayComment,
        Sunday = pl.Sunday,
        SundayComment = pl.SundayComment,
    };
    /// <summary>
    /// Overtime lines carry the marker and normal lines an empty string, so a line read and written
    /// back keeps its type as long as the marker setting is unchanged. Each day comment passes
    /// through TrimComment.
    /// </summary>
    protected SAPGUIProjectLine ToSAPGUI(ProjectLine pl) => new()
    {
        ReceiverCostCenter = pl.ReceiverCostCenter,
        Network = pl.Network,
        Activity = pl.Activity,
        AttendanceAbsence = pl.AttendanceAbsence,
        Overtime = pl.Type == ProjectLineTypes.Overtime
                ? overtimeComment_
                : "",

        Total = pl.Total,
        Monday = pl.Monday,
        MondayComment = TrimComment(pl.MondayComment),
        Tuesday = pl.Tuesday,
        TuesdayComment = TrimComment(pl.TuesdayComment),
        Wednesday = pl.Wednesday,
        WednesdayComment = TrimComment(pl.WednesdayComment),
        Thursday = pl.Thursday,
        ThursdayComment = TrimComment(pl.ThursdayComment),
        Friday = pl.Friday,
        FridayComment = TrimComment(pl.FridayComment),
        Saturday = pl.Saturday,
        SaturdayComment = TrimComment(pl.SaturdayComment),
        Sunday = pl.Sunday,
        SundayComment = TrimComment(pl.SundayComment),
    };
    /// <summary>
    /// With trimming on, only the first 40 characters are kept: a 55-character comment is cut to
    /// 40, and a 12-character one stays whole.
    /// </summary>
    private string TrimComment(string comment)
    {
        if (!trimComment_)
            return comment;
        return comment[..Math.Min(40, comment.Length)];
    }
    /// <summary>
    /// With no answer it returns false and still raises ConnectionChanged. An error reply throws
    /// before isConnected_ or any listener is touched.
    /// </summary>
    public bool Connect()
    {
        var resp = SendAndCheckResponse(new SAPGUIRequest { Cmd = SAPGUICmd.connect, Data = [new SAPGUIConnect()], });
        isConnected_ = resp?.Result == SAPGUIResult.success;
        RaiseConnectionChanged();
        return isConnected_;
    }
    public bool IsConnected() => isConnected_;
    /// <summary>
    /// No answer gives an empty list. Reply payloads other than project lines are dropped, and each
    /// line is mapped with the current overtime marker.
    /// </summary>
    public List<ProjectLine> Read(DateTime date)
    {
        var resp = SendAndCheckResponse(new SAPGUIRequest { Cmd = SAPGUICmd.read, InputDate = date, });
        return resp?.Data
                  .OfType<SAPGUIProjectLine>()
                  .Select(x => FromSAPGUI(x)).ToList() ?? new();
    }
    /// <summary>
    /// A helper that has exited turns the call into a silent no-op, while an error reply throws.
    /// </summary>
    public void Write(DateTime date, IEnumerable<ProjectLine> data)
    {
        // Every line is converted with the current overtime comment and trim settings at the time
        // of the call. Without SaveAfterWrite the helper fills the time sheet without saving it.
        SendAndCheckResponse(new SAPGUIRequest { Cmd = saveAfterWrite_ ? SAPGUICmd.write : SAPGUICmd.writetesting, InputDate = date, Data = data.Select(x => ToSAPGUI(x)).ToList<SAPGUIData>() });
    }
}
