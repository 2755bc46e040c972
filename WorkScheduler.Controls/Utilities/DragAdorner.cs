/*
 * Draws a brush-filled rectangle of a given size in an element's adorner layer and shifts it by an
 * offset, to show a dragged item. UpdatePosition stores the offset and asks the layer to refresh.
 * The layer then calls GetDesiredTransform, which applies the offset after the base transform.
 * Destroy resets the offset and detaches the adorner from its layer.
 */
namespace WorkScheduler.Controls.Utilities
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// This class displays a visual representation of the item being dragged during a drag-and-drop operation.  
    /// </summary>
    public class DragAdorner : Adorner
    {
        private UIElement _contentPresenter;
        private double _leftOffset;
        private double _topOffset;

        public DragAdorner(UIElement adornedElement, Size size, Brush brush) : base(adornedElement)
        {
            Rectangle r = new Rectangle();
            r.Fill = brush;
            r.Width = size.Width;
            r.Height = size.Height;
            // The preview ignores hit testing, so hover and drop checks see the element beneath
            // it.
            r.IsHitTestVisible = false;

            _contentPresenter = r;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _contentPresenter.Measure(constraint);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            // Only one child exists, so the index is not checked.
            return _contentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Applied after the base transform, so left and top shift the rectangle from the
            // adorned element's origin.
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }

        protected void UpdateLocation()
        {
            AdornerLayer parent = this.Parent as AdornerLayer;
            if (null != parent)
            {
                // Makes the layer query GetDesiredTransform again, so the new offset takes effect.
                parent.Update(AdornedElement);
            }
        }

        public void UpdatePosition(double left, double top)
        {
            _leftOffset = left;
            _topOffset = top;
            UpdateLocation();
        }

        public void Destroy()
        {
            this.UpdatePosition(0D, 0D);

            AdornerLayer parent = this.Parent as AdornerLayer;
            if (null != parent)
            {
                // If the adorner was never added, Parent is null and nothing is removed.
                parent.Remove(this);
            }
        }
    }


}
