/*
 * Runs a full-screen picture wall: a grid of rolling display items on a canvas, driven by a
 * dispatcher timer, that cycles random images from an image cache and now and then swaps in
 * formatted message text from a message source. Each tick goes from OnFrame through
 * doUpdateDisplay into updateImageItems, which acts only on the single active item and picks the
 * next active item from the states of all items. Images taken from the cache are handed back when
 * an item is given new content. Keys pause, resume, toggle messages or exit, and any exception in
 * the tick or key handler closes the window after reporting to the parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Xml;
using HTMLConverter;
using MessageReader;
using ImageCaching;
using DisplayItems;
using System.Windows.Media.Effects;

namespace PictureDisplay
{
    /// <summary>
    /// Interaction logic for DisplayWindow.xaml
    /// </summary>
    public partial class DisplayWindow : Window
    {
        private DispatcherTimer frameTimer;
        /// <summary>
        /// Timer interval in seconds, so 0.02 gives about 50 frame ticks per second.
        /// </summary>
        private double updateRate = 0.02;
        private PictureWindow parent;
        private double windowWidth, windowHeight;
        public int LoadStatus = 50;  // used to communicate with loading splash screen
        /// <summary>
        /// Every grid item, in the column-by-column order the constructor builds them, so index 0
        /// is the top-left cell.
        /// </summary>
        private List<RollingGroupWithTextDisplayItem> imageItems = new List<RollingGroupWithTextDisplayItem>();
        private IGetCachedImage imageCache;
        private IMessageUpdate messageSource;
        /// <summary>
        /// The one item whose state drives each tick; updateImageItems reassigns it as items finish
        /// or are chosen to fade.
        /// </summary>
        private RollingGroupWithTextDisplayItem activeImageItem;

        /// <summary>
        /// Counts completed fades since the last message, compared against picturesPerMessage to
        /// decide when text replaces a picture.
        /// </summary>
        private int imageRollCount;
        private int picturesPerMessage=Properties.Settings.Default.PicturesPerNewsItem;
 
        /// <summary>
        /// Set by the X key so the next frame throws, which exercises the OnFrame error path.
        /// </summary>
        private bool throwException = false;

        private BitmapImage canvasBackgroundImage;

        public DisplayWindow(PictureWindow inParent, double inWindowWidth, double inWindowHeight, IGetCachedImage inImageCache, IMessageUpdate inMessageSource)
        {
            InitializeComponent();
            parent = inParent;
            windowWidth = inWindowWidth;
            windowHeight = inWindowHeight;
            imageCache = inImageCache;
            messageSource = inMessageSource;

            // create the main grid, outer border, border brush
            outerBorder = new Border();
            // The border and canvas are built in code here and assigned to the fields, then become
            // the window content.
            outerBorder.BorderThickness = new Thickness(Properties.Settings.Default.MainBorderSize);
            outerBorder.BorderBrush = new SolidColorBrush(Properties.Settings.Default.MainBorderColour);
            this.Content = outerBorder;

            // main canvas to hold pictures
            mainCanvas = new Canvas();
            mainCanvas.Width = windowWidth;
            mainCanvas.Height = windowHeight;
            mainCanvas.Background = Brushes.Gray;
            mainCanvas.Opacity = 1.0;
            outerBorder.Child = mainCanvas;

            // The canvas stays gray until the background image finishes downloading.
            SetBackgroundImage(Properties.Settings.Default.BackgroundImage);

            // fill the canvas with the image items
            imageItems.Clear();
            int rows = Properties.Settings.Default.NumberOfPictureRows;
            int cols = Properties.Settings.Default.NumberOfPictureColumns;

            // Columns are the outer loop, so items are added column by column; for example with 3
            // columns, 2 rows and a 1200 by 800 window each cell is 400 by 400, each item is 350
            // by 350, and lefts are 0, 400 and 800.
            for (int i=0; i<cols; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    Image image = new Image();

                    RollingGroupWithTextDisplayItem item = new RollingGroupWithTextDisplayItem(image, windowWidth / cols - 50, windowHeight / rows - 50, 
                        i* (windowWidth / cols), j* (windowHeight / rows), windowWidth, windowHeight, 300.0, 300.0,
                        10.0, true,Brushes.Black,Brushes.White);
                    mainCanvas.Children.Add(item);
                    Canvas.SetLeft(item, i* (windowWidth / cols));
                    Canvas.SetTop(item, j* (windowHeight / rows));

                    imageItems.Add(item);

                }
            }

            // The first item is forced into the starting state so the first tick loads an image
            // into it.
            activeImageItem = imageItems[0];
            activeImageItem.State = RollingGroupWithTextItemState.starting;
            randomFactor = (int)(this.ActualHeight * (1.0 - sizeFactor)/5.0);

            frameTimer = new System.Windows.Threading.DispatcherTimer();
            frameTimer.Tick += OnFrame;
            frameTimer.Interval = TimeSpan.FromSeconds(updateRate);
            this.KeyDown += DisplayWindowKeydown;
        }

        public void EnableDisplay()
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Cursor = Cursors.None;
            // The timer only starts here, so no frames run until the window is enabled.
            frameTimer.Start();
            Show();
        }

        public void DisableDisplay()
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Normal;
            frameTimer.Stop();
        }

        System.Windows.Media.Brush OuterBorderBrush = Brushes.Red;
        private Random rand = new Random();
        private Border outerBorder;
        private Canvas mainCanvas;
        private double sizeFactor = 0.8;
        int messageNumber = -1;
        int randomFactor;
        private Brush textBrush = Brushes.White;
        
        public Color[] TextBakgroundColors = new Color[] { Color.FromRgb(172, 15, 137), Color.FromRgb(44, 39, 137), Color.FromRgb(22, 152, 15), 
            Color.FromRgb(215, 12, 11), Color.FromRgb(196, 187, 0), Color.FromRgb(7, 107, 107), Color.FromRgb(159, 69, 70),Color.FromRgb(69, 69, 69) };

        /// <summary>
        /// Advances the active item one step and then acts on its resulting state. starting fills
        /// it with a cached image, retrying next tick if none is available. heldOnDisplay hands
        /// control to any item still starting, or else picks another shown item to fade out.
        /// heldOnFadedOut refills the faded item with a message or a new image and raises it above
        /// the other items.
        /// </summary>
        private void updateImageItems()
        { 
            if (throwException)
            {
                throw new Exception("Exception test");
            }
            activeImageItem.UpdateState();
            switch (activeImageItem.State)
            {
                // got a new image waiting, display it
                case RollingGroupWithTextItemState.starting :
                    BitmapImage image = imageCache.GetRandomImage();
                    if (image == null)
                    {
                        // No image ready yet, so the item stays in starting and the fetch is
                        // retried on the next tick.
                        return;
                    }
                    activeImageItem.SetImageContent(image);

                    break;
                case RollingGroupWithTextItemState.heldOnDisplay:
                    // Items still starting are filled first, so the grid is populated before any
                    // shown picture is replaced.
                    foreach (RollingGroupWithTextDisplayItem item in imageItems)
                    {
                        if (item.State == RollingGroupWithTextItemState.starting)
                        {

                            BitmapImage image2 = imageCache.GetRandomImage();
                            if (image2 == null)
                            {
                                return;
                            }
                            activeImageItem = item;
                            activeImageItem.SetImageContent(image2);
                            return;
                        }
                    }

                    // look for item leaving and randomly select
                    RollingGroupWithTextDisplayItem newItem = null;
                    List<RollingGroupWithTextDisplayItem> candidateList = new List<RollingGroupWithTextDisplayItem>();
                    foreach (RollingGroupWithTextDisplayItem item in imageItems)
                    {
                        if ((item != activeImageItem) && (item.State == RollingGroupWithTextItemState.heldOnDisplay))
                        {
                            candidateList.Add(item);
                        }
                    }
                    // A random pick happens only when at least two other items are held on
                    // display; with fewer, the active item stays unchanged this tick.
                    if (candidateList.Count > 1)
                    {
                        newItem = candidateList[rand.Next(candidateList.Count)];
                    }
                    if (newItem == null)
                    {
                        return;
                    }

                    activeImageItem = newItem;
                    activeImageItem.State = RollingGroupWithTextItemState.fadingOut;
                    break;
                case RollingGroupWithTextItemState.heldOnFadedOut:
                    // time counter for when to do text bodies
                    imageRollCount++;
                    // With picturesPerMessage at 5, every fifth fade-out shows a message instead
                    // of a picture, as long as messages are switched on.
                    if ((imageRollCount >= picturesPerMessage) && messagesActive)  // need to do message
                    {
                        imageRollCount = 0;
                        // messageNumber starts at -1, so the first message shown is index 0.
                        messageNumber++;
                        if (messageNumber >= messageSource.MessageItems.Count)  // end of list, load next list
                        {
                            // if no new messages to display, leave for now or play images
                            if (!messageSource.LoadMessages())
                            {
                                // No new messages, so the text slot is skipped; the counter is
                                // already reset and the item is not refilled this tick.
                                return;
                            }
                            else
                            {
                                messageNumber = 0;
                            }
                        }

                        if (messageSource.MessageItems.Count > 0)   // insert new message into active image item, return img to cache
                        {
                            // The picture being replaced goes back to the cache so it can be
                            // reused.
                            if (activeImageItem.DisplayingImage())
                            {                                
                                imageCache.ReturnImage(activeImageItem.GetBitmapImage());
                            }
                            // Each message gets a background colour chosen at random from
                            // TextBakgroundColors.
                            activeImageItem.SetBackgroundColor(TextBakgroundColors[rand.Next(TextBakgroundColors.Length)]);
                            activeImageItem.SetDocumentContent(displayMessageBody(messageSource.MessageItems[messageNumber]));
                        }
                    }
                    else         // put a new image in the active image item
                    {
                        // When the cache is empty, AddRandomImage is requested and the item stays
                        // faded until a later tick finds an image.
                        BitmapImage image2 = imageCache.GetRandomImage();
                        if (image2 == null)
                        {
                            // no cached image available, force download to keep  up with demand
                            imageCache.AddRandomImage();
                            return;
                        }
                        
                        if (activeImageItem.DisplayingImage())
                        {
                            imageCache.ReturnImage(activeImageItem.GetBitmapImage());
                            // Returning an image also requests another one, which keeps the cache
                            // filling as images cycle.
                            imageCache.AddRandomImage();

                        }
                        activeImageItem.SetImageContent(image2);
                       
                    }
                    // move active pic item to bottom of elements
                    int index = 0;
                    // find index of first image item
                    for (int i=0;i<mainCanvas.Children.Count;i++)
                    {
                        // The loop keeps overwriting index, so it ends at the position of the last
                        // display item among the canvas children.
                        if (mainCanvas.Children[i] is RollingGroupWithTextDisplayItem)
                        {
                            index = i;
                        }
                    }
                    // Removing and inserting at that index puts the active item after the other
                    // display items; for children A, B, C with A active, index is 2 and the result
                    // is B, C, A, so it is drawn over its neighbours where ZIndex is equal.
                    mainCanvas.Children.Remove(activeImageItem);
                    mainCanvas.Children.Insert(index, activeImageItem);
                    break;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("Display Window \n\n");
            builder.AppendLine("Active Image Item : " + activeImageItem.ToString());
            builder.AppendLine(imageItems.Count.ToString() + " image disply items");
            foreach (RollingGroupWithTextDisplayItem item in imageItems)
            {
                builder.AppendLine(item.ToString());
            }
            return (builder.ToString());
        }

        /// <summary>
        /// The brush is only applied in backgroundDownloadDone, so a failed or pending load leaves
        /// the current background in place.
        /// </summary>
        public void SetBackgroundImage(string url)
        {
            canvasBackgroundImage = new BitmapImage();
            canvasBackgroundImage.DownloadCompleted += backgroundDownloadDone;
            canvasBackgroundImage.BeginInit();
            canvasBackgroundImage.UriSource = new Uri(url);
            canvasBackgroundImage.EndInit();
        }

        private void backgroundDownloadDone(object sender, EventArgs e)
        {
            mainCanvas.Background = new ImageBrush(canvasBackgroundImage);
        }

        private void doUpdateDisplay()
        {
            if (paused)
            {
                return;
            }
            updateImageItems();
        }

        public Brush TextBrush
        {
            get { return textBrush; }
            set { textBrush = value; }
        }

        /// <summary>
        /// Builds the FlowDocument for a message once and caches it in item.Tag, so showing the
        /// same message again reuses it. The body is plain text, or HTML turned into XAML and
        /// parsed, depending on the DisplayMessageInHTML setting. Every body block is set to size
        /// 25 in textBrush and a size 30 title paragraph is put first. Changing TextBrush later
        /// does not restyle documents already cached.
        /// </summary>
        private FlowDocument displayMessageBody(MessageItem item)
        {
            if (item.Tag == null)
            {
                FlowDocument document;
              
                if (Properties.Settings.Default.DisplayMessageInHTML == false)
                {
                    document = new FlowDocument(new Paragraph(new Run(item.BodyString)));
                }
                else
                {
                    string xamlString = HtmlToXamlConverter.ConvertHtmlToXaml(item.BodyString, true);
                  
                    document = XamlReader.Load(new XmlTextReader(new StringReader(xamlString))) as FlowDocument;
                }
                    foreach (Block block in document.Blocks)
                    {
                        block.FontSize = 25;
                        block.Foreground = textBrush;
                    }

                    Paragraph bodyPara = new Paragraph(new Run(item.Title));
                    bodyPara.FontSize = 30;
                    bodyPara.Foreground = textBrush;
                    document.Blocks.InsertBefore(document.Blocks.FirstBlock, bodyPara);
                    item.Tag = document;
               
            }
            return item.Tag as FlowDocument;
        }

        /// <summary>
        /// Moves to the next message, wrapping to 0 at the end of the list and reloading; the
        /// scrolling item is marked completed only when new messages were loaded.
        /// </summary>
        private void onMessageScrollComplete(ScrollingItem item)
        {            
            if (messagesActive)
            {
                messageNumber++;
                if (messageNumber >= messageSource.MessageItems.Count)
                {
                    messageNumber = 0;
                    if (messageSource.LoadMessages())
                    {
                        item.State = ScrollItemState.completed;
                    }
                }
            }
        }

        private void doExitDisplay()
        {
            DisableDisplay();
            // The parent window is shown again after this window closes, returning control to it.
            Close();
            parent.Show();
        }

        private void doPauseProgram()
        {
            // While paused, OnFrame still ticks but doUpdateDisplay returns before touching any
            // item, so the display freezes in place.
            paused = true;
        }

        private void doResumeProgram()
        {
            paused = false;
        }

        private void doFlipMessageState()
        {
            // Turning messages off makes every fade-out load a new picture; turning them back on
            // continues from the current messageNumber.
            messagesActive = !messagesActive;
        }

        private bool paused = false;
        private bool messagesActive = true;

        /// <summary>
        /// Any exception from a frame stops the timer first, so the error is reported once and no
        /// more ticks run before the window closes.
        /// </summary>
        private void OnFrame(object sender, EventArgs e)
        {
            try
            {
                doUpdateDisplay();
            }
            catch (Exception ex)
            {
                frameTimer.Stop();
                parent.DoDebug(ex);
                MessageBox.Show("Exception in timer handler " + ex.ToString(), "Picture Display");
                Close();
            }
        }

        /// <summary>
        /// Escape exits to the parent, P and R pause and resume, M toggles messages, X makes the
        /// next frame throw and K throws right away so this handler's catch runs.
        /// </summary>
        private void DisplayWindowKeydown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        doExitDisplay();
                        break;
                    case Key.P:
                        doPauseProgram();
                        break;
                    case Key.R:
                        doResumeProgram();
                        break;
                    case Key.M:
                        doFlipMessageState();
                        break;
                    case Key.X:
                        throwException = true;
                        break;
                    case Key.K:
                        throw (new Exception());
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                parent.DoDebug(ex);
                MessageBox.Show("Exception in key handler " + ex.ToString(), "Picture Display");
                Close();
            }
        }
    }
}
