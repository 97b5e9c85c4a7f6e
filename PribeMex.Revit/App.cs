/*
 * Adds a Revit external application that builds a "Deep Space" ribbon tab of command buttons at
 * every startup and, when Revit was launched with a --DeepSpaceRevitTask= argument, runs one
 * scheduled task with no user present. In that mode, dialogs are answered automatically. Once
 * Revit finishes initializing, the task id is read from the argument and looked up through
 * ScheduleManager. Its model is opened from the cloud or from a file path and handed to
 * ScheduledTaskProcessor, and then Revit is shut down. SchedulerProcessHelper.StartProcessIfNeeded
 * runs on every startup, in both modes.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Autodesk.Revit.UI;
using PribeMex.Revit.Commands;
using Autodesk.Revit.Attributes;
using Prisalix.Revit.Ribbon;
using PribeMex.Common.Helpers;
using PribeMex.Revit.SharedProject.Helpers;
using PribeMex.Revit.SharedProject.Commands;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;
using System.Threading.Tasks;
using Autodesk.Revit.UI.Events;

namespace PribeMex.Revit
{
    [Regeneration(RegenerationOption.Manual)]
    class App : IExternalApplication
    {
        public App()
        {
            // Set in the constructor, so ServerConnection.Location is already assigned when Revit
            // calls OnStartup.
            ServerConnection.Location = this.GetType();
        }

        public Result OnStartup(UIControlledApplication application)
        {
            this.SetupPanel(application);

            // The prefix test ignores case; only when it matches are the dialog and initialization
            // handlers attached, so interactive sessions keep their normal dialogs.
            if (Environment.GetCommandLineArgs().Any(x => x.StartsWith("--DeepSpaceRevitTask=", StringComparison.OrdinalIgnoreCase)))
            {
                application.DialogBoxShowing += this.UiApp_DialogBoxShowing;
                // The task work waits for ApplicationInitialized because opening a document during
                // OnStartup is too early for the UIApplication used below.
                application.ControlledApplication.ApplicationInitialized += ControlledApplication_ApplicationInitialized;
            }

            SchedulerProcessHelper.StartProcessIfNeeded();
            
            return Result.Succeeded;
        }

        private void ControlledApplication_ApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            string title = string.Empty;
            try
            {
                // The event sender is the Revit Application; wrapping it in a UIApplication gives
                // access to OpenAndActivateDocument.
                UIApplication uiApp = new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);

                // This lookup uses a case-sensitive Contains. If nothing matches, the method
                // returns, and the finally block still closes Revit.
                var taskArg = Environment.GetCommandLineArgs().FirstOrDefault(x => x.Contains("--DeepSpaceRevitTask="));
                if (taskArg == null) return;

                // For an argument "--DeepSpaceRevitTask=" followed by a GUID, removing the prefix
                // leaves only the GUID text. Malformed text makes Guid.Parse throw, which is
                // logged below before Revit is closed.
                Guid taskGuid = Guid.Parse(taskArg.Replace("--DeepSpaceRevitTask=", string.Empty));

                ScheduleManager scheduler = new ScheduleManager();
                var task = scheduler.GetTask(taskGuid);

                // An unknown task id returns here, and Revit is still closed by the finally block.
                if (task == null) return;

                UIDocument uiDoc;
                if (task.IsCloudModel)
                {
                    if (!task.CloudProjectGuid.HasValue || !task.CloudModelGuid.HasValue)
                    {
                        // This exception is caught by the outer handler, so a cloud task without
                        // both GUIDs ends with a trace entry and shutdown.
                        throw new Exception("Scheduled task was missing cloud project and model guid values");
                    }

                    ModelPath cloudModelPath = null;

                    //first attempt US by default
                    try
                    {
                        // The US region is tried first. Only a CentralModelException switches to
                        // EMEA, and a failure there reaches the outer catch.
                        cloudModelPath = ModelPathUtils.ConvertCloudGUIDsToCloudPath(
                            ModelPathUtils.CloudRegionUS,
                            task.CloudProjectGuid.Value,
                            task.CloudModelGuid.Value);
                    }
                    catch(Autodesk.Revit.Exceptions.CentralModelException)
                    {
                        cloudModelPath = ModelPathUtils.ConvertCloudGUIDsToCloudPath(
                            ModelPathUtils.CloudRegionEMEA,
                            task.CloudProjectGuid.Value,
                            task.CloudModelGuid.Value);
                    }
                    
                    uiDoc = uiApp.OpenAndActivateDocument(cloudModelPath, new OpenOptions(), false);

                }
                else
                {
                    // Local models are opened directly from the task's stored file path.
                    uiDoc = uiApp.OpenAndActivateDocument(task.FilePath);
                }

                // Captured before processing. It stays empty if opening fails.
                title = uiDoc.Document.Title;
                var processor = new ScheduledTaskProcessor(uiDoc.Document, uiDoc.Application);
                processor.Run(task, true, false);
            }
            catch (Exception ex)
            {
                // Failures are only written to the trace listeners; nothing is shown to the user,
                // because dialogs are suppressed in this mode.
                Trace.WriteLine(ex);
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the try block.
                CloseRevit(title);
            }
        }

        /// <summary>
        /// Keeps unattended runs from blocking on a dialog. The unresolved-references dialog gets
        /// its second command link; any other dialog is cancelled when possible and otherwise
        /// answered with OK.
        /// </summary>
        private void UiApp_DialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            if (IsMissingFileLink(e))
            {
                e.OverrideResult((int)TaskDialogResult.CommandLink2);
            }
            else if (e.Cancellable)
            {
                e.Cancel();
            }
            else
            {
                e.OverrideResult((int)TaskDialogResult.Ok);
            }
        }

        private static bool IsMissingFileLink(DialogBoxShowingEventArgs e)
        {
            // An exact, case-sensitive comparison of the dialog id.
            return e.DialogId == "TaskDialog_Unresolved_References";
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// The tab and the panel share the name "Deep Space". Each button is bound to its command
        /// type and gets 16 px and 32 px images loaded from embedded resources by name suffix.
        /// </summary>
        public void SetupPanel(UIControlledApplication application)
        {
            string tabName = "Deep Space";
            application.CreateRibbonTab(tabName);
            var panel = application.CreateRibbonPanel(tabName, tabName);
            panel.Title = tabName;

            var configureConfig = panel.AddButton<ConfigureCommand>("  Configure ");
            configureConfig.Image = ImageHelper.PngImageSource(".Resources.Configure_16px.png");
            configureConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Configure_32px.png");

            var syncConfig = panel.AddButton<SyncCommand>("    Sync    ");
            syncConfig.Image = ImageHelper.PngImageSource(".Resources.Sync_16px.png");
            syncConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Sync_32px.png");

            var analyticsConfig = panel.AddButton<AnalyticsCommand>(" Analytics  ");
            analyticsConfig.Image = ImageHelper.PngImageSource(".Resources.WellaVoCloudLogo16.png");
            analyticsConfig.LargeImage = ImageHelper.PngImageSource(".Resources.WellaVoCloudLogo32.png");

            var autoConfig = panel.AddButton<AutomationsCommand>(" Automation ");
            autoConfig.Image = ImageHelper.PngImageSource(".Resources.Automation_16px.png");
            autoConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Automation_32px.png");

            var adminConfig = panel.AddButton<AdminCommand>("   Manage   ");
            adminConfig.Image = ImageHelper.PngImageSource(".Resources.Manage_16px.png");
            adminConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Manage_32px.png");
            
            var scheduleConfig = panel.AddButton<ScheduleCommand>("  Schedule  ");
            scheduleConfig.Image = ImageHelper.PngImageSource(".Resources.Autopilot_16px.png");
            scheduleConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Autopilot_32px.png");

            var infoConfig = panel.AddButton<InformationCommand>("    Info    ");
            infoConfig.Image = ImageHelper.PngImageSource(".Resources.Info_16px.png");
            infoConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Info_32px.png");
            
            var logInConfig = panel.AddButton<LoginLogoutCommand>(" Login / Logout ");
            logInConfig.Image = ImageHelper.PngImageSource(".Resources.Login_Logout_16.png");
            logInConfig.LargeImage = ImageHelper.PngImageSource(".Resources.Login_Logout_32.png");
        }

        /// <summary>
        /// The work runs on a background task, so the ApplicationInitialized handler returns
        /// without waiting for shutdown.
        /// </summary>
        private void CloseRevit(string documentTitle)
        {
            Task.Run(() => 
            {
                // Looks up every process named "Revit" on the machine, not only this session's.
                System.Diagnostics.Process[] revitProcesses = System.Diagnostics.Process.GetProcessesByName("Revit");

                System.Diagnostics.Process thisProcess = null;

                // With several Revit processes, this one is chosen by its id; a window title could
                // name another user's Revit, and an empty title names every one.
                if (revitProcesses.Length > 1)
                {
                    foreach(var process in revitProcesses)
                    {
                        if (process.Id == System.Diagnostics.Process.GetCurrentProcess().Id)
                        {
                            thisProcess = process;
                        }
                    }
                }
                else
                {
                    // With a single match, that process is taken without comparing ids.
                    thisProcess = revitProcesses[0];
                }

                // Sends a close request to Revit's main window five times, one second apart, about
                // five seconds in all.
                for (int i = 0; i < 5; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    thisProcess.CloseMainWindow();
                }

                // A separate task waits 120 seconds and then forcibly ends the process, so Revit
                // exits even if the close requests leave it open.
                Task.Run(() => 
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(120));
                    thisProcess.Kill();  
                }); 
            });
        }
    }
}
