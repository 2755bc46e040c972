/*
 * Runs a console host that drives SAP GUI time reporting through an ISAPScript. It takes commands
 * from standard input and, when a pipe name is given, JSON requests over a named pipe. Startup
 * arguments set the log level, the log folder, the pipe name, and whether a mock script replaces
 * the real one. Console lines are split into a command word and its argument, turned into an
 * SAPGUIRequest and passed to the same dispatcher the pipe uses, with the response printed as
 * JSON. Pipe requests go through a wrapper that turns any failure into an error response, while
 * console failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.InterprocessCommunication;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Provider;
using WorkScheduler.SAP.cmd.Common;
using WorkScheduler.SAP.Common;
using WorkScheduler.SAP.Common.Model;
using LogProxy = WorkScheduler.Base.Common.LogProxy;

namespace WorkScheduler.SAP.cmd;

public class Program
{
	private static int Main(string[] args)
	{
		// The log name is the entry assembly's file name plus ".log", so "X.exe" gives
		// "X.exe.log"; if the location is null, the name is just ".log".
		var logFile = $"{Path.GetFileName(Assembly.GetEntryAssembly()?.Location ?? String.Empty)}.log";
		// By default the log goes to the user's Personal folder; /logfolder can move it later.
		ILogProvider logProvider = new FileLogProvider(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), logFile));
		// Declared outside the try so the argument loop and the command loop both reuse them.
		string key = ""; string value ="";
        try
		{
            var logLevel = LogLevel.Error;
            var logFolder = "";
            var pipeName = "";
			var notConnect = false;
            // TrimStart removes any run of leading '-' and '/', so "/v", "--v" and "-/v" all
            // become "v".
            foreach (var arg in args.Select(x => x.TrimStart('-', '/')))
            {
                // Splits only at the first '=', so "/logfolder=a=b" gives key "logfolder" and
                // value "a=b".
                var indexEqual = arg.IndexOf('=');
				if (indexEqual < 0)
				{
					key = arg;
					value = "";
				}
				else
				{
                    key = arg.Substring(0, indexEqual);
                    value = arg[(indexEqual + 1)..];
					
                }


                // Unknown keys are ignored. A later switch overrides an earlier one, so "/v /vv"
                // ends at Trace but "/vv /v" ends at Debug.
                switch (key.ToLower())
                {
                    case "v":
                        logLevel = LogLevel.Debug;
                        break;
                    case "vv":
                        logLevel = LogLevel.Trace;
                        break;
                    case "logfolder":
                        logFolder = value;
                        break;
                    case "pipename":
                        pipeName = value;
                        break;
                    case "unconnect":
                        notConnect = true;
                        break;
                    case "help":
					case "?":
						Console.WriteLine("Transfers and reads data to and from SAP");
						Console.WriteLine("");
                        Console.WriteLine("WorkScheduler.SAP.cmd.exe [/new=connstr] [/v] [/vv] [/logfolder=path] [/pipename=name] [/help] [/?]");
						Console.WriteLine("");
						Console.WriteLine("  /v, /vv             - Increase the logging");
						Console.WriteLine("  \"/logfolder=<path>\" - Define the folder of the logpath");
                        Console.WriteLine("  \"/pipename=<name>\"  - Define the name of the namedpipe for process communication");
						Console.WriteLine("  /help, /?           - Show the help");
						// Help returns before the log level or folder is applied and before any
						// script or pipe is created.
						return 0;

                }

            }
			
			// Stays at Error unless /v or /vv was given.
			logProvider.MinLogLevel = logLevel;
			if (!String.IsNullOrEmpty(logFolder))
			{
				((FileLogProvider)logProvider).Filename = Path.Combine(logFolder, logFile);
                logProvider.Debug($"Log switched to new folder: {logFolder}");
            }

            var log = new LogProxy(logProvider);

			log.Debug("Starting");

            // /unconnect swaps in SAPScriptMock so the commands run without a real SAP connection.
            ISAPScript sapScript = notConnect ? new SAPScriptMock(log) : new SAPScript(log);

            if (!String.IsNullOrEmpty(pipeName))
			{
                log.Debug($"Start pipe with name {pipeName}");
                // Pipe requests and console commands share the same sapScript instance and go
                // through the same dispatcher; the handler is set before the pipe listens.
                var pipeServer = new NamedPipeServer(pipeName, (s, e) => e.Response = PipeServer_NewRequest(log, sapScript, e.Request));
            }

            bool exit = false;

			do
			{
                log.Debug("Waiting for command...");
                var input = Console.ReadLine();
                // Splits at the first space only, so "read a b" gives key "read" and value "a b".
                var indexSpace = input.IndexOf(' ');
                if (indexSpace < 0)
                {
                    key = input;
                    value = "";
                }
                else
                {
                    key = input[..indexSpace];
                    value = input[(indexSpace + 1)..];
                }

				key = key.ToLower();

				// Each command runs inside its own HistoryManager scope, which is disposed when
				// the command ends, including on error.
				using (log.HistoryManager())
                {
                    // Exceptions from parsing or from the script are logged here and the loop
                    // continues; no JSON is printed for that command.
                    try
                    {

                        switch (key)
                        {
                            case "configure":
                                log.Debug($"configure start");
                                // The argument must be a JSON array of SAPGUIConfigure. JSON null
                                // yields an empty Data list, and invalid JSON throws into the
                                // catch below.
                                var reqCfg = new SAPGUIRequest()
                                {
                                    Cmd = SAPGUICmd.configure,
                                    Data = JsonSerializer.Deserialize<List<SAPGUIConfigure>>(value)?.ToList<SAPGUIData>() ?? new()
                                };

                                Console.WriteLine(JsonSerializer.Serialize(PipeServer_NewRequest(sapScript, reqCfg)));
                                log.Debug($"configure end");

                                break;
                            case "connect":
                                log.Debug($"connect start");
                                var reqCtr = new SAPGUIRequest()
                                {
                                    Cmd = SAPGUICmd.connect,
                                    Data = JsonSerializer.Deserialize<List<SAPGUIConnect>>(value)?.ToList<SAPGUIData>() ?? new()
                                };

                                Console.WriteLine (JsonSerializer.Serialize(PipeServer_NewRequest(sapScript, reqCtr)));
                                log.Debug($"connect end");

                                break;
                            case "read":
                                log.Debug($"read start");
                                var reqRead = new SAPGUIRequest()
                                {
                                    Cmd = SAPGUICmd.read,
                                    InputDate = DateTime.TryParse(value, out var r) ? r : DateTime.Now
                                };
                                Console.WriteLine(JsonSerializer.Serialize(PipeServer_NewRequest(sapScript, reqRead)));
                                log.Debug($"read end");
                                break;
                            case "write":
                            case "writet":
                                log.Debug($"{key} start");
                                var jsonString = "";
                                // Splits the argument at the first '['. For "d [x]", '[' is at
                                // index 2, so jsonString becomes "[x]" and value becomes "d",
                                // which drops the separating character. If no '[' follows a date,
                                // jsonString stays empty and deserializing it throws into the
                                // catch.
                                indexSpace = value.IndexOf('[');
                                if (indexSpace > 0)
                                {
                                    jsonString = value[indexSpace..];
                                    value = value[..(indexSpace - 1)];
                                }
                                var reqWrite = new SAPGUIRequest()
                                {
                                    Cmd = key == "writet" ? SAPGUICmd.writetesting : SAPGUICmd.write,
                                    InputDate = DateTime.TryParse(value, out var reqWDate) ? reqWDate : DateTime.Now,
                                    Data = JsonSerializer.Deserialize<List<SAPGUIProjectLine>>(jsonString)?.ToList<SAPGUIData>() ?? new()
                                };
                                Console.WriteLine(JsonSerializer.Serialize(PipeServer_NewRequest(sapScript, reqWrite)));
                                log.Debug($"{key} end");
                                break;
                            case "help":
                                Console.WriteLine("Available commands:");
                                Console.WriteLine("  configure [..]         - Set the new configuration");
                                Console.WriteLine("  connect [..]           - extablishes the connection to SAP GUI");
                                Console.WriteLine("  read yyyy-mm-dd        - Read the date and write it back over the Pipe");
                                Console.WriteLine("  write yyyy-mm-dd [..]  - Write the data from the pipe to SAP");
                                Console.WriteLine("  writet yyyy-mm-dd [..] - Write the data from the pipe to SAP in test modus");
                                Console.WriteLine("  exit                   - Exit the application");
                                Console.WriteLine("  quit                   - Exit the application");
                                Console.WriteLine("  help                   - Show the help");
                                break;
                            case "exit":
                            case "quit":
                                exit = true;
                                break;
                            default:
                                // Unknown console commands are only logged; nothing is written to
                                // standard output.
                                log.Error($"Command {key} not valid");
                                break;
						}

                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
			}
            while (!exit);


            return 0;

		}
		catch (Exception ex)
		{
            // Failures outside the command loop end the process and return the exception's HResult
            // as the exit code.
            logProvider?.Error(ex);
            return ex.HResult;
        }

    }
    /// <summary>
    /// Pipe entry point: the request arrives as a JSON string and always leaves as a serialized
    /// SAPGUIResponse, whether it succeeded or failed.
    /// </summary>
    private static string PipeServer_NewRequest(LogProxy logProxy, ISAPScript sapScript, string request)
	{
		SAPGUIResponse answer = null;
        using (logProxy.HistoryManager())
		{
			try
			{
				logProxy.Debug($"New request incomming: {request}");

				// A JSON "null" deserializes to null and is turned into an InvalidDataException,
				// so it also yields an error response.
				var req = (JsonSerializer.Deserialize<SAPGUIRequest>(request)) ?? throw new InvalidDataException("The request cannot parse to SAPGUIRequest");
                answer = PipeServer_NewRequest(sapScript, req);

			}
			catch (Exception ex)
			{
				logProxy.Error(ex);
                // The error response carries only the exception message, wrapped in a single
                // SAPGUIError.
                answer = new()
                {
                    Result = SAPGUIResult.error,
                    Data = new() { new SAPGUIError() { ErrorMessage = ex.Message } }
                };
            }
		}
		return JsonSerializer.Serialize(answer);
    }

	/// <summary>
	/// Shared dispatcher for pipe and console requests. It throws on failure instead of building an
	/// error response, leaving that to the caller.
	/// </summary>
	private static SAPGUIResponse PipeServer_NewRequest(ISAPScript sapScript, SAPGUIRequest req)
	{
        switch (req.Cmd)
        {
            case SAPGUICmd.configure:
                // Takes the first SAPGUIConfigure in Data, or null if there is none; entries of
                // other types are ignored.
                sapScript.SetConfigure(req.Data.OfType<SAPGUIConfigure>().FirstOrDefault());
                return new()
                {
                    Result = SAPGUIResult.success
                };
            case SAPGUICmd.connect:
                // Like configure, only the first SAPGUIConnect is used.
                sapScript.Connect(req.Data.OfType<SAPGUIConnect>().FirstOrDefault());
                return new()
                {
                    Result = SAPGUIResult.success
                };
            case SAPGUICmd.read:
                // The read result is returned as the response data, cast to SAPGUIData.
                var readResult = sapScript.ReadTimeReport(req.InputDate);
                return new()
                {
                    Result = SAPGUIResult.success,
                    Data = readResult.ToList<SAPGUIData>()
                };
            case SAPGUICmd.write:
                // Both write and writetesting pass only the SAPGUIProjectLine entries; the single
                // difference is the third argument, true here and false for writetesting.
                sapScript.WriteTimeReport(req.InputDate, req.Data.OfType<SAPGUIProjectLine>().ToList(), true);
                return new()
                {
                    Result = SAPGUIResult.success
                };
            case SAPGUICmd.writetesting:
                sapScript.WriteTimeReport(req.InputDate, req.Data.OfType<SAPGUIProjectLine>().ToList(), false);
                return new()
                {
                    Result = SAPGUIResult.success
                };
            default:
                // An unknown Cmd throws. The pipe wrapper turns it into an error response, while
                // the console loop only logs it.
                throw new InvalidOperationException($"Command '{req.Cmd}' not valid");
        }
    }
}
