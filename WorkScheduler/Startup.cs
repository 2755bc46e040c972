/*
 * Reads command-line switches to decide whether to open or attach a console, then stops early
 * unless this is the first running instance. It then creates the WPF App, hands
 * Factory.InitializeFactory a callback that registers services and sets the startup view, and runs
 * the message loop. A failure is logged and any main window is force-closed. Single-instance state
 * is released before the factory shuts down.
 */
using System;
using System.Windows;
using WorkScheduler.AboutData;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Common.Memento;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Controls;
using WorkScheduler.Util;

namespace WorkScheduler;

/// <summary>
/// App entry point and initialization route.
/// </summary>
public static class Startup
{
	/// <summary>
	/// The application entry point.
	/// The Application class is instantiated in try/catch clause to control possible initialization issues.
	/// </summary>
	[STAThread]
	public static void Main(string[] args)
	{
		bool isConsole = false;
		bool createNewConsole = false;
		foreach (string arg in args)
		{
			// Switches ignore case and any leading '-' or '/'; unknown ones are ignored, and if
			// both appear the later wins, e.g. "-console /attach" attaches.
			switch (arg.TrimStart('-', '/').ToLower())
			{
				case "console":
					isConsole = true;
					createNewConsole = true;
					break;
				case "attach":
					isConsole = true;
					createNewConsole = false;
					break;
			}
		}
		if (isConsole)
		{
			ConsoleHandling.Initialize(createNewConsole);
			Console.WriteLine("Start with console...");
		}
		// A later instance returns here, so neither the finally cleanup nor ShutdownFactory runs
		// for it.
		if (!SingleInstance<App>.InitializeAsFirstInstance("WorkScheduler")) return;
		try
		{
			Console.WriteLine("App is loading...");
			DispatcherHelper.Initialize();
			App application = new App();
			Factory.InitializeFactory(() =>
			{
				// If present, the SchedulerWeekday default setting is retyped to list
				// SchedulerViewMode values.
				if (SimpleIoc.Default.GetInstance<IApplicationConfiguration>().DefaultOptionSettings.TryGetValue(Settings.SchedulerWeekday.ToString(), out OptionSetting optionSetting))
				{
					optionSetting.SetType(OptionSettingType.ListEnumSimple<SchedulerViewMode>());
				}
				SimpleIoc.Default.Register<WorkingTimeProvider>();
				SimpleIoc.Default.Register<IAboutDataProvider, AboutAssemblyDataProvider>();
				// Two distinct Caretaker instances are kept apart by their registration keys.
				SimpleIoc.Default.Register(new Caretaker(), "ICostUnitProvider");
				SimpleIoc.Default.Register(new Caretaker(), "MainView");
				SimpleIoc.Default.Register<IShowWindow, ShowWindow>();
				application.StartupUri = new Uri("MainView.xaml", UriKind.Relative);
			});
			application.InitializeComponent();
			application.Run();
		}
		catch (Exception ex)
		{
			// The inner try keeps a failure while resolving or writing the log from escaping the
			// handler.
			try { SimpleIoc.Default.GetInstance<ILogProvider>().Error(ex); }
			catch { }
			if(Application.Current?.MainWindow is not null)
			{
				// This handler is added last, so it clears any Cancel set by earlier Closing
				// handlers and Close really closes.
				Application.Current.MainWindow.Closing += (s, e) => e.Cancel = false;
				Application.Current.MainWindow.Close();
			}
		}
		finally
		{
			SingleInstance<App>.Cleanup();
		}
		Factory.ShutdownFactory();
	}
}
