/*
 * Shows either a bitmap or a scrolling rich-text document inside the bordered canvas by swapping
 * the border's child between an Image and a ScrollViewer that holds a RichTextBox. Content is
 * pushed in through SetImageContent or SetDocumentContent. Each of these resizes and re-places the
 * item at random, then starts a fade-in; this item has no image cache of its own. UpdateState
 * fades in, then either holds an image for DisplayLimit ticks or first scrolls text to the bottom
 * and then holds it, stopping in heldOnDisplay. A fadingOut set from outside ends in
 * heldOnFadedOut. starting and both held states do nothing per tick, so a caller moves the item
 * on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageCaching;

namespace DisplayItems
{
    /// <summary>
    /// paused and resume are resolved in the State setter. starting, heldOnDisplay and
    /// heldOnFadedOut are waiting points.
    /// </summary>
    public enum RollingGroupWithTextItemState { starting, fadingIn, fadingOut, heldOnFadedOut, displaying, scrolling, heldOnDisplay, paused, resume, completed };

    public class RollingGroupWithTextDisplayItem : DisplayItem
    {


        private RollingGroupWithTextItemState stateValue;
        /// <summary>
        /// The state that was current when paused was entered.
        /// </summary>
        private RollingGroupWithTextItemState oldState;
        private int displayCount;
        /// <summary>
        /// The current vertical offset of the text. UpdateState advances it and fadingIn resets it.
        /// </summary>
        private double scrollPos;

        public RollingGroupWithTextItemState State
        {
            get { return stateValue; }
            set
            {
                switch (value)
                {
                    case RollingGroupWithTextItemState.starting:
                        // Hides new content by opacity alone; the border itself is left visible.
                        this.Opacity = 0;
                        break;
                    case RollingGroupWithTextItemState.fadingIn:
                        // Rewinds both the counter and the viewer, so every showing of a text
                        // starts at its top.
                        scrollPos = 0;
                        viewer.ScrollToVerticalOffset(0);
                        this.Opacity = 0;
                        break;
                    case RollingGroupWithTextItemState.displaying:
                        // Snaps opacity to the limit and restarts the hold count.
                        this.Opacity = FadeInLimit;
                        displayCount = 0;
                        break;
                    case RollingGroupWithTextItemState.completed:
                        this.Opacity = 0;
                        break;
                    case RollingGroupWithTextItemState.paused:
                        // Pausing twice keeps the original state to return to.
                        if (stateValue != RollingGroupWithTextItemState.paused)
                        {
                            oldState = stateValue;
                        }
                        break;
                    case RollingGroupWithTextItemState.resume:
                        if (stateValue == RollingGroupWithTextItemState.paused)
                        {
                            // If the item is not paused, resume itself is stored; UpdateState has
                            // no case for it.
                            value = oldState;
                        }
                        break;
                }
                stateValue = value;
            }
        }

        public override double TargetWidth
        {
            // Stores the base size. Width is this plus the random growth.
            set { screenWidth = value; recalculateSizes(); }
        }

        public override double TargetHeight
        {
            set { screenHeight = value; recalculateSizes(); }
        }

        protected override void recalculateSizes()
        {

            // Each call draws new random size, position and rotation.
            this.Width = screenWidth + ((randomXLimit * rand.NextDouble()) / 2.0);
            this.Height = screenHeight + ((randomYLimit * rand.NextDouble()) / 2.0);
            double pictureWidth = this.Width;
            double pictureHeight = this.Height;

            double halfTopRange = pictureHeight / 8.0;
            double halfLeftRange = pictureWidth / 8.0;




            double elementWidth;
            double elementHeight;

            // Reads the border's current child rather than element, because the child may have
            // been swapped for the text viewer.
            if (border.Child is Image)
            {
                Image image = border.Child as Image;

                if (image.Source == null)
                {
                    // Width and Height have already been changed above, even on this early return.
                    return;
                }

                elementWidth = image.Source.Width;
                elementHeight = image.Source.Height;
            }
            else
            {
                // Text is given the canvas's own size, so aspect equals pictureRatio and the else
                // branch below fills the whole canvas in either mode.
                elementWidth = this.Width;
                elementHeight = this.Height;
            }


            double aspect = elementWidth / elementHeight;
            double pictureRatio = pictureWidth / pictureHeight;



            double newElementWidth;
            double newElemmentHeight;

            if (PreserveAspect)
            {
                if (aspect > pictureRatio)
                {
                    // Wide and thin
                    newElementWidth = pictureWidth;
                    newElemmentHeight = newElementWidth / aspect;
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
                newElementWidth = pictureWidth;
                newElemmentHeight = pictureHeight;
            }
            // element is always the Image, so it receives these sizes even while the text viewer
            // is shown; the border sets the visible area.
            element.Width = newElementWidth;
            element.Height = newElemmentHeight;
            border.Width = newElementWidth;
            border.Height = newElemmentHeight;

            double newImageHeight = border.Height;
            double newImageWidth = border.Width;
            double randomX = (rand.NextDouble() * randomXLimit) - randomXLimit / 2;
            double randomY = (rand.NextDouble() * randomYLimit) - randomYLimit / 2;

            // Example: topPos 80, randomY 20, canvas 480 tall, border 480 tall gives 100. With
            // maxTop 600 and a 60 margin, 100 + 480 + 60 > 600, so the top becomes 600 − 540 = 60.
            double newTop = topPos + randomY + ((this.Height - border.Height) / 2);
            if ((newTop + newImageHeight + halfTopRange) > maxTop)
            {
                newTop = maxTop - (newImageHeight + halfTopRange);
            }
            else if (newTop < 0)
            {
                newTop = halfTopRange;
            }
            Canvas.SetTop(this, (newTop));

            double newLeft = leftPos + randomX + ((this.Width - border.Width) / 2);
            if ((newLeft + newImageWidth + halfLeftRange) > maxLeft)
            {
                newLeft = maxLeft - (newImageWidth + halfLeftRange);
            }
            else if (newLeft < 0)
            {
                newLeft = halfLeftRange;
            }
            Canvas.SetLeft(this, (newLeft));


            // Rotation is drawn from [-rotateLimit/2, rotateLimit/2) degrees about the item's
            // top-left corner.
            double newRotation = (rand.NextDouble() * rotateLimit) - rotateLimit / 2;
            RenderTransform = new RotateTransform(newRotation);

        }
        /// <summary>
        /// Order matters: the child must be swapped before resizing, since recalculateSizes sizes
        /// from the border's child. Entering fadingIn then rewinds the scroll position.
        /// </summary>
        public void SetDocumentContent(FlowDocument document)
        {
            textbox.Document = document;
            viewer.Content = textbox;
            border.Child = viewer;

            recalculateSizes();
            State = RollingGroupWithTextItemState.fadingIn;
        }

        public BitmapImage GetBitmapImage()
        {
            // Returns the Image's source even while text is displayed. The explicit cast throws
            // InvalidCastException if the source is some other ImageSource type.
            return (BitmapImage)image.Source;
        }

        public bool DisplayingImage()
        {
            return border.Child is Image;
        }
        
        /// <summary>
        /// Setting the Source before resizing lets the fit use this bitmap's dimensions.
        /// </summary>
        public void SetImageContent(BitmapImage newImage)
        {
            image.Source = newImage;
            border.Child = image;

            recalculateSizes();
            State = RollingGroupWithTextItemState.fadingIn;
        }

        public void SetBackgroundColor(Color background)
        {
            // Affects only the text box. The image view keeps its own look.
            textbox.Background = new SolidColorBrush(background);
        }

        public double FadeInStep = 0.02;
        public double FadeOutStep = 0.02;
        public double FadeInLimit = 1d;
        /// <summary>
        /// Offset units added per tick while scrolling.
        /// </summary>
        public double TextScrollSpeed = 2;
        /// <summary>
        /// Ticks the content is held at full opacity before the item stops in heldOnDisplay.
        /// </summary>
        public int DisplayLimit = 50;


        private double topPos;
        private double leftPos;
        private double maxTop;
        private double maxLeft;
        /// <summary>
        /// The same Image object as the base element, reused whenever image content is shown.
        /// </summary>
        private Image image;
        private ScrollViewer viewer;
        private RichTextBox textbox;

        private double screenWidth;
        private double screenHeight;
        private double randomXLimit;
        private double randomYLimit;
        private double rotateLimit;


        public RollingGroupWithTextDisplayItem(
          Image inElement,
          double inTargetWidth,
          double inTargetHeight,
          double inLeftPos, double inTopPos, double inMaxLeft, double inMaxTop,
          double inRandomXLimit, double inRrandomYLimit, double inRotateLimit,
          bool inPreserveAspect,
          Brush inShadowBrush,
          Brush inBorderBrush
          )
            : base(inElement, inTargetWidth, inTargetHeight, inPreserveAspect, inShadowBrush, inBorderBrush)
        {

            leftPos = inLeftPos;
            topPos = inTopPos;
            maxLeft = inMaxLeft;
            maxTop = inMaxTop;
            randomXLimit = inRandomXLimit;
            randomYLimit = inRrandomYLimit;
            rotateLimit = inRotateLimit;
            // Keeps the Image so that SetImageContent can put it back after text has been shown.
            image = inElement;
            viewer = new ScrollViewer();
            // The scrollbar is hidden, but the code still scrolls the viewer through
            // ScrollToVerticalOffset.
            viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden; 
            textbox = new RichTextBox();
            textbox.Background = Brushes.Gray;
            // Set after the viewer exists, and only changes opacity.
            State = RollingGroupWithTextItemState.starting;
            screenWidth = inTargetWidth;
            screenHeight = inTargetHeight;

        }


        /// <summary>
        /// Advances one tick; starting and the held states do nothing.
        /// </summary>
        public override void UpdateState()
        {
            switch (stateValue)
            {
                case RollingGroupWithTextItemState.fadingIn:
                    this.Opacity += FadeInStep;
                    if (this.Opacity >= FadeInLimit)
                    {
                        this.Opacity = FadeInLimit;
                        // Images go straight to the timed hold. Text first scrolls to its end.
                        if (border.Child is Image)
                        {
                            State = RollingGroupWithTextItemState.displaying;
                        }
                        else
                        {
                            State = RollingGroupWithTextItemState.scrolling;
                        }
                    };
                    break;
                case RollingGroupWithTextItemState.displaying:
                    displayCount += 1;
                    if (displayCount >= DisplayLimit)
                    {
                        State = RollingGroupWithTextItemState.heldOnDisplay;
                    };
                    break;
                case RollingGroupWithTextItemState.scrolling:
                    // Example: ScrollableHeight 300 at speed 2 takes 150 steps to reach 300, and
                    // the next tick switches to displaying. Text that fits in the viewer switches
                    // on the first tick.
                    if (scrollPos >= viewer.ScrollableHeight)
                    {
                        scrollPos = viewer.ScrollableHeight;
                        State = RollingGroupWithTextItemState.displaying;
                    }
                    else
                    {
                        scrollPos += TextScrollSpeed;
                        viewer.ScrollToVerticalOffset(scrollPos);
                    }
                    break;

                case RollingGroupWithTextItemState.fadingOut:
                    this.Opacity -= FadeOutStep;
                    if (this.Opacity <= 0)
                    {
                        this.Opacity = 0;
                        // Stops after fade-out instead of going to completed, waiting for new
                        // content from a caller.
                        State = RollingGroupWithTextItemState.heldOnFadedOut;
                    };
                    break;
                case RollingGroupWithTextItemState.completed:
                    // completed is only passed through: it zeroes opacity on entry and then
                    // settles in heldOnFadedOut.
                    State = RollingGroupWithTextItemState.heldOnFadedOut;
                    break;

            }

        }










        /// <summary>
        /// Shared by all instances of this class. System.Random is not thread-safe.
        /// </summary>
        static private Random rand = new Random();
    }
}
