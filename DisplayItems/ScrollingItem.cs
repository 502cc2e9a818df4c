/*
 * Scrolls a rich-text document through a ScrollViewer in a repeating cycle: fade in, scroll to the
 * bottom, hold, fade out, wait, then either notify OnScrollComplete or start the cycle again. The
 * constructor wraps the given element in a ScrollViewer with hidden scrollbars, makes that viewer
 * the base element and removes the drop shadow. SetContent expects the wrapped element to be a
 * RichTextBox; it replaces the document, resizes and starts the fade-in. UpdateState advances one
 * tick per call, and the State setter resets opacity, scroll position and counters on entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DisplayItems
{
    /// <summary>
    /// initialising does nothing per tick. starting jumps straight to the end of the completed
    /// wait, so the next tick reports completion.
    /// </summary>
    public enum ScrollItemState { initialising, starting, fadingIn, fadingOut, displaying, scrolling, paused, resume, completed };

    /// <summary>
    /// Called once the post-fade wait has run out, instead of the item restarting on its own.
    /// </summary>
    public delegate void ScrollItemRollComplete(ScrollingItem source);

    public class ScrollingItem : DisplayItem
    {
        private ScrollItemState stateValue;
        private ScrollItemState oldState;
        private double scrollPos;
        /// <summary>
        /// Ticks held at the bottom of the text.
        /// </summary>
        private int displayCount;
        /// <summary>
        /// Ticks waited in completed before completion fires.
        /// </summary>
        private int completedCount;
        /// <summary>
        /// When set, it is invoked on every completed tick after the wait has run out, until
        /// something changes State.
        /// </summary>
        public ScrollItemRollComplete OnScrollComplete;
        private ScrollViewer viewer;

        public ScrollItemState State
        {
            get { return stateValue; }
            set
            {
                switch (value)
                {
                    case ScrollItemState.fadingIn:
                        this.Opacity = 0;
                        scrollPos = 0;
                        // Rewinds the viewer so each showing starts at the top.
                        viewer.ScrollToVerticalOffset(scrollPos);
                        break;
                    case ScrollItemState.displaying:
                        this.Opacity = FadeInLimit;
                        // Resets the counter but does not move the viewer, so the text stays at
                        // its bottom while held.
                        scrollPos = 0;
                        displayCount = 0;
                        break;
                    case ScrollItemState.completed:
                        // Restarts the wait and hides the item.
                        completedCount = 0;
                        this.Opacity = 0;
                        break;
                    case ScrollItemState.paused:
                        // Pausing twice keeps the first saved state.
                        if (stateValue != ScrollItemState.paused)
                        {
                            oldState = stateValue;
                        }
                        break;
                    case ScrollItemState.resume:
                        if (stateValue == ScrollItemState.paused)
                        {
                            // If the item is not paused, resume itself is stored and UpdateState
                            // ignores it.
                            value = oldState;
                        }
                        break;
                }
                stateValue = value;
            }
        }
        public double FadeInStep = 0.01;
        public double FadeOutStep = 0.01;
        public double FadeInLimit = 1d;
        public double TextScrollSpeed = 1;
        public int DisplayLimit = 100;
        /// <summary>
        /// Ticks to wait in completed after fading out.
        /// </summary>
        public int CompletedLimit = 100;

        /// <summary>
        /// Static because it runs as a base-constructor argument, where no instance members can be
        /// used.
        /// </summary>
        static ScrollViewer getViewer(FrameworkElement inElement)
        {
            ScrollViewer viewer = new ScrollViewer();
            viewer.BorderThickness = new Thickness(0);
            viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            viewer.Content = inElement;
            return viewer;

        }

        /// <summary>
        /// Always passes false for PreserveAspect, so text fills the whole canvas.
        /// </summary>
        public ScrollingItem(FrameworkElement inElement, double inTargetWidth, double inTargetHeight, Brush inShadowBrush, Brush inBorderBrush) : base(getViewer(inElement), inTargetWidth, inTargetHeight, false, inShadowBrush, inBorderBrush){
            // The base element is the viewer built by getViewer, so this cast holds.
            viewer = element as ScrollViewer;
            // initialising does nothing per tick; the item waits until a caller sets State or
            // calls SetContent.
            State = ScrollItemState.initialising;
            // Removes the shadow that the base constructor attached.
            border.BitmapEffect =  null;
        }

        public override void UpdateState()
        {
            switch (stateValue)
            {
                case ScrollItemState.starting:
                    // Writes the field directly, bypassing the setter's reset. The count is
                    // therefore already at the limit, and the next tick (101 ≥ 100 with the
                    // defaults) fires completion at once.
                    completedCount = CompletedLimit;
                    stateValue = ScrollItemState.completed;
                    break;
                case ScrollItemState.fadingIn:
                    this.Opacity += FadeInStep;
                    if (this.Opacity >= FadeInLimit)
                    {
                        State = ScrollItemState.scrolling;
                    };
                    break;
                case ScrollItemState.scrolling:
                    // Example: ScrollableHeight 200 at speed 1 takes 200 steps, then the item
                    // moves to displaying.
                    if (scrollPos >= viewer.ScrollableHeight)
                    {
                        scrollPos = viewer.ScrollableHeight;
                        State = ScrollItemState.displaying;
                    }
                    else 
                    {
                        scrollPos += TextScrollSpeed;
                        viewer.ScrollToVerticalOffset(scrollPos);
                    }
                    break;
                case ScrollItemState.displaying:
                    displayCount += 1;
                    if (displayCount >= DisplayLimit)
                    {
                        State = ScrollItemState.fadingOut;
                    };
                    break;
                case ScrollItemState.fadingOut:
                    this.Opacity -= FadeOutStep;
                    if (this.Opacity <= 0)
                    {
                        this.Opacity = 0;
                        State = ScrollItemState.completed;
                    };
                    break;
                case ScrollItemState.completed:
                    // Entry to completed resets the count to 0, so with CompletedLimit 100
                    // completion fires on the 100th tick.
                    completedCount += 1;

                    if (completedCount >= CompletedLimit)
                    {
                        if (OnScrollComplete != null)
                        {
                            OnScrollComplete(this);
                        }
                        else
                        {
                            // With no listener, the same content simply plays again from the top.
                            State = ScrollItemState.fadingIn;
                        }
                    }
                    break;
            }

        }


        /// <summary>
        /// Fits the viewer into the canvas without random jitter. Unless PreserveAspect is switched
        /// on later, the viewer and border take the canvas's exact size.
        /// </summary>
        protected override void recalculateSizes()
        {

            double pictureWidth = this.Width;
            double pictureHeight = this.Height;

            double elementWidth;
            double elementHeight;

            if (element is Image)
            {
                Image image = element as Image;

                if (image.Source == null)
                {
                    // An image with no source has no natural size, so the sizes are left as they
                    // are.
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
            element.Width = newElementWidth;
            element.Height = newElemmentHeight;
            border.Width = newElementWidth;
            border.Height = newElemmentHeight;
        }


        public override void Reset() 
        {
            base.Reset(); 
        }
        public void SetContent(FlowDocument document)
        {
            // The wrapped element must be a RichTextBox; otherwise box is null and the next line
            // throws.
            RichTextBox box = viewer.Content as RichTextBox;
            box.Document = document;
            viewer.Content = box;
            // Resizes before fading in, so the new document shows at the right size.
            recalculateSizes();       
            // Entering fadingIn zeroes opacity and rewinds the scroll to the top.
            State = ScrollItemState.fadingIn;
        }

    }
}
