// Stand-in part for macOS (Xamarin.Mac), added for fenlaNex.Connect.Mac: table view with data source and delegate,
// pop-up button, button states (not drawn). A checkbox (NSButtonType.Switch) changes its state when clicked; a click
// on a pop-up button (titled with its selected item) chooses the next item, as picking it from the pop-up menu.
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public enum NSCellStateValue
    {
        Off = 0,
        On = 1
    }

    public enum NSButtonType
    {
        Switch = 3
    }

    public partial class NSButton
    {
        private bool toggles;

        public NSCellStateValue State { get; set; }

        /// <summary>For the xib: the button type by name, as SetButtonType.</summary>
        public NSButtonType ButtonType
        {
            set => SetButtonType(value);
        }

        public void SetButtonType(NSButtonType type)
        {
            if (!toggles && type == NSButtonType.Switch)
            {
                toggles = true;
                Activated += (sender, e) => State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            }
        }
    }

    public partial class NSPopUpButton : NSButton
    {
        private readonly List<string> itemTitles = new List<string>();
        private int selectedIndex = -1;

        public NSPopUpButton()
        {
            Activated += (sender, e) => SelectItem(itemTitles.Count == 0 ? -1 : (selectedIndex + 1) % itemTitles.Count);
        }

        public nint IndexOfSelectedItem => selectedIndex;

        public void AddItems(string[] itemTitles)
        {
            this.itemTitles.AddRange(itemTitles);
            if (selectedIndex < 0)
            {
                SelectItem(0);
            }
        }

        public void RemoveAllItems()
        {
            itemTitles.Clear();
            SelectItem(-1);
        }

        public void SelectItem(nint index)
        {
            selectedIndex = index >= 0 && index < itemTitles.Count ? (int)index : -1;
            Title = selectedIndex < 0 ? "" : itemTitles[selectedIndex];
        }
    }

    public partial class NSTableColumn : NSObject
    {
    }

    /// <summary>Rows come from the data source; the views of the rows from the delegate's GetViewForItem.</summary>
    public partial class NSTableView : NSControl
    {
        private readonly List<NSTableColumn> columns = new List<NSTableColumn> { new NSTableColumn() };

        public NSTableViewDataSource DataSource { get; set; }

        public NSTableViewDelegate Delegate { get; set; }

        public nint SelectedRow { get; private set; } = -1;

        private nint RowCount => DataSource?.GetRowCount(this) ?? 0;

        /// <summary>Selects the row as a click on it does, then raises Activated.</summary>
        public void SelectRow(nint row, bool byExtendingSelection)
        {
            SelectedRow = row >= 0 && row < RowCount ? row : -1;
            PerformClick(this);
        }

        public NSView GetView(nint column, nint row, bool makeIfNecessary) => Delegate?.GetViewForItem(this, columns[(int)column], row);

        /// <summary>The views of the rows; a click on one of them selects its row as well.</summary>
        internal override IEnumerable<NSView> Reachable()
        {
            for (var row = 0; row < RowCount; row++)
            {
                var view = GetView(0, row, true);
                var clicked = row;
                if (view is NSControl control)
                {
                    control.Activated += (sender, e) => SelectRow(clicked, false);
                }

                foreach (var reached in view == null ? new NSView[0] : new[] { view }.Concat(view.Reachable()))
                {
                    yield return reached;
                }
            }
        }
    }

    public partial class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
    }

    public partial class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    }
}
