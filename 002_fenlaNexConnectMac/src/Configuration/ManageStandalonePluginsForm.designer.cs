#pragma warning disable 1591

using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace fenlaNex.Connect.Mac.Configuration
{
	[global::Foundation.Register ("ManageStandalonePluginsForm")]
	public class ManageStandalonePluginsForm : global::AppKit.NSWindow
	{
		public ManageStandalonePluginsForm (global::System.IntPtr handle) : base (handle)
		{
		}

		[global::Foundation.Export ("initWithCoder:")]
		public ManageStandalonePluginsForm (global::Foundation.NSCoder coder) : base (coder)
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}

	[global::Foundation.Register ("ManageStandalonePluginsFormController")]
	public class ManageStandalonePluginsFormController : global::AppKit.NSWindowController
	{
		public Core.Standalone.IStandalonePlugin[] Plugins { get; set; }
		public List<Core.Standalone.IStandalonePlugin> ActivePlugins { get; } = new List<Core.Standalone.IStandalonePlugin>();
		public PluginSelectionDataSource DataSource { get => tableView.DataSource as PluginSelectionDataSource; set {
				tableView.DataSource = value;
				tableView.Delegate = new PluginSelectionDelegate (value);
			} }

		[global::Foundation.Outlet]
		global::AppKit.NSButton btn_close { get; set; }

		[global::Foundation.Outlet]
		global::AppKit.NSButton btn_pluginConfiguration { get; set; }

		[global::Foundation.Outlet]
		global::AppKit.NSTableView tableView { get; set; }

		public ManageStandalonePluginsFormController (global::System.IntPtr handle) : base (handle)
		{
		}

		[global::Foundation.Export ("initWithCoder:")]
		public ManageStandalonePluginsFormController (global::Foundation.NSCoder coder) : base (coder)
		{
		}

		public ManageStandalonePluginsFormController () : base ("ManageStandalonePluginsForm")
		{
		}

		public new ManageStandalonePluginsForm Window
		{
			get { return (ManageStandalonePluginsForm)base.Window; }
		}

		public event EventHandler OnLoadDone;
		public event EventHandler OnClose;

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			Window.WillClose += (sender, e) => {
				ActivePlugins.Clear ();

				foreach (var plugin in DataSource.Plugins) {
					if (plugin.IsActive) {
						ActivePlugins.Add (plugin.Plugin);
					}
				}

				OnClose?.Invoke (sender, e);
			};
		}

		public override void WindowDidLoad ()
		{
			OnLoadDone?.Invoke (this, EventArgs.Empty);

			base.WindowDidLoad ();

			var datasource = new PluginSelectionDataSource ();
			System.Diagnostics.Debug.Assert (Plugins != null);

			datasource.Plugins.Clear ();
			foreach (var plugin in Plugins) {
				datasource.Plugins.Add (new PluginSelection (plugin) {
					IsActive = ActivePlugins.Contains (plugin)
				});
			}

			this.DataSource = datasource;
			AddEvents ();
		}

		void AddEvents ()
		{
			btn_close.Activated += (object sender, EventArgs e) => {
				btn_closeClicked (sender as NSObject);
			};

			btn_pluginConfiguration.Activated += (object sender, EventArgs e) => {
				btn_configurationClicked (sender as NSObject);
			};

			tableView.Activated += (object sender, EventArgs e) => {
				tableViewClicked (sender as NSObject);
			};
		}

		[global::Foundation.Action ("btn_closeClicked:")]
		void btn_closeClicked (NSObject sender)
		{
			NSApplication.SharedApplication.KeyWindow.Close ();
		}

		[global::Foundation.Action ("btn_configurationClicked:")]
		void btn_configurationClicked (NSObject sender)
		{
			// open selected plugin configuration page
			var row = ((int)tableView.SelectedRow);
			if (row < 0)
				return;
			var plugin = DataSource.Plugins[row];

			plugin.Plugin.ShowConfigureDialog ();
		}

		[global::Foundation.Action ("tableViewClicked:")]
		void tableViewClicked (NSObject sender)
		{
			var tv = sender as NSTableView;
			var rowNumber = (int)tv.SelectedRow;

			if (rowNumber >= 0)
			{
				var plugin = DataSource.Plugins[rowNumber];

				btn_pluginConfiguration.Enabled = ((plugin.Plugin.Capabilities & Core.PluginCapabilities.Configuration) == Core.PluginCapabilities.Configuration);

				System.Console.WriteLine("Row @ index {0} was selected", rowNumber);
			}
		}

		void ReleaseDesignerOutlets ()
		{
			if (btn_close != null) {
				btn_close.Dispose ();
				btn_close = null;
			}

			if (btn_pluginConfiguration != null) {
				btn_pluginConfiguration.Dispose ();
				btn_pluginConfiguration = null;
			}

			if (tableView != null) {
				tableView.Dispose ();
				tableView = null;
			}
		}
	}

	public class PluginSelection
	{
		public Core.Standalone.IStandalonePlugin Plugin { get; private set; }
		public bool IsActive { get; set; }

		public PluginSelection (Core.Standalone.IStandalonePlugin plugin)
		{
			Plugin = plugin ?? throw new ArgumentNullException ("plugin");
		}

		public override string ToString ()
		{
			return Plugin.Name;
		}
	}

	public class PluginSelectionDataSource : AppKit.NSTableViewDataSource
	{
		public List<PluginSelection> Plugins = new List<PluginSelection> ();

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}

		[Foundation.Export ("numberOfRowsInTableView:")]
		public override nint GetRowCount (NSTableView tableView)
		{
			return Plugins.Count;
		}
	}

	public class GenericSelection<T>
	{
		public T Value { get; private set; }
		public string DisplayValue { get; private set; }

		public GenericSelection (T value, string displayValue)
		{
			Value = value;
			DisplayValue = displayValue;
		}

		public override string ToString ()
		{
			return DisplayValue;
		}
	}

	#region Serialization
	public class ConfigurationItem
	{
		[System.Xml.Serialization.XmlAttribute ()]
		public string Key { get; set; }

		[System.Xml.Serialization.XmlAttribute ()]
		public string Value { get; set; }
	}
	#endregion
}
#pragma warning restore 1591
