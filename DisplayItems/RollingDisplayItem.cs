/*
 * Shows images from an image cache one at a time, in a cycle driven by repeated UpdateState calls.
 * The cycle loads a random image, fades in, holds for a set number of ticks, fades out, then loads
 * the next. Each new image also resizes and re-places the item with random jitter: the canvas
 * grows by up to a third of the random limits, the position is offset around a base point and
 * clamped against maximum bounds, and the item gets a random rotation. The State setter applies
 * entry effects and keeps the state that was current when paused was entered, so that resume can
 * restore it. OnItemDisplayComplete is raised after every image change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageCaching;

namespace DisplayItems
{    
    /// <summary>
    /// paused and resume are only handled in the State setter. UpdateState has no case for them, so
    /// a paused item does nothing until it is resumed.
    /// </summary>
    public enum RollingItemState { fadingIn, fadingOut, displaying, paused, resume, completed };

    /// <summary>
    /// Called with the item right after a new image has been loaded and placed, just before the
    /// item starts fading in.
    /// </summary>
    public delegate void ItemDisplayComplete(RollingDisplayItem source);

    public class RollingDisplayItem : DisplayItem
    {
        /// <summary>
        /// A plain delegate field, not an event. When it is null, no one is notified.
        /// </summary>
        public ItemDisplayComplete OnItemDisplayComplete;

        private RollingItemState stateValue;
        /// <summary>
        /// The state that was current when paused was entered; resume returns to it.
        /// </summary>
        private RollingItemState oldState;
        /// <summary>
        /// Ticks spent in displaying. It is reset whenever displaying is entered.
        /// </summary>
        private int displayCount;

        public RollingItemState State
        {
            get { return stateValue; }
            // Entering fadingIn makes the item fully transparent. Entering displaying snaps
            // opacity to FadeInLimit and restarts the tick count.
            set
            {
                switch (value)
                {
                    case RollingItemState.fadingIn:
                        this.Opacity = 0;
                        break;
                    case RollingItemState.displaying:
                        this.Opacity = FadeInLimit;
                        displayCount = 0;
                        break;
                    case RollingItemState.paused:
                        // Pausing an item that is already paused keeps the first saved state, so
                        // paused is never saved as the state to return to.
                        if (stateValue !=  RollingItemState.paused)
                        {
                            oldState = stateValue;
                        }
                        break;
                    case RollingItemState.resume:
                        // If the item is not paused, it stores resume itself. UpdateState has no
                        // case for resume, so the item then stalls until State is set again.
                        if (stateValue ==  RollingItemState.paused)
                        {
                            value = oldState;                            
                        }
                        break;
                    case RollingItemState.completed:
                        break;
                }
                stateValue = value;
            }
        }

        public override double TargetWidth
        {
            // Stores the base screen size instead of Width, because recalculateSizes derives Width
            // from it plus a random extra. The inherited getter still returns that enlarged Width.
            set { screenWidth = value; recalculateSizes(); }
        }

        public override double TargetHeight
        {
            set { screenHeight = value; recalculateSizes(); }
        }

        /// <summary>
        /// Draws fresh random numbers on every call, so each call resizes, moves and rotates the
        /// item anew.
        /// </summary>
        protected override void recalculateSizes()
        {

            // The canvas grows by up to a third of the random limit. Example: screenWidth 600,
            // randomXLimit 90 and a draw of 0.5 give 600 + 45/3 = 615.
            this.Width = screenWidth + ((randomXLimit * rand.NextDouble()) / 3.0);
            this.Height = screenHeight + ((randomYLimit * rand.NextDouble()) / 3.0);
            double pictureWidth = this.Width;
            double pictureHeight = this.Height;

            // One eighth of the canvas size. It serves as the margin kept inside maxTop and
            // maxLeft, and as the fallback position when a value goes negative.
            double halfTopRange = pictureHeight / 8.0;
            double halfLeftRange = pictureWidth / 8.0;




            double elementWidth;
            double elementHeight;

            if (element is Image)
            {
                Image image = element as Image;

                if (image.Source == null)
                {
                    // Width and Height have already been changed at this point, even though no fit
                    // or placement happens.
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
            element.Width = newElementWidth;
            element.Height = newElemmentHeight;
            border.Width = newElementWidth;
            border.Height = newElemmentHeight;

            double newImageHeight = border.Height;
            double newImageWidth = border.Width;
            // Evenly spread over [-limit/2, limit/2), centred on the base position.
            double randomX = (rand.NextDouble() * randomXLimit) - randomXLimit / 2;
            double randomY = (rand.NextDouble() * randomYLimit) - randomYLimit / 2;

            // Example: topPos 100, randomY −20, canvas 500 tall, border 400 tall gives 100 − 20 +
            // 50 = 130. With maxTop 560 the check is 130 + 400 + 62.5 > 560, so the top becomes
            // 560 − 462.5 = 97.5.
            double newTop = topPos + randomY + ((this.Height - border.Height) / 2);
            if ((newTop + newImageHeight + halfTopRange) > maxTop)
            {
                newTop = maxTop - (newImageHeight + halfTopRange);
            }
            else if (newTop < 0)
            {
                // A negative top becomes the margin, not 0. This is only checked when the max
                // clamp did not apply.
                newTop = halfTopRange;
            }
            Canvas.SetTop(this,(newTop));

            double newLeft = leftPos + randomX + ((this.Width - border.Width) /2);
            if ((newLeft + newImageWidth + halfLeftRange) > maxLeft)
            {
                newLeft =  maxLeft - (newImageWidth + halfLeftRange);
            }
            else if (newLeft < 0)
            {
                newLeft = halfLeftRange;
            }
            Canvas.SetLeft(this,(newLeft));


            // Rotation is drawn from [-rotateLimit/2, rotateLimit/2) degrees. RotateTransform
            // turns the item about its top-left corner by default.
            double newRotation = (rand.NextDouble() * rotateLimit) - rotateLimit / 2;            
            RenderTransform = new RotateTransform(newRotation);

        }


        /// <summary>
        /// Opacity change per tick. At 0.01, a fade from 0 to 1 takes about 100 UpdateState calls.
        /// </summary>
        public double FadeInStep = 0.01;
        public double FadeOutStep = 0.01;
        public double FadeInLimit = 1d;
        /// <summary>
        /// Number of ticks the image is held at full opacity before it fades out.
        /// </summary>
        public int DisplayLimit = 200;


        private double topPos;
        private double leftPos;
        private double maxTop;
        private double maxLeft;
        /// <summary>
        /// Lends the images shown. Each image is handed back through ReturnImage once it has been
        /// replaced.
        /// </summary>
        private ImageCaching.IGetCachedImage imageCache;
        private BitmapImage currentImage;
        private double screenWidth;
        private double screenHeight;
        private double randomXLimit;
        private double randomYLimit;
        private double rotateLimit;

        public RollingDisplayItem(
          Image inElement,
          ImageCaching.IGetCachedImage inImageCache,
          double inTargetWidth, 
          double inTargetHeight,
          double inLeftPos, double inTopPos, double inMaxLeft, double inMaxTop, 
          double inRandomXLimit, double inRrandomYLimit, double inRotateLimit,
          bool inPreserveAspect, 
          Brush inShadowBrush,
          Brush inBorderBrush)
            : base(inElement, inTargetWidth, inTargetHeight, inPreserveAspect, inShadowBrush, inBorderBrush){
            imageCache = inImageCache;
            leftPos = inLeftPos;
            topPos = inTopPos;
            maxLeft = inMaxLeft;
            maxTop = inMaxTop;
            randomXLimit = inRandomXLimit;
            randomYLimit = inRrandomYLimit;
            rotateLimit = inRotateLimit;

            // Starting in completed means the first UpdateState call loads an image. The completed
            // setter case changes nothing, so setting it before the size fields is harmless.
            State = RollingItemState.completed;
            screenWidth = inTargetWidth;
            screenHeight = inTargetHeight;
            // Stays hidden until the first image has been loaded.
            border.Visibility = Visibility.Hidden;
          }

        /// <summary>
        /// Advances the cycle by one tick. The caller's timer sets the speed of every fade and
        /// hold.
        /// </summary>
        public override void UpdateState()
        {
            switch (stateValue)
            {
                case RollingItemState.fadingIn:
                    this.Opacity += FadeInStep;
                    // Uses >= because repeated floating-point steps may never land exactly on
                    // FadeInLimit. Entering displaying then snaps opacity to the limit.
                    if (this.Opacity >= FadeInLimit)
                    {
                        State = RollingItemState.displaying;
                    };
                    break;
                case RollingItemState.displaying:
                    displayCount += 1;
                    if (displayCount >= DisplayLimit)
                    {                        
                        State = RollingItemState.fadingOut; 
                    };
                    break;                 
                case RollingItemState.fadingOut:
                    this.Opacity -= FadeOutStep;
                    if (this.Opacity <= 0)
                    {
                        this.Opacity = 0;
                        State = RollingItemState.completed;
                    };
                    break;
                case RollingItemState.completed:
                    // When the cache gives nothing, the item stays in completed and tries again on
                    // the next tick.
                    BitmapImage newImage = imageCache.GetRandomImage();
                    if (newImage == null)
                    {
                        return;
                    }

                    // The old image is returned only once a replacement is in hand.
                    if (currentImage != null)
                    {
                        imageCache.ReturnImage(currentImage);
                    }
                    currentImage = newImage;

                    // The constructor only accepts an Image, so this cast holds for the element
                    // passed in.
                    Image imageElement = element as Image;
                    imageElement.Source = currentImage;
                    border.Visibility = Visibility.Visible;
                    // Must run after the Source is set, because sizing reads the new image's
                    // dimensions.
                    recalculateSizes();                    
                    if (OnItemDisplayComplete != null)
                    {
                        OnItemDisplayComplete(this);
                    }
                    // The fadingIn setter drops opacity to 0 before fading starts.
                    State = RollingItemState.fadingIn;

                    break;

            }

        }
        
        
        
        
        
        
        
        



        /// <summary>
        /// Shared by every instance of this class. System.Random is not thread-safe, so all calls
        /// are expected on one thread.
        /// </summary>
        static private Random rand = new Random();
    }
}
