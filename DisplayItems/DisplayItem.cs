/*
 * Hosts one framework element inside a bordered, shadowed canvas and sizes that element to fit a
 * target box. The constructor wraps the element in a Border with an 8-unit edge and rounded
 * corners, makes that Border the canvas's child, adds a drop shadow and then calls
 * recalculateSizes. Setting PreserveAspect, TargetWidth or TargetHeight calls recalculateSizes
 * again. Subclasses override the sizing step and the empty UpdateState and Reset hooks; the base
 * type never calls those hooks itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DisplayItems
{    
    public class DisplayItem : Canvas
    {
        /// <summary>
        /// The wrapped content. recalculateSizes reads its natural size and then writes its Width
        /// and Height.
        /// </summary>
        protected FrameworkElement element;
        protected DropShadowBitmapEffect shadow;
        protected Border border = new Border();

        private bool preserveAspect = false;
        public bool PreserveAspect
        {
            get
            {
                return preserveAspect;
            }
            set
            {
                preserveAspect = value;
                // Re-sizes at once, so a change of mode shows without any further call.
                recalculateSizes();
            }
        }

        public Brush BorderBrush
        {
            get { return border.BorderBrush; }
            set { border.BorderBrush = value; }
        }

        public virtual double TargetWidth
        {
            get { return this.Width; }
            set { this.Width = value; recalculateSizes(); }
        }

        public virtual double TargetHeight
        {
            get { return this.Height; }
            set { this.Height = value; recalculateSizes(); }
        }

        /// <summary>
        /// Builds the element → border → canvas tree. The size and aspect values are stored before
        /// the single sizing pass at the end.
        /// </summary>
        public DisplayItem(FrameworkElement inElement, double inTargetWidth, double inTargetHeight, bool inPreserveAspect, Brush inShadowBrush, Brush inBorderBrush)
        {
            element = inElement;
            this.Width = inTargetWidth;
            this.Height = inTargetHeight;
            // Writes the field, not the property, so the virtual recalculateSizes does not run
            // here before the border is set up.
            preserveAspect = inPreserveAspect;
            border.BorderBrush = inBorderBrush;

            element.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            element.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            border.Child = element;
            border.BorderThickness = new Thickness(8);
            border.CornerRadius = new CornerRadius(4);

            this.Children.Add(border);            
            // A Transparent background, unlike a null one, lets the whole canvas take part in hit
            // testing.
            this.Background = Brushes.Transparent;

            shadow = new DropShadowBitmapEffect();
            // Only a SolidColorBrush supplies a colour. Any other brush, or null, falls back to
            // black.
            shadow.Color = (inShadowBrush as SolidColorBrush)?.Color ?? Colors.Black;
            border.BitmapEffect = shadow;

            
            // In a subclass this runs the override before the subclass constructor has set any of
            // its own fields.
            recalculateSizes();
        }

        public virtual void UpdateState() { }
        public virtual void Reset() { }

        /// <summary>
        /// Fits the element into the canvas's Width × Height. Example: a 400×200 image (aspect 2)
        /// in a 300×300 box (ratio 1) with PreserveAspect becomes 300×150. Without PreserveAspect
        /// it is stretched to 300×300.
        /// </summary>
        protected virtual void recalculateSizes()
        {
            double pictureWidth = this.Width;
            double pictureHeight = this.Height;

            double elementWidth;
            double elementHeight;

            if (element is Image)
            {
                Image image = element as Image;

                // An image with no source has no natural size, so the current sizes are left
                // unchanged.
                if (image.Source == null)
                {
                    return;
                }

                elementWidth = image.Source.Width;
                elementHeight = image.Source.Height;
            }
            else
            {
                elementWidth = element.Width;
                elementHeight = element.Height;
            }


            double aspect = elementWidth / elementHeight;
            double pictureRatio = pictureWidth / pictureHeight;



            double newElementWidth;
            double newElemmentHeight;

            if (preserveAspect)
            {
                if (aspect > pictureRatio)
                {
                    // Wide and thin
                    newElementWidth = pictureWidth;
                    newElemmentHeight =  newElementWidth / aspect;
                }
                else
                {
                    // Narrow and tall
                    newElemmentHeight = pictureHeight;
                    newElementWidth = newElemmentHeight * aspect;
                }
            }
            else
            {
                newElementWidth  = pictureWidth;
                newElemmentHeight = pictureHeight;
            }
            // The border gets the same size as the element, so the two always stay in step.
            element.Width = newElementWidth;
            element.Height = newElemmentHeight;
            border.Width = newElementWidth;
            border.Height = newElemmentHeight;
        }
    }
}
