// Stand-in for the DLToolkit.Forms.Controls.FlowListView package (not served by NuGet): a ListView
// whose rows hold the FlowItemsSource items in columns, each built from FlowColumnTemplate, and
// a tap on an item runs FlowItemTappedCommand with that item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        /// <summary>
        /// The width the columns share, as on a phone held upright.
        /// </summary>
        const double RowWidth = 360;

        public static void Init()
        {
        }

        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
            propertyChanged: (b, o, n) => ((FlowListView)b).OnFlowItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
            propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());

        public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView), null);

        public static readonly BindableProperty FlowColumnMinWidthProperty = BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d,
            propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());

        public FlowListView()
        {
            SelectionMode = ListViewSelectionMode.None;
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
        }

        public IList FlowItemsSource
        {
            get => (IList)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public ICommand FlowItemTappedCommand
        {
            get => (ICommand)GetValue(FlowItemTappedCommandProperty);
            set => SetValue(FlowItemTappedCommandProperty, value);
        }

        public double FlowColumnMinWidth
        {
            get => (double)GetValue(FlowColumnMinWidthProperty);
            set => SetValue(FlowColumnMinWidthProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        /// <summary>
        /// The column count comes from the fixed 360 width, not from the view's measured width as
        /// in the package. With the default minimum of 50, 360 / 50 = 7.2 gives 7 columns, so 15
        /// items form rows of 7, 7 and 1. A minimum above 360 still gives 1 column.
        /// </summary>
        int ColumnCount => Math.Max(1, (int)(RowWidth / FlowColumnMinWidth));

        void OnFlowItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnItemsChanged;
            BuildRows();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildRows();

        void BuildRows()
        {
            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            ItemsSource = items.Select((item, index) => (item, index))
                .GroupBy(x => x.index / ColumnCount, x => x.item)
                .Select(row => row.ToList())
                .ToList();
        }

        internal void OnItemTapped(object item)
        {
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
            if (FlowItemTappedCommand?.CanExecute(item) == true)
                FlowItemTappedCommand.Execute(item);
        }

        class FlowRowCell : ViewCell
        {
            readonly FlowListView _owner;
            readonly Grid _grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };

            public FlowRowCell(FlowListView owner)
            {
                _owner = owner;
                View = _grid;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                _grid.Children.Clear();
                _grid.ColumnDefinitions.Clear();
                if (!(BindingContext is IList<object> row) || _owner.FlowColumnTemplate == null)
                    return;
                for (int column = 0; column < _owner.ColumnCount; column++)
                    _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                for (int column = 0; column < row.Count; column++)
                {
                    var item = row[column];
                    var view = (View)_owner.FlowColumnTemplate.CreateContent();
                    view.BindingContext = item;
                    view.GestureRecognizers.Add(new TapGestureRecognizer(v => _owner.OnItemTapped(item)));
                    _grid.Children.Add(view, column, 0);
                }
            }
        }
    }
}
