using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AppKit;
using Foundation;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.App.Logging;
using fenlaNex.Connect.App.Update;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Core.Proxy;
using fenlaNex.Connect.Core.Transform;
using fenlaNex.Connect.Mac.Configuration;
using fenlaNex.Connect.Mac.Settings;
using fenlaNex.Core.Api.V2.Request.Order.Prepare;

namespace fenlaNex.Connect.Mac
{
    [Register("MainConfigurationWindowController")]
    public class MainConfigurationWindowController : NSWindowController
    {
        public UserSettingsHelper userSettingsHelper;

        public MainConfigurationWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MainConfigurationWindowController(NSCoder coder) : base(coder)
        {
        }

        public MainConfigurationWindowController() : base("MainConfigurationWindow")
        {
        }

        public event EventHandler OnLoadDone;
        public event EventHandler OnClose;
        public event EventHandler OnLogFilePathOpen;

        public bool OkClicked { get; private set; }

        [Outlet] NSPopUpButton pb_importPlugin { get; set; }
        [Outlet] NSPopUpButton pb_transformPlugin { get; set; }
        [Outlet] NSPopUpButton pb_exportPlugin { get; set; }
        [Outlet] NSPopUpButton pb_extendInsuranceDataMode { get; set; }
        [Outlet] NSPopUpButton pb_accountTypeHandling { get; set; }
        [Outlet] NSPopUpButton pb_accountType { get; set; }
        [Outlet] NSPopUpButton pb_updateMode { get; set; }
        [Outlet] NSPopUpButton pb_logLevel { get; set; }
        [Outlet] NSPopUpButton pb_proxyType { get; set; }
        [Outlet] NSTextField tb_updateInterval { get; set; }
        [Outlet] NSTextField tb_updatePath { get; set; }
        [Outlet] NSTextField tb_proxyAddress { get; set; }
        [Outlet] NSTextField tb_proxyPort { get; set; }
        [Outlet] NSTextField tb_proxyUser { get; set; }
        [Outlet] NSSecureTextField tb_proxyPassword { get; set; }
        [Outlet] NSButton cb_informImport { get; set; }
        [Outlet] NSButton cb_informTransform { get; set; }
        [Outlet] NSButton cb_autoStart { get; set; }
        [Outlet] NSButton cb_proxyAuthentication { get; set; }
        [Outlet] NSButton cb_proxyBypassLocal { get; set; }

        private List<GenericSelection<IImportPlugin>> importPlugins;
        private List<GenericSelection<ITransformPlugin>> transformPlugins;
        private List<GenericSelection<IExportPlugin>> exportPlugins;
        private List<GenericSelection<ExtendInsuranceDataMode>> extendInsuranceDataModes;
        private List<GenericSelection<AccountTypeHandlingMode>> accountTypeHandlingModes;
        private List<GenericSelection<OrderPrepareAccountType>> accountTypes;
        private List<GenericSelection<UpdateMode>> updateModes;
        private List<LogLevelSelection> logLevels;
        private List<GenericSelection<ProxyType>> proxyTypes;

        public IImportPlugin CurrentImportPlugin => Selected(pb_importPlugin, importPlugins);
        public ITransformPlugin CurrentTransformPlugin => Selected(pb_transformPlugin, transformPlugins);
        public IExportPlugin CurrentExportPlugin => Selected(pb_exportPlugin, exportPlugins);
        public ExtendInsuranceDataMode ExtendInsuranceDataMode => Selected(pb_extendInsuranceDataMode, extendInsuranceDataModes);
        public AccountTypeHandlingMode AccountTypeHandlingMode => Selected(pb_accountTypeHandling, accountTypeHandlingModes);
        public OrderPrepareAccountType AccountType => Selected(pb_accountType, accountTypes);
        public LogLevelSelection LogLevel => pb_logLevel.IndexOfSelectedItem < 0 ? null : logLevels[(int)pb_logLevel.IndexOfSelectedItem];
        public bool AutoStart => cb_autoStart.State == NSCellStateValue.On;
        public ProxyType CurrentProxyUsageType => Selected(pb_proxyType, proxyTypes);
        public string CurrentNetworkAddress => tb_proxyAddress.StringValue;
        public string CurrentNetworkPort => tb_proxyPort.StringValue;
        public string CurrentNetworkNeedAuthentication => (cb_proxyAuthentication.State == NSCellStateValue.On).ToString();
        public string CurrentNetworkUser => tb_proxyUser.StringValue;
        public string CurrentNetworkPassword => tb_proxyPassword.StringValue;
        public string CurrentNetworkBypass => (cb_proxyBypassLocal.State == NSCellStateValue.On).ToString();

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            Window.WillClose += (sender, e) => OnClose?.Invoke(sender, e);
        }

        public override void WindowDidLoad()
        {
            OnLoadDone?.Invoke(this, EventArgs.Empty);
            base.WindowDidLoad();
        }

        /// <summary>
        /// Füllt die Auswahllisten und zeigt die aktuellen Einstellungen an.
        /// </summary>
        public void InitializeComponents(FileVersionInfo versionInfo)
        {
            Window.Title = $"{versionInfo.ProductName} {versionInfo.ProductVersion} - Konfiguration";

            importPlugins = Fill(pb_importPlugin, PluginItems(AppData.ImportPlugins), AppData.CurrentImportPlugin);
            transformPlugins = Fill(pb_transformPlugin, PluginItems(AppData.TransformPlugins), AppData.CurrentTransformPlugin);
            exportPlugins = Fill(pb_exportPlugin, PluginItems(AppData.ExportPlugins), AppData.CurrentExportPlugin);
            extendInsuranceDataModes = Fill(pb_extendInsuranceDataMode, new List<GenericSelection<ExtendInsuranceDataMode>>
            {
                new GenericSelection<ExtendInsuranceDataMode>(ExtendInsuranceDataMode.Always, "Immer nach der eGK fragen"),
                new GenericSelection<ExtendInsuranceDataMode>(ExtendInsuranceDataMode.Never, "Nie nach der eGK fragen")
            }, AppData.ExtendInsuranceDataMode);
            accountTypeHandlingModes = Fill(pb_accountTypeHandling, new List<GenericSelection<AccountTypeHandlingMode>>
            {
                new GenericSelection<AccountTypeHandlingMode>(AccountTypeHandlingMode.FromInsuranceData, "Aus den Versichertendaten"),
                new GenericSelection<AccountTypeHandlingMode>(AccountTypeHandlingMode.Fixed, "Fest vorgegeben")
            }, AppData.AccountTypeHandling);
            accountTypes = Fill(pb_accountType, new List<GenericSelection<OrderPrepareAccountType>>
            {
                new GenericSelection<OrderPrepareAccountType>(OrderPrepareAccountType.Statutory, "Gesetzlich versichert"),
                new GenericSelection<OrderPrepareAccountType>(OrderPrepareAccountType.Private, "Privat versichert"),
                new GenericSelection<OrderPrepareAccountType>(OrderPrepareAccountType.SelfPayer, "Selbstzahler")
            }, AppData.AccountType);
            updateModes = Fill(pb_updateMode, new List<GenericSelection<UpdateMode>>
            {
                new GenericSelection<UpdateMode>(UpdateMode.DisableAutomaticUpdateChecking, "Nicht nach Updates suchen"),
                new GenericSelection<UpdateMode>(UpdateMode.CheckForOnlyNotification, "Nur über Updates informieren"),
                new GenericSelection<UpdateMode>(UpdateMode.RunInBackground, "Updates im Hintergrund herunterladen"),
                new GenericSelection<UpdateMode>(UpdateMode.ExecuteAutomaticUpdates, "Updates automatisch installieren")
            }, AppData.UpdateMode);
            logLevels = Fill(pb_logLevel, LogLevels.Levels.Values.Select(x => new LogLevelSelection(x)).ToList(), AppDelegate.LogLevel);
            proxyTypes = Fill(pb_proxyType, new List<GenericSelection<ProxyType>>
            {
                new GenericSelection<ProxyType>(ProxyType.NoProxy, "Keinen Proxy verwenden"),
                new GenericSelection<ProxyType>(ProxyType.SystemProxy, "System-Proxy verwenden"),
                new GenericSelection<ProxyType>(ProxyType.CustomProxy, "Eigenen Proxy verwenden")
            }, AppData.ProxyUsageType);

            tb_updateInterval.StringValue = AppData.UpdateModeInformationWindowIntervalMinutes.ToString();
            tb_updatePath.StringValue = AppData.UpdateDownloadFolder ?? string.Empty;
            cb_informImport.State = ToState(AppData.InformAboutImportData);
            cb_informTransform.State = ToState(AppData.InformAboutTransformData);
            cb_autoStart.State = ToState(AppData.AutoStart);

            var proxy = AppData.CustomProxySettings;
            tb_proxyAddress.StringValue = proxy?.Address ?? string.Empty;
            tb_proxyPort.StringValue = proxy == null || proxy.Port == 0 ? string.Empty : proxy.Port.ToString();
            tb_proxyUser.StringValue = proxy?.Username ?? string.Empty;
            tb_proxyPassword.StringValue = proxy?.Password ?? string.Empty;
            cb_proxyAuthentication.State = ToState(proxy?.NeedAuthentication ?? false);
            cb_proxyBypassLocal.State = ToState(proxy?.BypassLocal ?? false);
        }

        [Action("btn_okClicked:")]
        void btn_okClicked(NSObject sender)
        {
            // Werte, die AppDelegate nicht selbst aus dem Fenster holt, werden hier übernommen.
            AppData.UpdateMode = Selected(pb_updateMode, updateModes);
            if (int.TryParse(tb_updateInterval.StringValue, out var interval) && interval > 0)
            {
                AppData.UpdateModeInformationWindowIntervalMinutes = interval;
            }

            if (!string.IsNullOrWhiteSpace(tb_updatePath.StringValue))
            {
                AppData.UpdateDownloadFolder = tb_updatePath.StringValue;
            }

            AppData.InformAboutImportData = cb_informImport.State == NSCellStateValue.On;
            AppData.InformAboutTransformData = cb_informTransform.State == NSCellStateValue.On;

            OkClicked = true;
            Window.Close();
        }

        [Action("btn_cancelClicked:")]
        void btn_cancelClicked(NSObject sender)
        {
            Window.Close();
        }

        [Action("btn_logFolderClicked:")]
        void btn_logFolderClicked(NSObject sender)
        {
            OnLogFilePathOpen?.Invoke(this, EventArgs.Empty);
        }

        [Action("btn_standalonePluginsClicked:")]
        void btn_standalonePluginsClicked(NSObject sender)
        {
            // Die Auswahl gilt sofort; Abbrechen im Konfigurationsfenster lädt die gespeicherte wieder.
            using (var window = new ManageStandalonePluginsFormController())
            {
                window.Plugins = AppData.StandalonePlugins.ToArray();
                window.ActivePlugins.AddRange(AppData.CurrentStandalonePlugins);
                window.OnClose += (s, e) =>
                {
                    AppData.CurrentStandalonePlugins.Clear();
                    AppData.CurrentStandalonePlugins.AddRange(window.ActivePlugins);
                    NSApplication.SharedApplication.StopModal();
                };

                NSApplication.SharedApplication.RunModalForWindow(window.Window);
            }
        }

        [Action("btn_configureImportClicked:")]
        void btn_configureImportClicked(NSObject sender) => ShowConfigureDialog(CurrentImportPlugin);

        [Action("btn_configureTransformClicked:")]
        void btn_configureTransformClicked(NSObject sender) => ShowConfigureDialog(CurrentTransformPlugin);

        [Action("btn_configureExportClicked:")]
        void btn_configureExportClicked(NSObject sender) => ShowConfigureDialog(CurrentExportPlugin);

        private static void ShowConfigureDialog(IPluginCommon plugin)
        {
            if (plugin != null && (plugin.Capabilities & PluginCapabilities.Configuration) == PluginCapabilities.Configuration)
            {
                plugin.ShowConfigureDialog();
            }
        }

        private static List<GenericSelection<T>> PluginItems<T>(IEnumerable<T> plugins) where T : class, IPluginCommon
        {
            var items = new List<GenericSelection<T>> { new GenericSelection<T>(null, "(keines)") };
            items.AddRange(plugins.Select(x => new GenericSelection<T>(x, x.Name)));
            return items;
        }

        private static List<TItem> Fill<TItem, T>(NSPopUpButton button, List<TItem> items, T current) where TItem : GenericSelection<T>
        {
            button.RemoveAllItems();
            button.AddItems(items.Select(x => x.DisplayValue).ToArray());
            var index = items.FindIndex(x => Equals(x.Value, current));
            button.SelectItem(Math.Max(index, 0));
            return items;
        }

        private static T Selected<T>(NSPopUpButton button, List<GenericSelection<T>> items)
        {
            var index = (int)button.IndexOfSelectedItem;
            return index >= 0 && index < items.Count ? items[index].Value : default(T);
        }

        private static NSCellStateValue ToState(bool value) => value ? NSCellStateValue.On : NSCellStateValue.Off;
    }
}
