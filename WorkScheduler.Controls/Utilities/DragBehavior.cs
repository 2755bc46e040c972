using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Controls.Primitives;

namespace WorkScheduler.Controls.Utilities
{
    /// <summary>
    /// Class that handles Drag and Drop in the ScheduleView.
    /// </summary>
    public class DragBehavior : Behavior<ItemsControl>
    {
        #region Public Events
        /// <summary>
        /// Raised when the Drag and Drop Event is started.
        /// </summary>
        public event EventHandler Dragging;

        /// <summary>
        /// Raised when the Drag and Drop is finished.
        /// </summary>
        public event EventHandler Dragged;
        #endregion

        #region Local Data
        /// <summary>
        /// Informs, if the mouse button is pressed on the control.
        /// </summary>
        private bool _isMouseDown;

        /// <summary>
        /// Informs, if the drag and drop is running.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// Informs, if the user is stretching a schedule-entry.
        /// </summary>
        private bool _isStretching;

        /// <summary>
        /// DataObject of the row, where the mouse is currently in.
        /// </summary>
        private object _data;

        /// <summary>
        /// DataCell of the row, where the mouse is currently in.
        /// </summary>
        private ScheduleItem _dataCell;

        /// <summary>
        /// Brush for showing a copy of the clicked cell.
        /// </summary>
        private Brush _dataBrush;

        /// <summary>
        /// Starting-Point of the Drag and drop.
        /// </summary>
        private Point _dragStart;

        /// <summary>
        /// Where in the dragged cell was clicked.
        /// </summary>
        private Point _relPoint;

        /// <summary>
        /// Informs if the mouse is inside the top or bottom part of the schedule entry.
        /// </summary>
        private UIHelpers.RelativeVerticalMousePosition? _stretchingPosition;

        /// <summary>
        /// Starting point of stretching.
        /// </summary>
        private DateTime _startStretchingDateTime;

        /// <summary>
        /// How far movements should be proceeded at once in the automatic scrolling.
        /// </summary>
        private const double _movementSize = 10;

        /// <summary>
        /// If counter is higher, movement is called.
        /// </summary>
        private int _moveCounter = 0;

        /// <summary>
        /// If counter is higher, movement is called.
        /// </summary>
        private const int _moveCounterMax = 1;

        /// <summary>
        /// Border size used to activate the stretching.
        /// </summary>
        private const double _borderToActivateStretching = 5.0;
        #endregion

        #region Class Overrides
        /// <summary>
        /// Processes attaching the UIElementn.
        /// </summary>
        protected override void OnAttached()
        {
            // Preview events are used for press, move and drag so this behavior sees them before
            // child elements can handle them.
            base.OnAttached();

            this.AssociatedObject.PreviewMouseLeftButtonDown += this.InitializeDrag;
            this.AssociatedObject.MouseLeftButtonUp += this.DeinitializeDrag;
            this.AssociatedObject.PreviewMouseMove += this.StartDrag;
            this.AssociatedObject.PreviewQueryContinueDrag += this.ResetDrag;

            this.AssociatedObject.PreviewDragEnter += this.InitializeAdorner;
            this.AssociatedObject.DragLeave += this.DeinitialzeAdorner;
            this.AssociatedObject.PreviewDragOver += this.UpdateAdorner;
            this.AssociatedObject.PreviewDrop += this.DropAdorner;
        }

        /// <summary>
        /// Processes detaching and removes deleted references.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.PreviewMouseLeftButtonDown -= this.InitializeDrag;
            this.AssociatedObject.MouseLeftButtonUp -= this.DeinitializeDrag;
            this.AssociatedObject.PreviewMouseMove -= this.StartDrag;
            this.AssociatedObject.PreviewQueryContinueDrag -= this.ResetDrag;

            this.AssociatedObject.PreviewDragEnter -= this.InitializeAdorner;
            this.AssociatedObject.DragLeave -= this.DeinitialzeAdorner;
            this.AssociatedObject.PreviewDragOver -= this.UpdateAdorner;
            this.AssociatedObject.PreviewDrop -= this.DropAdorner;
        }
        #endregion

        #region Public Update Methods
        /// <summary>
        /// Initializes the Dragging-Process.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        protected virtual void InitializeDrag(object sender, MouseButtonEventArgs e)
        {
            ItemsControl panel = sender as ItemsControl;
            if (panel == null)
            {
                return;
            }

            // Finds the Point in the Schedule
            Point p = e.GetPosition(panel);

            _data = UIHelpers.GetDataItemFromPointInItemsControl(panel, p);
            _dataCell = UIHelpers.GetScheduleItemFromPointInItemsControl(panel, p);
            // The brush is created before the null check; with no item under the mouse it wraps a
            // null visual and is never used.
            _dataBrush = new VisualBrush(_dataCell);

            if ((this._data != null) && (this._dataCell != null))
            {
                this._isMouseDown = true;
                this._isDragging = false;
                this._dragStart = p;
                this._relPoint = e.GetPosition(_dataCell);

                _isMouseDown = true;

                // A cursor on the item is set only by the hover logic in StartDrag at an edge, so
                // a press there starts stretching instead of a move.
                _isStretching = _dataCell.Cursor != null;

                Dragging.Raise(this);
            }
        }

        /// <summary>
        /// Finalizes the Drag action.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        protected virtual void DeinitializeDrag(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseDown == true)
            {
                _isMouseDown = false;
                _isDragging = false;
                _isStretching = false;
                (sender as ItemsControl).Cursor = null;
                _data = null;
                _dataCell = null;
                _dataBrush = null;

                Dragged.Raise(this);
            }
        }

        /// <summary>
        /// Starts the Drag and Drop Event.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        protected virtual void StartDrag(object sender, MouseEventArgs e)
        {
            ItemsControl panel = sender as ItemsControl;
            // A button released outside the control sent no release here.
            if (_isMouseDown && e.LeftButton == MouseButtonState.Released)
                DeinitializeDrag(sender, null);
            if (_isMouseDown)
            {
                Point p = e.GetPosition(panel);
                if (_isStretching)
                {
                    panel.Cursor = _dataCell.Cursor;

                    // While stretching, the mouse Y inside the day panel is mapped linearly onto
                    // its From..Till span.
                    SchedulePanel schedulePanel = UIHelpers.GetSchedulePanelFromPointInItemsControl(panel, p);
                    if (schedulePanel != null)
                    {
                        Point mousePos = e.GetPosition(schedulePanel);
                        DateTime start = SchedulePanel.GetFrom(schedulePanel);
                        DateTime end = SchedulePanel.GetTill(schedulePanel);

                        // Example: panel 08:00 to 18:00, 500 pixels high, mouse at Y 250 gives
                        // 36000 / 500 * 250 = 18000 seconds, so 13:00.
                        DateTime stretchAt = start.AddSeconds((end - start).TotalSeconds / schedulePanel.ActualHeight * mousePos.Y);

                        if (_stretchingPosition != null)
                        {
                            bool setTime = true;

                            // Automatic Scroll:
                            UIHelpers.RelativeVerticalMousePosition position = UIHelpers.GetRelativeVerticalMousePosition(panel, p);
                            // Near the top or bottom of the control the view scrolls instead of
                            // changing the time, except when it cannot scroll further.
                            if (position != UIHelpers.RelativeVerticalMousePosition.Middle)
                            {
                                setTime = false;
                                // With a maximum of 1 the view scrolls on every second move event
                                // at the edge.
                                if (_moveCounter >= _moveCounterMax)
                                {
                                    _moveCounter = 0;
                                    var viewer = UIHelpers.GetVisualDescendant<ScrollViewer>(panel);
                                    if (viewer != null
                                        && viewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                                    {
                                        // Already at the top or bottom, the time is set so the
                                        // edge can still reach the first or last visible time.
                                        if (position == UIHelpers.RelativeVerticalMousePosition.Top && viewer.VerticalOffset == 0)
                                        {
                                            setTime = true;
                                        }
                                        else if (position == UIHelpers.RelativeVerticalMousePosition.Bottom && viewer.VerticalOffset + viewer.ActualHeight >= viewer.ExtentHeight)
                                        {
                                            setTime = true;
                                        }
                                        else
                                        {
                                            double amountToMove = (position == UIHelpers.RelativeVerticalMousePosition.Top ? -1 : 1) * _movementSize;
                                            viewer.ScrollToVerticalOffset(viewer.VerticalOffset + amountToMove);
                                        }
                                    }
                                }
                                else
                                {
                                    _moveCounter++;
                                }
                            }

                            if (setTime)
                            {
                                switch (_stretchingPosition.Value)
                                {
                                    case UIHelpers.RelativeVerticalMousePosition.Top:
                                        SchedulePanel.SetFrom(_dataCell, stretchAt);
                                        break;
                                    case UIHelpers.RelativeVerticalMousePosition.Bottom:
                                        SchedulePanel.SetTill(_dataCell, stretchAt);
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only do stuff, if the user moves at least the MinimumHorizontalDragDistance or the MinimumVerticalDragDistance.
                    if ((!_isDragging) &&
                       ((Math.Abs(p.X - _dragStart.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                       (Math.Abs(p.Y - _dragStart.Y) > SystemParameters.MinimumVerticalDragDistance)))
                    {
                        _isDragging = true;

                        DragData dragData = new DragData()
                        {
                            DataCell = _dataCell,
                            DataBrush = _dataBrush,
                            RelativePoint = _relPoint,
                            RenderSize = _dataCell.RenderSize
                        };

                        DataObject dragDropData = new DataObject(typeof(DragData), dragData);
                        // DoDragDrop blocks until the drop finishes or is cancelled, so the state
                        // reset below runs after the whole operation.
                        DragDrop.DoDragDrop(panel, dragDropData, DragDropEffects.Move | DragDropEffects.Copy);

                        DeinitializeDrag(panel, null);
                    }
                }
            }
            else
            {
                // With no button pressed, hovering within 5 pixels of an item's top or bottom edge
                // marks it for stretching and remembers the original time for Escape.
                Point p = e.GetPosition(panel);
                ScheduleItem item = UIHelpers.GetScheduleItemFromPointInItemsControl(panel, p);
                if (item != null)
                {
                    Point inItem = e.GetPosition(item);
                    if (inItem.Y < _borderToActivateStretching)
                    {
                        item.Cursor = Cursors.SizeNS;
                        _stretchingPosition = UIHelpers.RelativeVerticalMousePosition.Top;

                        _startStretchingDateTime = SchedulePanel.GetFrom(item);
                    }
                    else if (_borderToActivateStretching > item.ActualHeight - inItem.Y)
                    {
                        item.Cursor = Cursors.SizeNS;
                        _stretchingPosition = UIHelpers.RelativeVerticalMousePosition.Bottom;

                        _startStretchingDateTime = SchedulePanel.GetTill(item);
                    }
                    else
                    {
                        item.Cursor = null;
                        _stretchingPosition = null;
                    }
                }
            }
        }

        /// <summary>
        /// Initiales the resetting of the Drag and Drop Event.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        protected virtual void ResetDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Escape cancels the drag and restores the time saved when the edge was first hovered.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                _isDragging = false;
                e.Handled = true;

                if (_stretchingPosition != null)
                {
                    switch (_stretchingPosition.Value)
                    {
                        case UIHelpers.RelativeVerticalMousePosition.Top:
                            SchedulePanel.SetFrom(_dataCell, _startStretchingDateTime);
                            break;
                        case UIHelpers.RelativeVerticalMousePosition.Bottom:
                            SchedulePanel.SetTill(_dataCell, _startStretchingDateTime);
                            break;
                    }
                }

                _stretchingPosition = null;
                // Ends the drag as a release does: the stored item is dropped and Dragged raised.
                DeinitializeDrag(sender, null);
            }
        }
        #endregion

        #region Local DragData-Class
        /// <summary>
        /// Stores information about the item that is being dragged.
        /// </summary>
        private class DragData
        {
            /// <summary>
            /// Gets or sets Visual element that is being dragged.
            /// </summary>
            public ScheduleItem DataCell
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets Brush for displaying the element being dragged.
            /// </summary>
            public Brush DataBrush
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets Relative point where mouse is clicked.
            /// </summary>
            public Point RelativePoint
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets Size of the element.
            /// </summary>
            public Size RenderSize
            {
                get;
                set;
            }
        }
        #endregion

        #region Local DragAdorner
        /// <summary>
        /// Drag DragAdorner object.
        /// </summary>
        private DragAdorner _dragAdorner;

        /// <summary>
        /// Acutal position of the mouse.
        /// </summary>
        private Point actMousePosition;

        /// <summary>
        /// Initializes the Dragadorner when the Drag-Event is enteret into the control.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        public void InitializeAdorner(object sender, DragEventArgs e)
        {
            // Only drags started by this behavior carry DragData; other drag sources are ignored.
            if (!e.Data.GetDataPresent(typeof(DragData)))
            {
                return;
            }

            DragData dragData = e.Data.GetData(typeof(DragData)) as DragData;
            ItemsControl panel = sender as ItemsControl;
            Point initialPositionOfControl = e.GetPosition(panel);
            Point offset = dragData.RelativePoint;

            // A new adorner is created on each entry; any earlier one is removed first so only one
            // exists.
            if (_dragAdorner != null)
            {
                _dragAdorner.Destroy();
                _dragAdorner = null;
            }

            // Create our Adorner and set the initial position.
            _dragAdorner = new DragAdorner(panel, dragData.RenderSize, dragData.DataBrush);

            _dragAdorner.Opacity = 0.75;

            // Subtracting the click point inside the item keeps the preview under the mouse as it
            // was grabbed.
            _dragAdorner.UpdatePosition(
                    initialPositionOfControl.X - offset.X,
                    initialPositionOfControl.Y - offset.Y);

            AdornerLayer.GetAdornerLayer(panel).Add(_dragAdorner);
            actMousePosition = e.GetPosition(panel);
            e.Handled = true;
        }

        /// <summary>
        /// Upadtes the position of the dragged adorner.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        public void UpdateAdorner(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DragData)))
            {
                DragData dragData = e.Data.GetData(typeof(DragData)) as DragData;
                ItemsControl panel = sender as ItemsControl;
                Point actualPosition = e.GetPosition(panel);
                Point initialPositionOfControl = dragData.RelativePoint;

                _dragAdorner.UpdatePosition(
                        actualPosition.X - initialPositionOfControl.X,
                        actualPosition.Y - initialPositionOfControl.Y);

                // Scrolling here happens on every DragOver event, with no counter as in
                // stretching.
                UIHelpers.RelativeVerticalMousePosition position = UIHelpers.GetRelativeVerticalMousePosition(panel, actualPosition);
                if (position != UIHelpers.RelativeVerticalMousePosition.Middle)
                {
                    var viewer = UIHelpers.GetVisualDescendant<ScrollViewer>(panel);
                    if (viewer != null
                        && viewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    {
                        e.Effects = DragDropEffects.Scroll;
                        double amountToMove = (position == UIHelpers.RelativeVerticalMousePosition.Top ? -1 : 1) * _movementSize;
                        viewer.ScrollToVerticalOffset(viewer.VerticalOffset + amountToMove);
                    }
                }
                else
                {
                    // Holding Ctrl copies, otherwise the item is moved, matching the effects
                    // allowed in DoDragDrop.
                    e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
                        ? DragDropEffects.Copy
                        : DragDropEffects.Move;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Deinitializes the Drag-Adorner when it is leaving the control.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        public void DeinitialzeAdorner(object sender, DragEventArgs e)
        {
            if (_dragAdorner != null)
            {
                // The adorner is only hidden here; it is removed when a later drag enters the
                // control.
                _dragAdorner.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Drops the Adorner when Drag and Drop-Operation is completed.
        /// </summary>
        /// <param name="sender">ItemsControl as sender.</param>
        /// <param name="e">Event Argument.</param>
        public void DropAdorner(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DragData)))
            {
                DragData dragData = e.Data.GetData(typeof(DragData)) as DragData;

                var item = dragData.DataCell;
                var offset = dragData.RelativePoint;

                e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
                    ? DragDropEffects.Copy
                    : DragDropEffects.Move;

                ItemsControl panel = sender as ItemsControl;
                Point currentPosition = e.GetPosition(panel);
                // The click offset is subtracted so the time is taken from the item's top edge,
                // not from the mouse.
                currentPosition.Y -= offset.Y;
                SchedulePanel schedulePanel = UIHelpers.GetSchedulePanelFromPointInItemsControl(panel, currentPosition);

                if (schedulePanel != null)
                {
                    var mouseInSchedulPanel = e.GetPosition(schedulePanel);

                    DateTime startPos = SchedulePanel.GetFrom(schedulePanel);
                    DateTime endPos = SchedulePanel.GetTill(schedulePanel);

                    // Same linear mapping as stretching, applied to the item's new top edge.
                    var dateStart = startPos.AddSeconds((endPos - startPos).TotalSeconds / schedulePanel.ActualHeight * (mouseInSchedulPanel.Y - offset.Y));

                    // The item keeps its duration; only its start moves.
                    TimeSpan dateDifference = SchedulePanel.GetTill(item) - SchedulePanel.GetFrom(item);

                    if (e.Effects == DragDropEffects.Move)
                    {
                        SchedulePanel.SetFromTill(item, dateStart, dateStart.Add(dateDifference));
                    }
                    else
                    {
                        // A copy is a new time item holding the same data item, passed to the
                        // scheduler to add.
                        Scheduler scheduler = panel as Scheduler;
                        if (scheduler != null)
                        {
                            ScheduleTimeItem newItem = new ScheduleTimeItem
                            {
                                Content = panel.ItemContainerGenerator.ItemFromContainer(item)
                            };
                            SchedulePanel.SetFromTill(newItem, dateStart, dateStart.Add(dateDifference));

                            scheduler.RaiseAddScheduleItem(newItem);
                        }
                    }
                }

                DeinitialzeAdorner(panel, e);
            }
        }
        #endregion
    }
}
