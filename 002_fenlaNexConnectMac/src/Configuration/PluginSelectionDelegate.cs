using System;
using AppKit;
using Foundation;

namespace fenlaNex.Connect.Mac.Configuration
{
    /// <summary>
    /// Zeigt je Plugin ein Auswahlfeld mit seinem Namen; ein Klick darauf schaltet das Plugin an oder ab.
    /// </summary>
    public class PluginSelectionDelegate : NSTableViewDelegate
    {
        private readonly PluginSelectionDataSource dataSource;

        public PluginSelectionDelegate(PluginSelectionDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var selection = dataSource.Plugins[(int)row];
            var checkBox = new NSButton
            {
                Title = selection.ToString(),
                State = selection.IsActive ? NSCellStateValue.On : NSCellStateValue.Off
            };
            checkBox.SetButtonType(NSButtonType.Switch);
            checkBox.Activated += (sender, e) => selection.IsActive = checkBox.State == NSCellStateValue.On;
            return checkBox;
        }
    }
}
