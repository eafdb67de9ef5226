/*
 * Runs the start page: it loads its layout from embedded XAML, wires a hover underline and a click
 * on the play button, and plays an intro that fades two logos and a white cover. The intro is
 * driven by an empty Storyboard whose Completed handler advances introFrame by one and restarts it
 * until 200, so each completion acts as one frame. Clicking play asks the shared state manager to
 * switch to state 1.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PelvoMex;


namespace LineRiderSL
{
    public class Screen_StartPage : PelvoMex.Screen
    {
        Storyboard sb;

        FrameworkElement PlayButton = null;
        FrameworkElement PlayButtonUnderline = null;

        Image logo = null;
        Image dalneroLogo = null;

        Canvas whiteOut = null;

        /// <summary>
        /// From -40 the logo opacity formula stays below zero for 40 frames, and the fade-in starts
        /// at frame 0.
        /// </summary>
        double introFrame = -40;

        public Screen_StartPage()
        {
            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("linerider.Silverlight.Main.LineRiderSL.Assets.StartPage.xaml"));
            root = InitializeFromXaml(sr.ReadToEnd());
            sr.Close();

            PlayButton = (FrameworkElement)root.FindName("PlayButton");
            PlayButtonUnderline = (FrameworkElement)root.FindName("PlayButtonUnderline");

            PlayButton.Cursor = Cursors.Hand;
            PlayButton.MouseEnter += new MouseEventHandler(PlayButton_MouseEnter);
            PlayButton.MouseLeave += new MouseEventHandler(PlayButton_MouseLeave);
            PlayButton.MouseLeftButtonDown += new MouseButtonEventHandler(PlayButton_MouseLeftButtonDown);

            // The underline starts hidden and is shown only while the pointer is over the button.
            PlayButtonUnderline.Visibility = Visibility.Collapsed;

            logo = root.FindName("logo") as Image;
            dalneroLogo = root.FindName("dalneroLogo") as Image;
            whiteOut = root.FindName("whiteOut") as Canvas;

            sb = new Storyboard();
            sb.Completed += new EventHandler(sb_Completed);
            Resources.Add("sb", sb);
            sb.Begin();
        }

        /// <summary>
        /// introFrame counts frames from -40 up to 200. The logo fades in until 33, the second logo fades
        /// in from 60 to 110, both fade out from about 100, and whiteOut fades from 150.
        /// </summary>
        void sb_Completed(object sender, EventArgs e)
        {
            if (introFrame < 33)
            { logo.Opacity = (introFrame * 3 / 100); }
            if (introFrame > 60 && introFrame < 110)
            { dalneroLogo.Opacity = 2.0 * ((introFrame - 60) / 100); }
            if (introFrame > 100 && introFrame < 160)
            {
                // From frame 101 the logo loses 0.02 per frame from the 0.96 it was left at, which
                // reaches about zero near frame 149.
                logo.Opacity -= 0.02;
                if (introFrame > 110)
                { dalneroLogo.Opacity -= 0.02; }
            }
            if (introFrame > 150)
                whiteOut.Opacity -= 0.02;
            introFrame++;

            // Restarting the storyboard schedules the next frame; at 200 the loop stops and the
            // cover is collapsed out of the layout.
            if (introFrame < 200)
            { sb.Begin(); }
            else
            {
                whiteOut.Visibility = Visibility.Collapsed;
            }
        }

        void PlayButton_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            GameInfo.Get().stateManager.SwitchStates(1);
        }

        void PlayButton_MouseLeave(object sender, EventArgs e)
        {
            PlayButtonUnderline.Visibility = Visibility.Collapsed;
        }

        void PlayButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayButtonUnderline.Visibility = Visibility.Visible;
        }

    }
}
