/*
 * Chart is an ItemsControl that lays its items out in a ChartPanel and shows two scales taken from
 * its template: a value scale with five numeric labels from 0 to ScaleMax, and an item scale with
 * one text label per item. When a container is prepared, it is bound to its data item, its label
 * goes into _scaleData, and the running maximum of item values is pushed into ScaleMax. Coercion
 * rounds ScaleMax up so the five labels fall on equal whole steps. ResetScales runs when the
 * template is applied and when Orientation changes, and decides which template part shows values
 * and which shows item labels. The items panel binds Orientation and ScaleMax back to the Chart,
 * so the panel and the scales always use the same values.
 */
namespace WorkScheduler.Controls.OwnChartControls {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using WorkScheduler.Controls.OwnChartControls.Primitives;

    /// <summary>
    /// Chart
    /// </summary>
    [TemplatePart(Name = PartVerticalScale, Type = typeof(ChartValueScale))]
    [TemplatePart(Name = PartHorizontalScale, Type = typeof(ChartValueScale))]
    public class Chart : ItemsControl {
        #region Static fields
        /// <summary>
        /// Template part names; OnApplyTemplate looks both up with FindName, and scales are only
        /// built when both are found.
        /// </summary>
        private const string PartVerticalScale = "PART_VERTICALSCALE";
        private const string PartHorizontalScale = "PART_HORIZONTALSCALE";
        /// <summary>
        /// Wrapping shared by the five value labels created below.
        /// </summary>
        private const TextWrapping _textWrapping = TextWrapping.Wrap;
        /// <summary>
        /// Remove and Replace never lower this value; only a Reset sets it back to zero, so the
        /// next prepared containers rebuild the maximum from scratch.
        /// </summary>
        private double _maxValue; // Val value scale in Chart 
        private ChartValueScale _verticalScale;
        private ChartValueScale _horizontalScale;
        #endregion

        #region Dependency properties
        /// <summary>
        /// For this path and SelectedValuePath and SelectedTextPath, a non-empty value names the
        /// data-item property that PrepareContainerForItemOverride binds. An empty value binds to
        /// the item's property with the same name as the ChartItem property.
        /// </summary>
        public static readonly DependencyProperty SelectedValueFieldPathProperty = DependencyProperty.Register("SelectedValueFieldPath", typeof(string), typeof(Chart), new FrameworkPropertyMetadata(""));
        
        public static readonly DependencyProperty SelectedValueFieldValuePathProperty = DependencyProperty.Register("SelectedValueFieldValuePath",typeof(string),typeof(Chart),new FrameworkPropertyMetadata(string.Empty));
        
        public static readonly DependencyProperty SelectedValueFieldTextPathProperty = DependencyProperty.Register("SelectedValueFieldTextPath", typeof(string), typeof(Chart), new FrameworkPropertyMetadata(string.Empty));
        
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(Chart), new FrameworkPropertyMetadata(""));
        
        public static readonly DependencyProperty SelectedTextPathProperty = DependencyProperty.Register("SelectedTextPath", typeof(string), typeof(Chart), new FrameworkPropertyMetadata(""));
        
        /// <summary>
        /// Shared with ChartPanel so the panel's binding can follow it. A change rebuilds both
        /// scales through OrientationChanged, and AffectsRender requests a redraw.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = ChartPanel.OrientationProperty.AddOwner(typeof(Chart), new FrameworkPropertyMetadata(OrientationChanged)
        {
                AffectsRender = true
        });
        
        /// <summary>
        /// Defaults to 0. Every assigned value first passes through ScaleMaxCoerce, and then
        /// ScaleMaxChanged rewrites the value labels.
        /// </summary>
        public static readonly DependencyProperty ScaleMaxProperty = ChartPanel.ScaleMaxProperty.AddOwner(typeof(Chart), new FrameworkPropertyMetadata(0.0, ScaleMaxChanged, ScaleMaxCoerce));
        
        /// <summary>
        /// A change re-renders the existing item containers through ShowTypeChanged; the scales are
        /// not rebuilt.
        /// </summary>
        public static readonly DependencyProperty ShowTypeProperty = DependencyProperty.Register("ShowType", typeof(ShowType), typeof(Chart), new FrameworkPropertyMetadata(ShowType.Value, ShowTypeChanged));
        public static readonly DependencyProperty FieldsProperty= DependencyProperty.Register("Fields", typeof(List<ChartField>),typeof(Chart) );
        #endregion

        #region Members

        /// <summary>
        /// Maps each prepared container to its item-scale label, so OnItemsChanged can find the
        /// label to take out and ResetScales can re-add every label after the scales swap.
        /// </summary>
        private Dictionary<DependencyObject, TextBlock> _scaleData = new Dictionary<DependencyObject, TextBlock>();
        /// <summary>
        /// Five labels mark four equal intervals. ScaleValueCount is derived from this length, so
        /// changing the count also changes the rounding in ScaleMaxCoerce and the label spacing.
        /// </summary>
        private TextBlock[] _scaleValues = new TextBlock[] {
            new TextBlock {TextWrapping = _textWrapping},
            new TextBlock {TextWrapping = _textWrapping},
            new TextBlock {TextWrapping = _textWrapping},
            new TextBlock {TextWrapping = _textWrapping},
            new TextBlock {TextWrapping = _textWrapping} };
        #endregion

        #region Methods
        #region Bindable methods
        /// <summary>
        /// FieldsProperty registers no default value, so each Chart creates its own list here.
        /// </summary>
        public Chart () {
            this.Fields = new List<ChartField>();
        }

        public string SelectedValueFieldPath {
            get { return (string)GetValue(SelectedValueFieldPathProperty); }
            set { SetValue(SelectedValueFieldPathProperty, value); }
        }

        public string SelectedValueFieldValuePath {
            get { return (string)GetValue(SelectedValueFieldValuePathProperty); }
            set { SetValue(SelectedValueFieldValuePathProperty, value); }
        }

        public string SelectedValueFieldTextPath {
            get { return (string)GetValue(SelectedValueFieldTextPathProperty); }
            set { SetValue(SelectedValueFieldTextPathProperty, value); }
        }

        public string SelectedValuePath {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        public string SelectedTextPath {
            get { return (string)GetValue(SelectedTextPathProperty); }
            set { SetValue(SelectedTextPathProperty, value); }
        }

        #region Orientation

        public static void OrientationChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Chart).ResetScales();
        }

        public Orientation Orientation {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        #endregion

        #region Scale proeprty
        public static void ScaleMaxChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var chart = d as Chart;
            if (chart != null)
                chart.SetValueScaleValues();
        }

        /// <summary>
        /// Rounds the value up to the next multiple of ScaleValueCount, so that ScaleMax /
        /// ScaleValueCount gives whole label steps; a value that is not a double keeps the current
        /// ScaleMax.
        /// </summary>
        public static object ScaleMaxCoerce (DependencyObject d, object baseValue) {
            if (!(d is Chart))
                return 0.0;
            var chart = d as Chart;
            if (!(baseValue is double))
                return chart.ScaleMax;
            var val = (double)baseValue;
            // Example with ScaleValueCount 4: a value of 10 gives k = 2, so 10 + 2 = 12, and the
            // labels become 0, 3, 6, 9, 12. Because % keeps the sign of the dividend, a negative
            // value gives k ≤ 0 and is returned unchanged.
            var k = val % chart.ScaleValueCount;

            if (k > 0)
                val += (chart.ScaleValueCount - k);
            return val;
        }

        public double ScaleMax {
            get { return (double)GetValue(ScaleMaxProperty); }
            set { SetValue(ScaleMaxProperty, value); }
        }
        #endregion

        #region ShowTypeProperty
        /// <summary>
        /// Invalidates the container of each item in ItemsSource. Items without a generated
        /// container yield null and are skipped by ?.; without an ItemsSource, nothing happens.
        /// </summary>
        static void ShowTypeChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Chart)?.ItemsSource?.Cast<object>().Select(item => (d as Chart).ItemContainerGenerator.ContainerFromItem(item)).Cast<ChartItem>().ToList().ForEach(cont => cont?.InvalidateVisual());
        }

        public ShowType ShowType {
            get { return (ShowType)GetValue(ShowTypeProperty); }
            set { SetValue(ShowTypeProperty, value); }
        }

        public List<ChartField> Fields {
            get { return (List<ChartField>)GetValue(FieldsProperty); }
            set { SetValue(FieldsProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// The template scale that currently holds the item labels. It stays null until ResetScales
        /// has found both parts, so labels prepared before that wait in _scaleData.
        /// </summary>
        private ChartValueScale ItemScale {
            get;
            set;
        }

        static Chart () {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));

            // Builds the default items panel: a ChartPanel whose Orientation and ScaleMax are
            // bound to the nearest ancestor Chart.
            var itemsPanelTemplate = new FrameworkElementFactory(typeof(ChartPanel));
            Binding binder;
            binder = new System.Windows.Data.Binding { Path = new PropertyPath(OrientationProperty), RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Chart) }, NotifyOnTargetUpdated = true };
            itemsPanelTemplate.SetBinding(ChartPanel.OrientationProperty, binder);
            binder = new Binding { Path = new PropertyPath(ScaleMaxProperty), RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Chart) }, NotifyOnTargetUpdated = true };
            itemsPanelTemplate.SetBinding(ChartPanel.ScaleMaxProperty, binder);
            var temp = new ItemsPanelTemplate(itemsPanelTemplate);
            // Sealing makes the template immutable, so one instance can serve as the shared
            // default in the ItemsPanel metadata for every Chart.
            temp.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(temp));
        }

        #endregion
        #region Override methods

        /// <summary>
        /// Labels run from 0 in steps of ScaleMax / ScaleValueCount. Example: ScaleMax 6 is coerced
        /// to 8, which gives 0, 2, 4, 6, 8.
        /// </summary>
        private void SetValueScaleValues () {

            var val = ScaleMax / ScaleValueCount;
            var scaleValue = 0.0;
            foreach (var tb in this._scaleValues) {
                // The "0" format rounds to a whole number; the same text is used as the tooltip.
                tb.Text = scaleValue.ToString("0");
                tb.ToolTip = tb.Text;
                scaleValue += val;
            }
        }

        /// <summary>
        /// One less than the number of labels, because the labels mark interval boundaries: five
        /// labels give 4 intervals.
        /// </summary>
        private int ScaleValueCount => this._scaleValues.Length - 1;


        /// <summary>
        /// Clear scales and fill values, This for Orientation changed, also on template applied
        /// </summary>
        private void ResetScales () {
            // Both template parts are needed, because the value scale and the item scale switch
            // between them.
            if (_verticalScale == null || _horizontalScale == null)
                return;


            this.SetValueScaleValues();
            ChartValueScale item1;
            IEnumerable<TextBlock> collection;

            // Horizontal puts values on the horizontal scale in ascending order and item labels on
            // the vertical scale; vertical does the opposite.
            if (this.Orientation == Orientation.Horizontal) {
                collection = this._scaleValues;
                item1 = _horizontalScale;
                ItemScale = _verticalScale;
            } else {
                // Reversed so that, on the vertical scale, the largest value comes first.
                collection = this._scaleValues.Reverse();
                item1 = _verticalScale;
                ItemScale = _horizontalScale;
            }
            // Both scales are cleared before anything is added, because the same TextBlocks move
            // between the two panels and a WPF element may have only one parent at a time.
            item1.Children.Clear();
            item1.OrientationText = OrientationText.AtStroke;

            ItemScale.Children.Clear();
            ItemScale.OrientationText = OrientationText.BetweenStroke;

            foreach (var item in collection) {
                item1.Children.Add(item);
            }
            // Every item label known so far is re-added, including labels prepared while ItemScale
            // was still null.
            foreach (var item in this._scaleData) {
                ItemScale.Children.Add(item.Value);
            }
        }

        public override void OnApplyTemplate () {
            base.OnApplyTemplate();
            // FindName returns null for a missing part; ResetScales then returns early.
            this._verticalScale = (ChartValueScale)Template.FindName(PartVerticalScale, this);
            this._horizontalScale = (ChartValueScale)Template.FindName(PartHorizontalScale, this);
            this.ResetScales();
        }

        protected override void ClearContainerForItemOverride (DependencyObject element, object item) {
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// ChartItem objects in the items list are shown directly; any other item gets the new
        /// ChartItem created by GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride (object item) {
            return (item is ChartItem);
        }

        protected override DependencyObject GetContainerForItemOverride () {
            return new ChartItem();
        }

        protected override void PrepareContainerForItemOverride (DependencyObject element, object item) {
            base.PrepareContainerForItemOverride(element, item);
            if (!(item is ChartItem)) { // The item itself is ChartItem, it no need, in other case no
                // Three two-way bindings, each with the data item as its source, keep the
                // container's ValueField, Value and Text in step with the item.
                var binder = new Binding { Mode = BindingMode.TwoWay, Path = string.IsNullOrEmpty(SelectedValueFieldPath) ? new PropertyPath(ChartItem.ValueFieldProperty) : new PropertyPath(SelectedValueFieldPath), NotifyOnTargetUpdated = true};
                binder.Source = item;
                BindingOperations.SetBinding(element, ChartItem.ValueFieldProperty, binder);
                binder = new Binding { Mode = BindingMode.TwoWay, Path = string.IsNullOrEmpty(this.SelectedValuePath) ? new PropertyPath(ChartItem.ValueProperty) : new PropertyPath(this.SelectedValuePath), NotifyOnTargetUpdated = true};
                binder.Source = item;
                BindingOperations.SetBinding(element, ChartItem.ValueProperty, binder);
                binder = new Binding { Mode = BindingMode.TwoWay, Path = string.IsNullOrEmpty(this.SelectedTextPath) ? new PropertyPath(ChartItem.TextProperty) : new PropertyPath(this.SelectedTextPath), NotifyOnTargetUpdated = true };
                binder.Source = item;
                BindingOperations.SetBinding(element, ChartItem.TextProperty, binder);
            }
            var itemElement = element as ChartItem;

            // The label copies the container's Text at this moment and is not bound to it.
            // Dictionary.Add throws if the same container is added again while it still has an
            // entry.
            _scaleData.Add(element, new TextBlock { Text = itemElement.Text, ToolTip = itemElement.Text});
            // When ItemScale is still null, the label is only stored, and ResetScales adds it
            // later.
            if (ItemScale != null)
                ItemScale.Children.Add(_scaleData[element]);

            // Assigning ScaleMax triggers coercion; for example, a new maximum of 7 becomes 8 and
            // relabels the value scale.
            _maxValue = Math.Max(itemElement.Value, this._maxValue);
            ScaleMax = _maxValue;
            // Gives the container a reference back to this Chart.
            itemElement.ParentPanel = this;
        }

        protected override void OnItemsChanged (NotifyCollectionChangedEventArgs e) {
            base.OnItemsChanged(e);
            switch (e.Action) {
                // Adds need no work here, because PrepareContainerForItemOverride registers each
                // new container.
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // Each removed or replaced item's label leaves the item scale and the index.
                    foreach (var item in e.OldItems) {
                        var tb = ItemContainerGenerator.ContainerFromItem(item);
                        ItemScale.Children.Remove(_scaleData[tb]);
                        _scaleData.Remove(tb);
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // ScaleMax itself keeps its value until the next container is prepared and
                    // assigns a new maximum.
                    _maxValue = 0;
                    foreach (var item in this._scaleData) {
                        ItemScale.Children.Remove(item.Value);
                    }
                    _scaleData.Clear();
                    break;
            }

        }
        #endregion
    }
}
