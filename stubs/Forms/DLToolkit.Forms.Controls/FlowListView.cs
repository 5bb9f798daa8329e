// Stand-in for DLToolkit.Forms.Controls' FlowListView (DLToolkit.Forms.Controls.FlowListView), not served by
// any registry: a ListView whose rows each hold as many items of FlowItemsSource as columns of at least
// FlowColumnMinWidth fit across it, each item shown with FlowColumnTemplate. Tapping an item raises
// FlowItemTapped with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        private IEnumerable flowItemsSource;
        private double flowColumnMinWidth;
        private DataTemplate flowColumnTemplate;
        private int columnCount = 1;

        public FlowListView()
        {
            SelectionMode = ListViewSelectionMode.None;
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
        }

        /// <summary>
        /// Nothing to register on this host: the rows are plain ViewCells.
        /// </summary>
        public static void Init()
        {
        }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        /// <summary>
        /// A plain property here, as are FlowColumnMinWidth and FlowColumnTemplate, where the
        /// library declares bindable properties; a XAML binding cannot target them, so their values
        /// must be set in code.
        /// </summary>
        public IEnumerable FlowItemsSource
        {
            get => flowItemsSource;
            set
            {
                if (flowItemsSource is INotifyCollectionChanged oldCollection)
                    oldCollection.CollectionChanged -= FlowItemsSource_CollectionChanged;
                flowItemsSource = value;
                if (flowItemsSource is INotifyCollectionChanged newCollection)
                    newCollection.CollectionChanged += FlowItemsSource_CollectionChanged;
                BuildRows();
            }
        }

        public double FlowColumnMinWidth
        {
            get => flowColumnMinWidth;
            set
            {
                flowColumnMinWidth = value;
                UpdateColumnCount();
            }
        }

        public DataTemplate FlowColumnTemplate
        {
            get => flowColumnTemplate;
            set
            {
                flowColumnTemplate = value;
                BuildRows();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateColumnCount();
        }

        private void FlowItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildRows();
        }

        /// <summary>
        /// As many columns as fit across the list at the minimum width; one until the list has a
        /// width.
        /// </summary>
        private void UpdateColumnCount()
        {
            // Only FlowColumnMinWidth sets the count; the library's FlowColumnCount, which fixes
            // the count directly, has no counterpart in this stub.
            int count = 1;
            if (Width > 0 && flowColumnMinWidth > 0)
                count = Math.Max(1, (int)Math.Floor(Width / flowColumnMinWidth));
            if (count != columnCount)
            {
                columnCount = count;
                BuildRows();
            }
        }

        private void BuildRows()
        {
            var rows = new List<FlowRow>();
            if (flowItemsSource != null)
            {
                List<object> items = flowItemsSource.Cast<object>().ToList();
                for (int start = 0; start < items.Count; start += columnCount)
                    rows.Add(new FlowRow(start, items.Skip(start).Take(columnCount).ToList(), columnCount));
            }
            ItemsSource = rows;
        }

        private View CreateItemView(object item)
        {
            DataTemplate template = flowColumnTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            object content = template?.CreateContent();
            View view = content is ViewCell cell ? cell.View : content as View;
            if (view == null)
                view = new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }

        private void OnItemTapped(FlowRow row, int column)
        {
            // Only the event is raised; the library's FlowListView also records the item in
            // FlowLastTappedItem and runs FlowItemTappedCommand on a tap.
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, row.Items[column], row.FirstIndex + column));
        }

        /// <summary>
        /// One row of the list: the items from FirstIndex on that share it.
        /// </summary>
        private class FlowRow
        {
            public FlowRow(int firstIndex, List<object> items, int columnCount)
            {
                FirstIndex = firstIndex;
                Items = items;
                ColumnCount = columnCount;
            }

            public int FirstIndex { get; }

            public List<object> Items { get; }

            public int ColumnCount { get; }
        }

        private class FlowRowCell : ViewCell
        {
            private readonly FlowListView owner;

            public FlowRowCell(FlowListView owner)
            {
                this.owner = owner;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var row = BindingContext as FlowRow;
                if (row == null)
                {
                    View = null;
                    return;
                }

                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                for (int i = 0; i < row.ColumnCount; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                for (int i = 0; i < row.Items.Count; i++)
                {
                    int column = i;
                    View itemView = owner.CreateItemView(row.Items[i]);
                    itemView.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => owner.OnItemTapped(row, column)),
                        CommandParameter = row.Items[i]
                    });
                    grid.Children.Add(itemView, column, 0);
                }
                View = grid;
            }
        }
    }
}
