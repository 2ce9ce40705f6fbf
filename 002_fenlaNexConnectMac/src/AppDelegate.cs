using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using AppKit;
using Foundation;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.App.Logging;
using fenlaNex.Connect.App.Proxy;
using fenlaNex.Connect.App.Update;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Core.Proxy;
using fenlaNex.Connect.Core.Standalone;
using fenlaNex.Connect.Core.Transform;
using fenlaNex.Connect.Mac.Plugins;
using fenlaNex.Connect.Mac.Settings;
using fenlaNex.Connect.Mac.Update;
using fenlaNex.Core.Api.V2.Request.Order.Prepare;
using Zenlabex.Client.License;
using Zenlabex.Client.Mac;
using Zenlabex.Client.Mac.Forms;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using NetMQ;
using NetMQ.Sockets;

namespace fenlaNex.Connect.Mac
{
    /// <summary>
    /// Registered with the Objective-C runtime under the name AppDelegate; the LicenseKey attribute
    /// carries a product string and an RSA public key in .NET XML key format.
    /// </summary>
    [Register("AppDelegate")]
    [LicenseKey("fenlaNex #iConnect",
        "<RSAKeyValue><Modulus>vZC7PNjrqXm0kJbVpqhWU50FutDLRVAFBsgsfufH+c9Eeod07Y+D7Qx1vO+LK4pKo3rR8QsvOsmF3QVt22Nn2S7qPJBbBWZ9tqbQe2GjsXAp+3lE08pUenHriY7nB4VNKkGVsvFgHyfpkyls7tBHe9Vc/ITqB/4yNvrxKxMC0pE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// One static log4net logger for the class; it is used before InitializeLogging runs, so
        /// messages written that early follow whatever configuration log4net has at that point.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AppDelegate));

        /// <summary>
        /// Created in DidFinishLaunching and holds the icon, tooltip and menu for the whole run.
        /// </summary>
        private NSStatusItem statusItem;
        /// <summary>
        /// Finds plugin assemblies matching "*.Mac.dll" in the current directory; each LoadPlugins
        /// call wraps it in a new PluginLoader, and Dispose disposes it when it implements
        /// IDisposable.
        /// </summary>
        private readonly IPluginSource pluginManager;
        private readonly UserSettingsHelper userSettingsHelper;
        /// <summary>
        /// Set when the configuration window opens and cleared only in the window's close handler,
        /// so menu requests made while the window is open are ignored.
        /// </summary>
        private bool inConfiguration;
        /// <summary>
        /// Static so the static import handler and the unhandled-exception handler can reach it;
        /// the constructor assigns it before any other step because the IPC address, the log folder
        /// and the license manager all read its client name or hash.
        /// </summary>
        public static PluginInvokerBase PluginInvoker;
        /// <summary>
        /// Read once from the running assembly file; supplies product name and version for log
        /// paths, the update source folder and the single-instance message.
        /// </summary>
        private readonly FileVersionInfo versionInfo;
        private readonly UpdateChecker updateChecker;
        private readonly LicenseChecker licenseChecker;

        /// <summary>
        /// Each step that ends the process (trigger forwarding, update replacement, a second
        /// instance) comes before the plugin, license and update setup, so those launches never
        /// start timers or load plugins.
        /// </summary>
        public AppDelegate()
        {
            // Uses the file version resource of the executing assembly, so product version means
            // the version of the bundle this process was started from.
            versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            var settings = new UserSettings();
            userSettingsHelper = new UserSettingsHelper(settings);

            // The invoker gets the settings helper so plugins can read and write their settings;
            // the cast is needed because ProxyCredentialsChanged is declared on the concrete type,
            // not on PluginInvokerBase.
            PluginInvoker = new Plugins.PluginInvoker
            {
                UserSettingsHelper = userSettingsHelper
            };

            ((Plugins.PluginInvoker)PluginInvoker).ProxyCredentialsChanged += OnProxyCredentialsChanged;

            var commandLineArgs = NSProcessInfo.ProcessInfo.Arguments;

            // A trigger launch only hands its arguments to the running instance, so it is killed
            // right after sending; it never reaches logging setup or the single-instance check,
            // which would otherwise show an error.
            if (HandleExternalTriggerFromCommandLine(commandLineArgs))
            {
                Process.GetCurrentProcess().Kill();
            }

            // Must run before the update step so StartUpdateFromCommandLine can log, and it needs
            // userSettingsHelper for the stored log level.
            InitializeLogging();

            // StartUpdateFromCommandLine kills the current process at its end whether or not the
            // replacement worked, so when update arguments are present nothing after this block
            // runs.
            if (CommandLineArgumentProvider.GetUpdateArgumentsFromCommandLine(commandLineArgs, out var updateInitiatorPid, out var password, out var destPath))
            {
                StartUpdateFromCommandLine(updateInitiatorPid, password, destPath);
            }

            // OR-ing keeps whatever protocols were already enabled and adds TLS 1.1 and 1.2 to
            // them.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Runs after the trigger and update branches, because those launches are expected
            // while another instance is alive.
            CheckSingleInstanceApplication();

            // The relative path "." is resolved against the current directory, the same directory
            // InitializeLogging searches for log4net.xml.
            pluginManager = new DirectoryPluginSource(".", "*.Mac.dll");

            AddUnhandledExceptionHandler();

            // Copies the stored proxy values into AppData; ReloadProxySettings is called
            // afterwards so the new values take effect before the license and update checks make
            // network calls.
            LoadProxyConfiguration(userSettingsHelper);
            AppData.ReloadProxySettings();

            // Registers an HTTP request creator for both http and https; see RegisterUriPrefix.
            RegisterUriPrefix(Uri.UriSchemeHttp);
            RegisterUriPrefix(Uri.UriSchemeHttps);

            // The periodic license check and the update checker share this license manager, while
            // LoadPlugins creates its own instance to read the license.
            var licenseManager = new Zenlabex.Client.Mac.Forms.LicenseManager(PluginInvoker.ClientName);
            licenseChecker = new LicenseChecker(PluginInvoker, licenseManager);
            licenseChecker.BeginPeriodicalLicenseCheck();

            updateChecker = new UpdateChecker(licenseManager, PluginInvoker, versionInfo);
            // The first update check is due 30 seconds after start; after the configuration window
            // closes, CheckUpdateMode restarts the checks on a 5-minute timer instead.
            updateChecker.BeginTimedUpdateCheck(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Only the plugin source is released here; the plugins themselves are shut down in
        /// WillTerminate and ShutdownPlugins.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                (pluginManager as IDisposable)?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu-bar UI, then loads the plugins, picks the current ones from the stored
        /// names, loads every plugin's own settings and starts the chosen ones.
        /// </summary>
        public override void DidFinishLaunching(NSNotification notification)
        {
            // A square item sized to the menu bar's height, holding only an image.
            statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
            // Falls back to the application icon when no StatusBarIcon image resource is found.
            var statusBarIcon = NSImage.ImageNamed("StatusBarIcon") ?? NSApplication.SharedApplication.ApplicationIconImage;
            statusItem.Button.Image = statusBarIcon;
            // Marking the image as a template lets macOS recolor it for light and dark menu bars.
            statusItem.Button.Image.Template = true;
            statusItem.Button.ImageScaling = NSImageScale.ProportionallyUpOrDown;
            statusItem.Button.ImagePosition = NSCellImagePosition.ImageOnly;
            statusItem.Button.ToolTip = MainClass.ApplicationName;

            // The menu raises GetAdditionalMenuItems and takes whatever the handler puts into
            // e.Items, so plugin menu entries are built fresh from the current plugins each time
            // they are requested.
            var statusBarMenu = new StatusBarMenu();
            statusBarMenu.ShowConfiguration += (sender, e) => OnShowConfigurationWindow();
            statusBarMenu.GetAdditionalMenuItems += (sender, e) => e.Items = GetAdditionalMenuItems();
            statusItem.Menu = statusBarMenu;

            // LoadMainConfiguration matches stored type names against the lists that LoadPlugins
            // fills, and StartPlugins needs the current selections and plugin settings in place,
            // so these four calls must stay in this order.
            LoadPlugins();
            LoadMainConfiguration();
            LoadPluginConfiguration();
            StartPlugins();

            // For menu-only application we need to explicitly request focus
            // https://stackoverflow.com/a/1455216
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        }

        /// <summary>
        /// Stops and disposes the plugins, then stops the update and license timers; the null
        /// checks cover the case where construction ended before the checkers were created.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            ShutdownPlugins();
            updateChecker?.Dispose();
            licenseChecker?.Dispose();
        }

        /// <summary>
        /// Reads and writes the level of the root logger in the default log4net hierarchy, which
        /// applies to every logger that has no level of its own.
        /// </summary>
        public static Level LogLevel
        {
            get => ((Hierarchy) LogManager.GetRepository()).Root.Level;
            set
            {
                var currentLogLevel = ((Hierarchy) LogManager.GetRepository()).Root.Level;
                var newLogLevel = value;

                // An unchanged level returns early, so no log lines are written and no
                // configuration-changed event is raised.
                if (currentLogLevel == newLogLevel)
                {
                    return;
                }

                // Written while the old level is still active and the matching line below under
                // the new one, so each of the two lines appears only if its level lets debug
                // output through.
                Log.DebugFormat("Changing log level from {0} to {1}", currentLogLevel, newLogLevel);

                ((Hierarchy) LogManager.GetRepository()).Root.Level = newLogLevel;
                ((Hierarchy) LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);

                Log.DebugFormat("Changed log level from {0} to {1}", currentLogLevel, newLogLevel);
            }
        }

        /// <summary>
        /// Runs in a process launched to install an update: it kills the launching process,
        /// replaces the bundle at destPath with the downloaded one, starts the new application on
        /// success and always kills itself at the end.
        /// </summary>
        private void StartUpdateFromCommandLine(int updateInitiatorPid, string password, string destPath)
        {
            // Writes the pid and destination path to the log but not the password.
            Log.Debug($"Got Update information: pid={updateInitiatorPid}, destpath={destPath} and password.");

            try
            {
                // GetProcessById throws when no process has that id, and the empty catch treats
                // that like an already finished initiator; the kill is then given up to 5000 ms to
                // take effect before the bundle is replaced.
                var updateInitiatorProcess = Process.GetProcessById(updateInitiatorPid);
                if (updateInitiatorProcess != null && !updateInitiatorProcess.HasExited)
                {
                    updateInitiatorProcess.Kill();
                    updateInitiatorProcess.WaitForExit(5000);
                }
            }
            catch
            {
            }

            try
            {
                // The stored update folder wins; when it is empty or blank, the default folder
                // derived from the version info is used, as SetUpdatePath does.
                var updatePath = userSettingsHelper.GetMainConfigurationValue("UpdatePath");
                if (string.IsNullOrWhiteSpace(updatePath))
                {
                    updatePath = UpdateHelper.GetDefaultUpdateDownloadFolder(versionInfo);
                }

                var replacer = new AppReplacer();
                var appFileName = AssemblyAttributeProvider.Title + ".app";
                // The source folder is named after this process's own ProductVersion; for example,
                // with folder U, version 3.2.0 and title T it is U/3.2.0/T.app.
                var sourcePath = System.IO.Path.Combine(updatePath, versionInfo.ProductVersion, appFileName);

                // The password is passed on to AppReplacer; on success the new application at
                // destPath is started through UpdateHelper, and on failure only a German log line
                // is written.
                if (replacer.ReplaceApp(destPath, sourcePath, password))
                {
                    Log.Debug("Replace war ok, starte Anwendung in neuer Version... " + destPath);
                    var helper = new UpdateHelper();
                    helper.SwitchToOtherApplication(destPath, versionInfo.ProductName);
                }
                else
                {
                    Log.Debug("Ersetzen der alten Anwendung fehlerhaft. Anwendung wird beendet.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // Reached after success, failure or an exception, so an update launch never goes on
            // into normal startup.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Returns true only when trigger arguments were found and sent as one multipart message:
        /// the hash frame, one frame per argument in order, and a closing "go!" frame.
        /// </summary>
        private bool HandleExternalTriggerFromCommandLine(string[] commandLineArgs)
        {
            if (CommandLineArgumentProvider.GetTriggerArgumentsFromCommandLine(commandLineArgs, out var hash, out var arguments))
            {
                using (var publisher = new PublisherSocket())
                {
                    // Frames still queued when the socket is disposed are sent within this time (the
                    // default of zero drops them); Cleanup below waits for it before the process ends.
                    publisher.Options.Linger = TimeSpan.FromSeconds(1);
                    // The address is the fixed ipc prefix with the client hash appended by the
                    // invoker, and every '-' and '_' is removed from the result, so whoever
                    // connects must derive the same string in the same way.
                    var address = PluginInvoker.AppendClientHash("ipc://myIpcConnectionFor");
                    address = address.Replace("-", "").Replace("_", "");
                    // This short-lived process binds as the publisher, so the receiving side has
                    // to connect to the address as a subscriber.
                    publisher.Bind(address);
                    // A PUB socket drops messages that are sent before a subscriber has finished
                    // connecting, so the half-second pause gives the receiver time to join before
                    // the frames go out.
                    Thread.Sleep(500);

                    publisher
                        .SendMoreFrame(hash);

                    foreach (var argument in arguments)
                    {
                        publisher
                            .SendMoreFrame(argument);
                    }
                    
                    // SendFrame without "more" ends the multipart message that the SendMoreFrame
                    // calls started.
                    publisher
                        .SendFrame("go!");
                }

                // Called after the socket is disposed so NetMQ can finish the lingering sends and
                // stop its background threads before the process is killed.
                NetMQConfig.Cleanup();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The list of running applications with this bundle identifier includes the current
        /// process, so a count above one means another instance is already running; the user gets a
        /// German error dialog and this process is killed.
        /// </summary>
        private void CheckSingleInstanceApplication()
        {
            var instances = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);

            if (instances.Count() > 1)
            {
                MessageDialogHandler.ShowErrorDialog(
                    $"{versionInfo.ProductName} läuft bereits. Es ist nicht möglich, die Anwendung mehrfach zu starten.");
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Only one configuration window at a time; exceptions from opening it are logged as a
        /// stack trace only.
        /// </summary>
        private void OnShowConfigurationWindow()
        {
            if (inConfiguration)
            {
                return;
            }

            inConfiguration = true;

            try
            {
                ShowMainConfigurationWindow();
            }
            catch (Exception ex)
            {
                Log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Plugins and update timers are stopped for as long as the window is open, so no data is
        /// processed while plugin selections and settings may change; the close handler starts them
        /// again and the method always returns true.
        /// </summary>
        private bool ShowMainConfigurationWindow()
        {
            ShutdownPlugins();
            updateChecker.StopAll();

            // Not disposed here: the window stays open after this method returns and its close
            // handler still uses the controller.
            var window = new MainConfigurationWindowController();
            window.userSettingsHelper = userSettingsHelper;
            window.OnClose += (sender, e) =>
            {
                // OK copies the window values into AppData and persists both main and plugin
                // settings; Cancel rereads the stored main settings so AppData matches what is
                // saved again.
                if (window.OkClicked)
                {
                    RetrieveSettings(window);
                    StoreMainConfiguration();
                    SavePluginConfiguration();
                    ManageAutoStartInformation();
                }
                else
                {
                    LoadMainConfiguration();
                }

                // Runs on both OK and Cancel: restarts the current plugins, resumes update checks
                // when the update mode allows, and clears the flag so the window can be opened
                // again.
                StartPlugins();
                CheckUpdateMode();
                inConfiguration = false;
            };
            // The window controls are filled with the version info only once the window reports it
            // has loaded.
            window.OnLoadDone += (sender, e) =>
            {
                window.InitializeComponents(versionInfo);
            };
            // Builds the same folder that AdjustLogFileName uses (user profile, client name,
            // product name, "Log") and opens it only if it already exists.
            window.OnLogFilePathOpen += (sender, e) =>
            {
                var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string logFileFolder = Path.Combine(userProfilePath, PluginInvoker.ClientName, versionInfo.ProductName, "Log");

                if (Directory.Exists(logFileFolder))
                {
                    NSWorkspace.SharedWorkspace.OpenFile(logFileFolder);
                }
            };

            window.ShowWindow(window.Window);
            window.Window.MakeKeyAndOrderFront(window.Window);

            return true;
        }

        /// <summary>
        /// Copies the window's choices into the shared AppData. Update mode and update path are not
        /// copied here, and a null log level selection keeps the current level.
        /// </summary>
        private void RetrieveSettings(MainConfigurationWindowController window)
        {
            AppData.ExtendInsuranceDataMode = window.ExtendInsuranceDataMode;
            LogLevel = window.LogLevel?.Level ?? LogLevel;
            AppData.CurrentImportPlugin = window.CurrentImportPlugin;
            AppData.CurrentTransformPlugin = window.CurrentTransformPlugin;
            AppData.CurrentExportPlugin = window.CurrentExportPlugin;
            AppData.AutoStart = window.AutoStart;
            AppData.ProxyUsageType = window.CurrentProxyUsageType;
            // The proxy fields are passed as entered; ValidateCustomProxySettings decides what
            // ends up in AppData.CustomProxySettings.
            AppData.ValidateCustomProxySettings(
                window.CurrentNetworkAddress,
                window.CurrentNetworkPort,
                window.CurrentNetworkNeedAuthentication,
                window.CurrentNetworkUser,
                window.CurrentNetworkPassword,
                window.CurrentNetworkBypass);
            AppData.AccountTypeHandling = window.AccountTypeHandlingMode;
            AppData.AccountType = window.AccountType;
        }

        /// <summary>
        /// Exactly one branch can run: an entry is added when AutoStart is on and removed when it
        /// is off, and a failure is only reported to the user in German, without changing
        /// AppData.AutoStart.
        /// </summary>
        private void ManageAutoStartInformation()
        {
            var autoStartHelper = new AutoStartHelper();

            if (AppData.AutoStart && !autoStartHelper.TryAddEntry())
            {
                MessageDialogHandler.ShowErrorDialog("Fehler beim Anlegen des AutoStart-Eintrags.");
            }

            if (!AppData.AutoStart && !autoStartHelper.TryRemoveEntry())
            {
                MessageDialogHandler.ShowErrorDialog("Fehler beim Entfernen des AutoStart-Eintrags.");
            }
        }

        /// <summary>
        /// Rebuilds all plugin lists from scratch: running plugins are shut down, the four lists
        /// are emptied, the license's allowed components are passed to the invoker and only plugins
        /// the license allows are loaded.
        /// </summary>
        private void LoadPlugins()
        {
            Log.Debug("Loading plugins...");

            ShutdownPlugins();

            AppData.ImportPlugins.Clear();
            AppData.TransformPlugins.Clear();
            AppData.ExportPlugins.Clear();
            AppData.StandalonePlugins.Clear();

            // A new license manager is made here rather than reusing the constructor's, so the
            // license is read from its store each time plugins are loaded.
            var licenseManager = new Zenlabex.Client.Mac.Forms.LicenseManager(PluginInvoker.ClientName);
            var license = licenseManager.LoadLicense();
            PluginInvoker.SetAllowedComponents(license.Components);

            var pluginLoader = new PluginLoader(pluginManager);

            pluginLoader.ImportDataReady += HandleImportDataReadyEvent;
            // The current transform and export plugins are read when the event fires, so data is
            // routed to whatever is selected at that moment.
            pluginLoader.TransformDataReady += (sender, data) =>
            {
                App.DataHandler.TransformDataHandler.HandleTransformData(AppData.CurrentTransformPlugin, AppData.CurrentExportPlugin, PluginInvoker, data.Data);
            };

            pluginLoader.LoadPluginsByLicense(license, PluginInvoker);
        }

        /// <summary>
        /// Static so it can be subscribed without an instance; it passes the current transform
        /// plugin and a requester for extending insurance data to the import handler along with the
        /// transformer command.
        /// </summary>
        private static void HandleImportDataReadyEvent(object sender, ImportDataReadyEventArgs args)
        {
            var requester = new ExtendInsuranceDataFormRequester();
            App.DataHandler.ImportDataHandler.HandleImportData(
                args.Data,
                requester,
                AppData.CurrentTransformPlugin,
                PluginInvoker,
                args.TransformerCommand);
        }

        /// <summary>
        /// Starts in data-flow order (import, transform, export, then standalone); ShutdownPlugins
        /// goes through them in reverse.
        /// </summary>
        private void StartPlugins()
        {
            Log.Info("Starting all configured plugins");

            if (AppData.CurrentImportPlugin != null)
            {
                StartPlugin(AppData.CurrentImportPlugin);
            }

            if (AppData.CurrentTransformPlugin != null)
            {
                StartPlugin(AppData.CurrentTransformPlugin);
            }

            if (AppData.CurrentExportPlugin != null)
            {
                StartPlugin(AppData.CurrentExportPlugin);
            }

            foreach (var standalonePlugin in AppData.CurrentStandalonePlugins)
            {
                StartPlugin(standalonePlugin);
            }

            Log.Info("Start of configured plugins completed");
        }

        /// <summary>
        /// Stops the current plugins in reverse start order, then disposes every loaded plugin in
        /// every list, whether or not it was selected.
        /// </summary>
        private void ShutdownPlugins()
        {
            Log.Info("Shut down all plugins");

            foreach (var plugin in AppData.CurrentStandalonePlugins)
            {
                StopPlugin(plugin);
            }

            if (AppData.CurrentExportPlugin != null)
            {
                StopPlugin(AppData.CurrentExportPlugin);
            }

            if (AppData.CurrentTransformPlugin != null)
            {
                StopPlugin(AppData.CurrentTransformPlugin);
            }

            if (AppData.CurrentImportPlugin != null)
            {
                StopPlugin(AppData.CurrentImportPlugin);
            }

            // After the current plugins are stopped every loaded plugin is disposed, so current
            // plugins are disposed twice.
            foreach (var plugin in AppData.StandalonePlugins)
            {
                plugin.Dispose();
            }

            foreach (var plugin in AppData.ExportPlugins)
            {
                plugin.Dispose();
            }

            foreach (var plugin in AppData.TransformPlugins)
            {
                plugin.Dispose();
            }

            foreach (var plugin in AppData.ImportPlugins)
            {
                plugin.Dispose();
            }

            Log.Info("All plugins shutted down");
        }

        /// <summary>
        /// Skips null and already running plugins; a failing Start is logged and swallowed, so one
        /// faulty plugin does not keep the rest from starting.
        /// </summary>
        private void StartPlugin(IPluginCommon plugin)
        {
            if (plugin == null || plugin.IsRunning)
            {
                if (plugin != null)
                {
                    Log.Info($"Plugin '{plugin.Name}' already started");
                }
                return;
            }

            Log.Info($"Activating plugin '{plugin.Name}'");
            try
            {
                plugin.Start(PluginInvoker);
                Log.Info($"Plugin '{plugin.Name}' started successful");
            }
            catch (Exception ex)
            {
                Log.Error($"Could not activate plugin '{plugin.Name}'. Error: {ex}");
            }
        }

        /// <summary>
        /// Shutdown is always followed by Dispose; if Shutdown throws, Dispose is skipped here, but
        /// the dispose loops in ShutdownPlugins still reach the plugin.
        /// </summary>
        private void StopPlugin(IPluginCommon plugin)
        {
            if (plugin == null)
            {
                return;
            }

            Log.Info($"Shutting down plugin '{plugin.Name}'");
            try
            {
                plugin.Shutdown();
                plugin.Dispose();
                Log.Info($"Plugin '{plugin.Name}' shutted down");
            }
            catch (Exception ex)
            {
                Log.Error($"Could not shutdown plugin '{plugin.Name}'. Error: {ex}");
            }
        }

        /// <summary>
        /// Only RunInBackground and ExecuteAutomaticUpdates resume the timed check; with any other
        /// mode the checker stays stopped after StopAll until the application restarts.
        /// </summary>
        private void CheckUpdateMode()
        {
            if (AppData.UpdateMode != UpdateMode.RunInBackground && AppData.UpdateMode != UpdateMode.ExecuteAutomaticUpdates)
            {
                return;
            }

            updateChecker.BeginTimedUpdateCheck(TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// Collects menu entries in the same order plugins start: import, transform, export, then
        /// each standalone plugin.
        /// </summary>
        private NSMenuItem[] GetAdditionalMenuItems()
        {
            var items = new List<NSMenuItem>();

            if (AppData.CurrentImportPlugin != null)
            {
                GetAdditionalMenuItemsFromPlugin(AppData.CurrentImportPlugin, items);
            }

            if (AppData.CurrentTransformPlugin != null)
            {
                GetAdditionalMenuItemsFromPlugin(AppData.CurrentTransformPlugin, items);
            }

            if (AppData.CurrentExportPlugin != null)
            {
                GetAdditionalMenuItemsFromPlugin(AppData.CurrentExportPlugin, items);
            }

            foreach (var plugin in AppData.CurrentStandalonePlugins)
            {
                GetAdditionalMenuItemsFromPlugin(plugin, items);
            }

            return items.ToArray();
        }

        /// <summary>
        /// Plugins without the MenuItems flag are skipped; a null list from GetMenuItems adds
        /// nothing, and entries that convert to null are dropped.
        /// </summary>
        private void GetAdditionalMenuItemsFromPlugin(IPluginCommon plugin, List<NSMenuItem> items)
        {
            if ((plugin.Capabilities & PluginCapabilities.MenuItems) == PluginCapabilities.MenuItems)
            {
                Log.Debug($"Getting menu items of {plugin.GetType().Name} plugin '{plugin.Name}'");

                var pluginMenuItems = plugin.GetMenuItems()
                                            ?.Select(PluginMenuItemToMenuItem)
                                            ?.Where(menuItem => menuItem != null)
                                            ?.ToArray();

                Log.Debug($"Plugin '{plugin.Name}' provides {pluginMenuItems?.Length ?? 0} menu items");

                if (pluginMenuItems != null && pluginMenuItems.Length > 0)
                {
                    items.AddRange(pluginMenuItems);
                }
            }
        }

        /// <summary>
        /// A null entry becomes a separator, an entry whose BeforeShow returns false becomes null
        /// and is hidden, and an entry with no BeforeShow is always shown.
        /// </summary>
        private NSMenuItem PluginMenuItemToMenuItem(PluginMenuItem item)
        {
            if (item == null)
            {
                return NSMenuItem.SeparatorItem;
            }

            if (item.BeforeShow?.Invoke() == false)
            {
                return null;
            }

            NSMenuItem menuItem;
            if (item.Action != null)
            {
                // The handler closes over the plugin's item and calls its Action when the menu
                // entry is clicked; an item without an Action gets a title-only entry with no
                // handler.
                menuItem = new NSMenuItem(item.Title, (sender, e) => item.Action());
            }
            else
            {
                menuItem = new NSMenuItem(item.Title);
            }

            // A null SubItems gives a null count, which is not greater than zero, so such items
            // get no submenu.
            if (item.SubItems?.Count > 0)
            {
                menuItem.Submenu = new NSMenu();

                foreach (var subItem in item.SubItems)
                {
                    // Sub entries go through the same conversion, so nested levels keep the
                    // separator and hide rules; hidden sub entries are left out.
                    var subMenuItem = PluginMenuItemToMenuItem(subItem);
                    if (subMenuItem != null)
                    {
                        menuItem.Submenu.AddItem(subMenuItem);
                    }
                }
            }

            return menuItem;
        }

        /// <summary>
        /// Uses log4net.xml from the current directory when present and then moves the RollingFile
        /// appender into the user profile; otherwise log4net reads the application's own config. A
        /// stored level overrides the configured one.
        /// </summary>
        private void InitializeLogging()
        {
            var currentDirectory = Directory.GetCurrentDirectory();
            var log4NetConfigFile = new FileInfo(Path.Combine(currentDirectory, "log4net.xml"));

            if (log4NetConfigFile.Exists)
            {
                XmlConfigurator.Configure(log4NetConfigFile);

                AdjustLogFileName();
            }
            else
            {
                XmlConfigurator.Configure();
            }

            var logLevelSetting = userSettingsHelper.GetMainConfigurationValue("LogLevel");
            // The stored name is looked up in LogLevels.Levels; blank or unknown names leave the
            // configured level unchanged.
            if (!string.IsNullOrWhiteSpace(logLevelSetting) && LogLevels.Levels.TryGetValue(logLevelSetting, out var logLevel))
            {
                LogLevel = logLevel;
            }

            // A TraceAppender writes to System.Diagnostics.Trace, so adding a listener that sends
            // Trace back into log4net would make messages loop; the listener is added only when no
            // such appender exists in any repository.
            var traceAppenderActive = LogManager.GetAllRepositories().Any(x => x.GetAppenders().Any(y => y is TraceAppender));
            if (traceAppenderActive)
            {
                Log.Warn("Trace messages via System.Diagnostics.Trace will not be captured, because a log4net TraceAppender is active!");
            }
            else
            {
                Trace.Listeners.Add(new Log4NetTraceListener());
            }

            Log.Info($"Logging initialized... LogLevel is {LogLevel}");

            // Everything from here on is environment information logged at debug level, so it
            // appears only when the effective level lets debug output through.
            Log.Debug("Application started from " + Assembly.GetEntryAssembly().Location);
            Log.Debug("Product: " + versionInfo.ProductName);
            Log.Debug("Company: " + versionInfo.CompanyName);
            Log.Debug("Product version: " + versionInfo.ProductVersion);
            Log.Debug("File version: " + versionInfo.FileVersion);
            Log.Debug($"Is debug: {versionInfo.IsDebug}");
            Log.Debug($"Is patched: {versionInfo.IsPatched}");
            Log.Debug($"Is pre-release: {versionInfo.IsPreRelease}");

            var processArchitecture = Environment.Is64BitProcess ? "64 Bit" : "32 Bit";
            Log.Debug($"Process architecture: {processArchitecture}");

            Log.Debug($".NET-Version: {Environment.Version}");
            Log.Debug($"Operating-System: {Environment.OSVersion.VersionString}");
            var osArchitecture = Environment.Is64BitOperatingSystem ? "64 Bit" : "32 Bit";
            Log.Debug($"OS-Architecture: {osArchitecture}");
            Log.Debug($"Machine-Name: {Environment.MachineName}");
            Log.Debug($"Domain: {Environment.UserDomainName}");
            Log.Debug($"Username: {Environment.UserName}");
            Log.Debug($"Interactive mode: {Environment.UserInteractive}");
            Log.Debug($"Processor-Count: {Environment.ProcessorCount}");
            Log.Debug($"ProcessIdentifier: {NSProcessInfo.ProcessInfo.ProcessIdentifier}");

            // Writes every environment variable with its value into the log at debug level.
            foreach (DictionaryEntry e in Environment.GetEnvironmentVariables())
            {
                Log.Debug($"[Environment variable] {e.Key} = {e.Value}");
            }
        }

        /// <summary>
        /// Passt den Dateinamen an, der im Log4Net gesetzt wurde.
        /// Der Pfad wird aus dem Benutzerprofil, dem Client-Namen und dem Produkt-Namen zusammengesetzt.
        /// </summary>
        private void AdjustLogFileName()
        {
            // Only the appender named exactly "RollingFile" that is also a FileAppender is
            // changed; other appenders keep their configured targets.
            var repository = Log.Logger.Repository;
            foreach (var appender in repository.GetAppenders())
            {
                if (!appender.Name.Equals("RollingFile") || !(appender is FileAppender fileAppender))
                {
                    continue;
                }

                try
                {
                    var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // The log folder is user profile / client name / product name / "Log"; the
                    // configuration window's open-log-folder action builds the same path.
                    string folder = Path.Combine(userProfilePath,
                        PluginInvoker.ClientName, versionInfo.ProductName, @"Log");

                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    string logFile = Path.Combine(folder, @"iConnect.log");

                    fileAppender.File = logFile;
                    // log4net applies a changed File property only after ActivateOptions, which
                    // opens the new file.
                    fileAppender.ActivateOptions();
                }
                catch (Exception ex)
                {
                    // A failure for this appender is logged by message only, and the loop
                    // continues with the next appender.
                    Log.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Registers a process-wide handler that logs the exception as fatal and shows it in a
        /// German error dialog, marshalled to the main thread through PluginInvoker when it exists.
        /// </summary>
        private void AddUnhandledExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Log.Fatal("Unhandled exception", e.ExceptionObject as Exception);
                if (e.ExceptionObject is ReflectionTypeLoadException typeEx)
                {
                    // For type-load failures the outer message says little, so every loader
                    // exception is listed instead, separated by blank lines.
                    var messages = typeEx.LoaderExceptions.Select((x) => x.ToString()).ToArray();
                    PluginInvoker?.InvokeOnMainThread(() => { MessageDialogHandler.ShowErrorDialog("Unbehandelte Ausnahme: " + string.Join("\r\n\r\n", messages)); });
                }
                else
                {
                    PluginInvoker?.InvokeOnMainThread(() => { MessageDialogHandler.ShowErrorDialog($"Unbehandelte Ausnahme: {(Exception) e.ExceptionObject}"); });
                }
            };
        }

        /// <summary>
        /// Public and static so it can run with any settings helper. ProxyType falls back to the
        /// SystemProxy enum name, while StoreMainConfiguration writes it as an integer string; all
        /// other fields fall back to empty strings and are checked by ValidateCustomProxySettings.
        /// </summary>
        public static void LoadProxyConfiguration(UserSettingsHelper userSettingsHelper)
        {
            var proxyType = userSettingsHelper.GetMainConfigurationValue("ProxyType", ProxyType.SystemProxy.ToString());
            var address = userSettingsHelper.GetMainConfigurationValue("ProxyAddress", string.Empty);
            var port = userSettingsHelper.GetMainConfigurationValue("ProxyPort", string.Empty);
            var needAuthentication = userSettingsHelper.GetMainConfigurationValue("ProxyNeedAuthentication", string.Empty);
            var username = userSettingsHelper.GetMainConfigurationValue("ProxyUsername", string.Empty);
            var password = userSettingsHelper.GetMainConfigurationValue("ProxyPassword", string.Empty);
            var bypassLocal = userSettingsHelper.GetMainConfigurationValue("ProxyBypassLocal", string.Empty);

            AppData.ParseProxyTypeFromSetting(proxyType);
            AppData.ValidateCustomProxySettings(address, port, needAuthentication, username, password, bypassLocal);
        }

        /// <summary>
        /// Puts the stored main settings into AppData. Plugins are matched by their full type name,
        /// and the first match in each list wins; a stored name with no loaded match leaves the
        /// current selection as it was.
        /// </summary>
        private void LoadMainConfiguration()
        {
            var importPluginTypeName = userSettingsHelper.GetMainConfigurationValue("ImportPlugin");
            var transformPluginTypeName = userSettingsHelper.GetMainConfigurationValue("TransformPlugin");
            var exportPluginTypeName = userSettingsHelper.GetMainConfigurationValue("ExportPlugin");
            var standalonePluginTypeNames = userSettingsHelper.GetMainConfigurationValues("StandalonePlugins");

            // Every value comes back as a string or null; each parse below keeps or defaults its
            // field when the value is missing or unparsable.
            var extendInsuranceDataMode = userSettingsHelper.GetMainConfigurationValue("ExtendInsuranceDataMode");
            var accountTypeHandling = userSettingsHelper.GetMainConfigurationValue("AccountTypeHandling");
            var accountType = userSettingsHelper.GetMainConfigurationValue("AccountType");
            var updateMode = userSettingsHelper.GetMainConfigurationValue("UpdateMode");
            var updateModeIntervalMinutes = userSettingsHelper.GetMainConfigurationValue("UpdateModeInformationWindowIntervalMinutes");
            var updatePath = userSettingsHelper.GetMainConfigurationValue("UpdatePath");

            var informAboutImportData = userSettingsHelper.GetMainConfigurationValue("InformAboutImportData");
            var informAboutTransformData = userSettingsHelper.GetMainConfigurationValue("InformAboutTransformData");
            var checkForUpdate = userSettingsHelper.GetMainConfigurationValue("CheckForUpdateOnStartup");
            var autoStart = userSettingsHelper.GetMainConfigurationValue("AutoStart");

            if (importPluginTypeName != null)
            {
                foreach (var plugin in AppData.ImportPlugins)
                {
                    if (plugin.GetType().ToString() == importPluginTypeName)
                    {
                        AppData.CurrentImportPlugin = plugin;
                        break;
                    }
                }
            }

            if (transformPluginTypeName != null)
            {
                foreach (var plugin in AppData.TransformPlugins)
                {
                    if (plugin.GetType().ToString() == transformPluginTypeName)
                    {
                        AppData.CurrentTransformPlugin = plugin;
                        break;
                    }
                }
            }

            if (exportPluginTypeName != null)
            {
                foreach (var plugin in AppData.ExportPlugins)
                {
                    if (plugin.GetType().ToString() == exportPluginTypeName)
                    {
                        AppData.CurrentExportPlugin = plugin;
                        break;
                    }
                }
            }

            // Standalone selections are cleared and rebuilt each time, unlike the three single
            // selections, so a plugin that is no longer stored is dropped from the list.
            AppData.CurrentStandalonePlugins.Clear();
            if (standalonePluginTypeNames != null)
            {
                foreach (var plugin in AppData.StandalonePlugins)
                {
                    if (standalonePluginTypeNames.Contains(plugin.GetType().ToString()))
                    {
                        AppData.CurrentStandalonePlugins.Add(plugin);
                    }
                }
            }

            // Enum.TryParse accepts both names and numeric strings, so the integer strings
            // StoreMainConfiguration writes for most enums (for example "2") parse back here; a
            // missing or invalid insurance mode falls back to Always.
            if (extendInsuranceDataMode != null && Enum.TryParse(extendInsuranceDataMode, out ExtendInsuranceDataMode mode))
            {
                AppData.ExtendInsuranceDataMode = mode;
            }
            else
            {
                AppData.ExtendInsuranceDataMode = ExtendInsuranceDataMode.Always;
            }

            // A missing or unparsable account handling mode or account type leaves the AppData
            // value untouched.
            if (accountTypeHandling != null && Enum.TryParse(accountTypeHandling, out AccountTypeHandlingMode accountHandlingMode))
            {
                AppData.AccountTypeHandling = accountHandlingMode;
            }
            
            if (accountType != null && Enum.TryParse(accountType, out OrderPrepareAccountType orderPrepareAccountType))
            {
                AppData.AccountType = orderPrepareAccountType;
            }

            // A stored UpdateMode wins; without it, the boolean CheckForUpdateOnStartup is mapped,
            // so "True" gives CheckForOnlyNotification and "False" gives
            // DisableAutomaticUpdateChecking; with neither, the mode is unchanged.
            if (updateMode != null && Enum.TryParse(updateMode, out UpdateMode storedUpdateMode))
            {
                AppData.UpdateMode = storedUpdateMode;
            }
            else if (checkForUpdate != null && bool.TryParse(checkForUpdate, out var checkUpdate))
            {
                AppData.UpdateMode = checkUpdate ? UpdateMode.CheckForOnlyNotification : UpdateMode.DisableAutomaticUpdateChecking;
            }
            
            SetUpdatePath(updatePath);

            // The interval is kept only when it parses as an int; no range is checked here.
            if (updateModeIntervalMinutes != null && int.TryParse(updateModeIntervalMinutes, out var interval))
            {
                AppData.UpdateModeInformationWindowIntervalMinutes = interval;
            }

            // AutoStart is on only when the value parses to true; missing or invalid values give
            // false.
            AppData.AutoStart = autoStart != null && bool.TryParse(autoStart, out var start) && start;

            // The inform flags default to true: they turn off only for a value that parses to
            // false, so null or "abc" both leave them on.
            AppData.InformAboutImportData = informAboutImportData == null || !bool.TryParse(informAboutImportData, out var informImport) || informImport;
            AppData.InformAboutTransformData = informAboutTransformData == null || !bool.TryParse(informAboutTransformData, out var informTransform) || informTransform;
        }

        /// <summary>
        /// Tries the stored folder first and drops it if it cannot be created, then falls back to
        /// the version-based default; if even the default cannot be created, the user sees a German
        /// error but the default path stays set.
        /// </summary>
        private void SetUpdatePath(string updatePath)
        {
            if (!string.IsNullOrWhiteSpace(updatePath))
            {
                AppData.UpdateDownloadFolder = updatePath;
                if (!EnsureUpdatePathExists())
                {
                    AppData.UpdateDownloadFolder = null;
                }
            }

            if (string.IsNullOrWhiteSpace(AppData.UpdateDownloadFolder))
            {
                AppData.UpdateDownloadFolder = UpdateHelper.GetDefaultUpdateDownloadFolder(versionInfo);
                if (!EnsureUpdatePathExists())
                {
                    MessageDialogHandler.ShowErrorDialog($"Das Update-Downloadverzeichnis konnte nicht erstellt werden.{Environment.NewLine}{AppData.UpdateDownloadFolder}");
                }
            }
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists, so this only
        /// reports whether the path can be made or is usable; the exception is logged and turned
        /// into false.
        /// </summary>
        private bool EnsureUpdatePathExists()
        {
            try
            {
                Directory.CreateDirectory(AppData.UpdateDownloadFolder);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Fehler beim Erstellen des Update-Downloadverzeichnisses.", ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the whole main configuration at once. Load compares stored plugin names with
        /// GetType().ToString(), so a plugin's ToString must return that same text, as the default
        /// object implementation does.
        /// </summary>
        private void StoreMainConfiguration()
        {
            var settings = new Dictionary<string, object>
            {
                {"ImportPlugin",  AppData.CurrentImportPlugin == null ? "" : AppData.CurrentImportPlugin.ToString() },
                {"TransformPlugin", AppData.CurrentTransformPlugin == null ? "" : AppData.CurrentTransformPlugin.ToString()},
                {"ExportPlugin", AppData.CurrentExportPlugin == null ? "" : AppData.CurrentExportPlugin.ToString()},
                {"StandalonePlugins", AppData.CurrentStandalonePlugins?.Count > 0 ? AppData.CurrentStandalonePlugins?.Select(x => x.ToString()).ToList() : new List<string>() },

                {"AccountTypeHandling",  ((int)AppData.AccountTypeHandling).ToString()},
                {"AccountType",  ((int)AppData.AccountType).ToString()},

                {"UpdateMode",  ((int)AppData.UpdateMode).ToString()},
                {"UpdatePath",  AppData.UpdateDownloadFolder},
                {"UpdateModeInformationWindowIntervalMinutes",  AppData.UpdateModeInformationWindowIntervalMinutes.ToString()},
                {"ExtendInsuranceDataMode", AppData.ExtendInsuranceDataMode.ToString()},
                {"InformAboutImportData", AppData.InformAboutImportData.ToString()},
                {"InformAboutTransformData", AppData.InformAboutTransformData.ToString()},
                {"LogLevel", LogLevel?.Name},
                {"AutoStart", AppData.AutoStart.ToString()},
                {"ProxyType", ((int)AppData.ProxyUsageType).ToString()},
                {"ProxyAddress", AppData.CustomProxySettings?.Address ?? ""},
                {"ProxyPort", AppData.CustomProxySettings?.Port.ToString() ?? ""},
                {"ProxyNeedAuthentication", AppData.CustomProxySettings?.NeedAuthentication.ToString() ?? ""},
                {"ProxyUsername", AppData.CustomProxySettings?.Username ?? ""},
                {"ProxyPassword", AppData.CustomProxySettings?.Password ?? ""},
                {"ProxyBypassLocal", AppData.CustomProxySettings?.BypassLocal.ToString() ?? ""}
            };

            // The values go out in different forms: most enums as integer strings, the insurance
            // mode and booleans as names, the log level as its name, and the proxy password as
            // plain text alongside the other fields.
            this.userSettingsHelper.SetMainConfiguration(settings);
        }

        /// <summary>
        /// Reads the settings of every loaded plugin, not only the selected ones, so switching
        /// plugins in the window shows their saved values.
        /// </summary>
        private void LoadPluginConfiguration()
        {
            Log.Debug("Loading current plugin configuration...");

            foreach (var plugin in AppData.ImportPlugins)
            {
                this.userSettingsHelper.LoadPluginConfiguration(plugin);
            }

            foreach (var plugin in AppData.TransformPlugins)
            {
                this.userSettingsHelper.LoadPluginConfiguration(plugin);
            }

            foreach (var plugin in AppData.ExportPlugins)
            {
                this.userSettingsHelper.LoadPluginConfiguration(plugin);
            }

            foreach (var plugin in AppData.StandalonePlugins)
            {
                this.userSettingsHelper.LoadPluginConfiguration(plugin);
            }
        }

        /// <summary>
        /// Saves every loaded plugin's settings after OK, in the same list order as loading.
        /// </summary>
        private void SavePluginConfiguration()
        {
            Log.Debug("Saving current plugin configuration...");

            foreach (var plugin in AppData.ImportPlugins)
            {
                this.userSettingsHelper.SavePluginConfiguration(plugin);
            }

            foreach (var plugin in AppData.TransformPlugins)
            {
                this.userSettingsHelper.SavePluginConfiguration(plugin);
            }

            foreach (var plugin in AppData.ExportPlugins)
            {
                this.userSettingsHelper.SavePluginConfiguration(plugin);
            }

            foreach (var plugin in AppData.StandalonePlugins)
            {
                this.userSettingsHelper.SavePluginConfiguration(plugin);
            }
        }

        /// <summary>
        /// Persists proxy credentials reported by a plugin only when the sender asked for them to
        /// be saved.
        /// </summary>
        private void OnProxyCredentialsChanged(object sender, ProxyCredentialsChangedEventArgs e)
        {
            if (!(e.ProxyCredentials?.SaveCredentials ?? false))
            {
                return;
            }

            if (AppData.CustomProxySettings == null)
            {
                // With no custom proxy yet, an empty one (no address, port 0) is created just to
                // hold the credentials.
                AppData.CustomProxySettings = new ProxySettings(null, 0);
            }

            // Authentication counts as needed when either the user name or the password is
            // non-blank; for example, a blank user with password "x" still sets it to true.
            AppData.CustomProxySettings.NeedAuthentication = !string.IsNullOrWhiteSpace(e.ProxyCredentials.Credentials?.UserName) || !string.IsNullOrWhiteSpace(e.ProxyCredentials.Credentials?.Password);
            AppData.CustomProxySettings.Username = e.ProxyCredentials.Credentials?.UserName;
            AppData.CustomProxySettings.Password = e.ProxyCredentials.Credentials?.Password;

            // The whole main configuration is rewritten, not just the proxy fields, so every other
            // current AppData value is saved too.
            StoreMainConfiguration();
        }

        /// <summary>
        /// Searches the System.Net assembly for the type named System.Net.HttpRequestCreator,
        /// builds it without running a constructor and registers it for the given scheme; if the
        /// type is not found, nothing is registered.
        /// </summary>
        private void RegisterUriPrefix(string prefix)
        {
            var httpCreatorType = Assembly.GetAssembly(typeof(WebRequest)).GetTypes().FirstOrDefault(t => t.FullName == "System.Net.HttpRequestCreator");
            if (httpCreatorType != null)
            {
                var httpRequestCreator = (IWebRequestCreate)FormatterServices.GetUninitializedObject(httpCreatorType);
                WebRequest.RegisterPrefix(prefix, httpRequestCreator);
            }
        }
    }
}
