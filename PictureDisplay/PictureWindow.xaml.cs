/*
 * Drives the settings and start-up window: it shows the stored settings in its controls, validates
 * and saves them, and then builds the picture display in stages. A DispatcherTimer ticks every 0.2
 * seconds, and each tick calls doUpdateStatus. That method runs at most one stage per tick, in the
 * order Flickr images, then the RSS feed, then the display window, chosen by the private state
 * value. The state setter keeps the status label, progress bar and timer in step with each stage.
 * The Start button or the QuickStart setting begins the sequence. A failing stage writes a debug
 * file, reports it and goes through doCancel, which saves the settings and shuts the application
 * down.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace PictureDisplay
{
    /// <summary>
    /// Interaction logic for PictureWindow.xaml
    /// </summary>
    public partial class PictureWindow : Window
    {
        /// <summary>
        /// Start-up stages. initialising is the default value of stateValue, so it holds until
        /// Start or QuickStart moves it on. busy marks a stage that is still running.
        /// </summary>
        private enum PictureWindowState
        {
            initialising,
            loadingFlickr,
            loadingRSS,
            buildingWindow,
            active,
            hidden,
            busy
        }

        private PictureWindowState stateValue;
        /// <summary>
        /// Setting the state also updates the status text and the progress bar or timer.
        /// initialising and busy match no case and only store the value. loadingFlickr turns the
        /// timer on so ticks drive the stages, while hidden clears the progress bar to 0 and stops
        /// the timer.
        /// </summary>
        private PictureWindowState state
        {
            get
            {
                return stateValue;
            }
            set
            {
                switch (value)
                {
                    case PictureWindowState.loadingFlickr:
                        statusMessage = "Loading Flickr Images";
                        frameTimer.IsEnabled = true;
                        break;
                    case PictureWindowState.loadingRSS:
                        statusMessage = "Loading RSS feeds";
                        break;
                    case PictureWindowState.buildingWindow:
                        statusMessage = "Building Window";
                        break;
                    case PictureWindowState.active:
                        statusMessage = "";
                        frameTimer.IsEnabled = false;
                        break;
                    case PictureWindowState.hidden:
                        statusMessage = "";
                        progress = 0;
                        frameTimer.IsEnabled = false;
                        break;
                }
                stateValue = value;
            }
        }

        private string statusMessageValue;
        /// <summary>
        /// Keeps the stored text and the progressLabel control in step, so every status change
        /// shows at once.
        /// </summary>
        private string statusMessage
        {
            get
            {
                return statusMessageValue;
            }
            set
            {
                statusMessageValue = value;
                progressLabel.Content = value;
            }
        }

        private int progessValue;

        /// <summary>
        /// Mirrors the value into the ProgressBar control. Start-up sets it to 15, 50, 70 and then
        /// 100 as the stages complete.
        /// </summary>
        private int progress
        {
            get
            {
                return progessValue;
            }
            set
            {
                progessValue = value;
                ProgressBar.Value = value;
            }
        }

        /// <summary>
        /// Seconds between timer ticks; 0.2 gives five ticks a second.
        /// </summary>
        private double updateRate = 0.2;
        private DispatcherTimer frameTimer;

        /// <summary>
        /// Loads the settings into the controls, wires the three buttons and starts the timer
        /// already enabled. The first tick, about 0.2 seconds later, therefore lets doUpdateStatus
        /// check QuickStart while the state is still initialising.
        /// </summary>
        public PictureWindow()
        {
            // Build the form
            InitializeComponent();

            // there home-brew code beyond this point

            // build the start window

            InitializeComponent();

            // load the settings into the controls

            loadSettings();

            // wire up the buttons that can be cliked

            cancelButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(onCancel));
            startButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(onStart));
            helpButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(onHelp));


            // start a timer way to spin the Flickr image processing and update the progress bar.
            frameTimer = new DispatcherTimer();
            frameTimer.Tick += new EventHandler(OnFrame);
            frameTimer.Interval = TimeSpan.FromSeconds(updateRate);
            frameTimer.IsEnabled = true;
        }

        /// <summary>
        /// These four are filled in by the start-up stages in turn and written out by DoDebug; each
        /// stays null until its stage has run.
        /// </summary>
        DisplayWindow mainDisplay;

        FlickrFetcher.FlickrImageFinder flickrImages;
        ImageCaching.ImageCache imageCache;

        MessageReader.Messages messageStore;

        /// <summary>
        /// Fills each control from Settings.Default, turning the integer settings into text;
        /// saveSettings copies them back the other way.
        /// </summary>
        private void loadSettings()
        {
            // copy the settings values to the controls
            FlickrUsernameTextBox.Text = PictureDisplay.Properties.Settings.Default.FlickrUser;
            FlickrTagTextBox.Text = PictureDisplay.Properties.Settings.Default.FlickrTags;
            RSSURLTextBox.Text = PictureDisplay.Properties.Settings.Default.RssFeed;
            BackgroundURLTextBox.Text = PictureDisplay.Properties.Settings.Default.BackgroundImage;
            PicturesAccrossTextBox.Text = PictureDisplay.Properties.Settings.Default.NumberOfPictureColumns.ToString();
            PicturesDownTextBox.Text = PictureDisplay.Properties.Settings.Default.NumberOfPictureRows.ToString();
            NewsItemFreqTextBox.Text = PictureDisplay.Properties.Settings.Default.PicturesPerNewsItem.ToString();
            HTMLSelectCheckBox.IsChecked = PictureDisplay.Properties.Settings.Default.DisplayMessageInHTML;
            QuickStartCheckBox.IsChecked = PictureDisplay.Properties.Settings.Default.QuickStart;
        }

        /// <summary>
        /// Parses valueString and checks that it lies in the inclusive range low to high. On any
        /// failure it appends one line naming itemName to error and returns false without touching
        /// result. For example, "7" for picture columns with range 1 to 6 gives "Error in picture
        /// columns value above maximum 6".
        /// </summary>
        private bool validateSetting(string itemName, string valueString, ref int result, StringBuilder error, int low, int high)
        {
            int value;

            try
            {
                // int.Parse throws on null, non-numeric or out-of-range text, and the catch turns
                // all of these into the same "not a valid number" line.
                value = int.Parse(valueString);
            }
            catch
            {
                error.Append("Error in ");
                error.Append(itemName);
                error.AppendLine(" not a valid number");
                return false;
            }

            if (value < low)
            {
                error.Append("Error in ");
                error.Append(itemName);
                error.Append(" value below minium ");
                error.AppendLine(low.ToString());
                return false;
            }

            if (value > high)
            {
                error.Append("Error in ");
                error.Append(itemName);
                error.Append(" value above maximum ");
                error.AppendLine(high.ToString());
                return false;
            }

            // value passed all the tests

            result = value;

            return true;
        }

        /// <summary>
        /// Copies the control values into Settings.Default, validates the three integer fields and
        /// calls Save only when none of them failed. When any fail, it shows all the collected
        /// errors in one message box and returns false. The four text settings and any integers
        /// that passed are assigned in memory before that check, so they change even on a false
        /// return.
        /// </summary>
        private bool saveSettings()
        {
            // Copy the values from controls into settings
            PictureDisplay.Properties.Settings.Default.FlickrUser = FlickrUsernameTextBox.Text;
            PictureDisplay.Properties.Settings.Default.FlickrTags = FlickrTagTextBox.Text;
            PictureDisplay.Properties.Settings.Default.RssFeed = RSSURLTextBox.Text;
            PictureDisplay.Properties.Settings.Default.BackgroundImage = BackgroundURLTextBox.Text;

            StringBuilder validationErrors = new StringBuilder();


            // validate the integer values - place them into the settings if they are correct
            //                             - report the problem if they are not.

            int test = 0;
            // test is reused across the three checks. Each assignment is guarded by its own
            // validateSetting result, so a value left over from an earlier check is never stored.
            if (validateSetting("picture columns", PicturesAccrossTextBox.Text, ref test, validationErrors, 1, 6))
            {
                PictureDisplay.Properties.Settings.Default.NumberOfPictureColumns = test;
            }

            if (validateSetting("picture rows", PicturesDownTextBox.Text, ref test, validationErrors, 1, 4))
            {
                PictureDisplay.Properties.Settings.Default.NumberOfPictureRows = test;
            }

            if (validateSetting("pictures per news item", NewsItemFreqTextBox.Text, ref test, validationErrors, 1, 20))
            {
                PictureDisplay.Properties.Settings.Default.PicturesPerNewsItem = test;
            }

            if (validationErrors.Length > 0)
            {
                MessageBox.Show(validationErrors.ToString(), "Property Setting");
                return false;
            }

            // IsChecked is a nullable bool, and .Value needs each check box to be checked or
            // unchecked rather than indeterminate.
            PictureDisplay.Properties.Settings.Default.DisplayMessageInHTML = HTMLSelectCheckBox.IsChecked.Value;
            PictureDisplay.Properties.Settings.Default.QuickStart = QuickStartCheckBox.IsChecked.Value;

            // save the settings
            PictureDisplay.Properties.Settings.Default.Save();

            return true;
        }

        /// <summary>
        /// First stage: creates the Flickr finder and fetches images for the saved user and tags.
        /// It then builds the image cache and preloads InitialImageLoadSize random images into it.
        /// If the fetch returns false, it shows the finder's RecentError text and cancels; an
        /// exception goes to DoDebug.
        /// </summary>
        private bool loadFlickrImages()
        {
            try
            {
                // These are risky. Run them in a try block
                Thread.Sleep(1000);

                flickrImages = new FlickrFetcher.FlickrImageFinder();

                if (!flickrImages.FetchImages(PictureDisplay.Properties.Settings.Default.FlickrUser,
                                              PictureDisplay.Properties.Settings.Default.FlickrTags))
                {
                    MessageBox.Show("Flickr Exception : " + flickrImages.RecentError(), "Picture Display");
                    doCancel();
                    return false;
                }
                // The cache is sized by ImageCacheSize and is given the finder object.
                imageCache = new ImageCaching.ImageCache(PictureDisplay.Properties.Settings.Default.ImageCacheSize, flickrImages);

                for (int i = 0; i < PictureDisplay.Properties.Settings.Default.InitialImageLoadSize; i++)
                {
                    imageCache.AddRandomImage();
                }
                return true;
            }
            catch (Exception e)
            {
                // If writing the debug file itself throws, both exceptions are shown. In either
                // case the finally block still reports the debug file name and calls doCancel.
                try
                {
                    DoDebug(e);
                }
                catch (Exception debugException)
                {
                    MessageBox.Show("Flickr failure : " + e.ToString() + " " + debugException.ToString());
                }
                finally
                {
                    MessageBox.Show("Program failed. Debug in : " + PictureDisplay.Properties.Settings.Default.DebugFileName);
                    doCancel();
                }
            }
            return false;
        }

        /// <summary>
        /// Second stage: builds the message store from the saved RSS feed address. Any exception it
        /// raises is handled the same way as in loadFlickrImages.
        /// </summary>
        private bool loadRSSMessages()
        {
            try
            {
                messageStore = new MessageReader.Messages(PictureDisplay.Properties.Settings.Default.RssFeed);
                return true;
            }
            catch (Exception e)
            {
                try
                {
                    DoDebug(e);
                }
                catch (Exception debugException)
                {
                    MessageBox.Show("RSS feed failure : " + e.ToString() + " " + debugException.ToString());
                }
                finally
                {
                    MessageBox.Show("Program failed. Debug in : " + PictureDisplay.Properties.Settings.Default.DebugFileName);
                    doCancel();
                }
            }
            return false;
        }
        private bool buildWindow()
        {
            // This function creates the main display window and gives it the items it needs
            try
            {
                // Uses the primary screen's width and height and needs imageCache and messageStore
                // from the two earlier stages.
                mainDisplay = new DisplayWindow(this, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight, imageCache, messageStore);
                mainDisplay.EnableDisplay();
                return true;
            }
            catch (Exception e)
            {
                // If DoDebug throws here, the catch returns false straight away. Otherwise the
                // debug file name is reported and doCancel runs before the false return below.
                try
                {
                    DoDebug(e);
                }
                catch (Exception debugException)
                {
                    MessageBox.Show("Serious failure : " + e.ToString() + " " + debugException.ToString());
                    doCancel();
                    return false;
                }
                MessageBox.Show("Program failed. Debug in : " + PictureDisplay.Properties.Settings.Default.DebugFileName);
                doCancel();
            }
            return false;
        }

        /// <summary>
        /// Advances start-up by at most one stage per timer tick. Each stage sets busy before it
        /// runs, so any tick handled while it is still running, such as while a message box is
        /// open, matches no case. If a stage fails, the state stays busy and later ticks do
        /// nothing. On success it sets the next state and progress for the following tick. After
        /// the window is built, this window hides itself and enters hidden, which stops the timer.
        /// </summary>
        private void doUpdateStatus()
        {
            // While the state is initialising, QuickStart calls doStartDisplay on each tick.
            // Without QuickStart, ticks do nothing until the Start button is pressed.
            if (state == PictureWindowState.initialising)
            {
                if (PictureDisplay.Properties.Settings.Default.QuickStart)
                {
                    // run the program after only a very short delay

                    doStartDisplay();
                    return;
                }
            }
            switch (state)
            {
                case PictureWindowState.loadingFlickr:

                    // Load the images
                    state = PictureWindowState.busy;
                    // A false result means the stage has already reported the error and gone
                    // through doCancel, so nothing more is done here.
                    if (!loadFlickrImages())
                    {
                        return;
                    }
                    state = PictureWindowState.loadingRSS;
                    progress = 50;
                    break;
                case PictureWindowState.loadingRSS:
                    state = PictureWindowState.busy;
                    if (!loadRSSMessages())
                    {
                        return;
                    }
                    state = PictureWindowState.buildingWindow;
                    progress = 70;
                    break;
                case PictureWindowState.buildingWindow:
                    state = PictureWindowState.busy;
                    if (!buildWindow())
                    {
                        return;
                    }
                    progress = 100;
                    Hide();
                    state = PictureWindowState.hidden;
                    break;
            }
        }

        /// <summary>
        /// Begins the sequence only if the settings validate and save. It then sets the first
        /// progress step and the loadingFlickr state, whose setter enables the timer; the next tick
        /// does the loading.
        /// </summary>
        private void doStartDisplay()
        {
            // Called by the start button on the control window and QuickStart
            if (!saveSettings())
            {
                // cancel if unable to set parameters
                return;
            }

            progress = 15;

            state = PictureWindowState.loadingFlickr;
            return;
        }

        /// <summary>
        /// Passes the help page address to Process.Start, which opens it with the system's default
        /// handler.
        /// </summary>
        private void doHelp()
        {
            System.Diagnostics.Process.Start("http://www.picture-display.example/magic-message-system-help/");
        }

        /// <summary>
        /// Overwrites the file named by DebugFileName with the current date and time, the
        /// exception's message, stack trace and inner exception, and the text form of the four
        /// stage objects. Any object still null writes an empty line. Exceptions from file writing
        /// reach the caller, which catches them separately.
        /// </summary>
        public void DoDebug(Exception e)
        {
            // write debug files
            TextWriter debugStream = new StreamWriter(PictureDisplay.Properties.Settings.Default.DebugFileName);
            debugStream.WriteLine("Debug produced : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "\n\n");
            debugStream.WriteLine(e.Message);
            debugStream.WriteLine(e.StackTrace);
            debugStream.WriteLine(e.InnerException);
            debugStream.WriteLine(mainDisplay);
            debugStream.WriteLine(imageCache);
            debugStream.WriteLine(flickrImages);
            debugStream.WriteLine(messageStore);
            debugStream.Close();
        }

        /// <summary>
        /// Saves the settings before exiting. If validation fails, the user sees the errors and
        /// then chooses whether to exit; answering No returns without shutting down and leaves the
        /// state as it was.
        /// </summary>
        private void doCancel()
        {
            // Called by cancel button on the control window, the :Q key on the display window
            // or the window close box
            if (!saveSettings())
            {
                if (MessageBox.Show("Exit anyway?", "Invalid options", MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
            }

            Application.Current.Shutdown();
        }

        private void onHelp(object sender, RoutedEventArgs args)
        {
            doHelp();
        }

        private void onCancel(object sender, RoutedEventArgs args)
        {
            doCancel();
        }

        private void onStart(object sender, RoutedEventArgs args)
        {
            doStartDisplay();
        }

        /// <summary>
        /// DispatcherTimer raises this on the UI thread, so every start-up stage runs on that
        /// thread and blocks it while it works.
        /// </summary>
        private void OnFrame(object sender, EventArgs e)
        {
            // This is called to update the progress messages
            doUpdateStatus();
        }
    }
}
