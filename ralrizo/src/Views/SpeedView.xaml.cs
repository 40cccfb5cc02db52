/*
 * Drives a speed-test view through three panels (starting, speeding, completed) in response to
 * messenger messages. On load it resets the panels, puts the completed panel one control height
 * below its place and registers four handlers; on unload it unregisters them and re-arms Loaded,
 * so the next load repeats the whole setup. A start message shows the speeding panel and runs its
 * animation toward a random value. Part 2 of that animation begins only after both the speeding
 * panel's part-1 event and the completed message have arrived, in either order, which two flags
 * shared by the handlers record; start and reset clear them. When part 2 ends, the completed panel
 * slides up and the speeding panel is then collapsed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using GalvaTor;
using GalvaTor.Main;
using GalvaTor.Web;
using ralrizo.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace ralrizo.Views
{
    /// <summary>
    /// SpeedView.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedView : UserControl
    {
        /// <summary>
        /// Set by the completed message; read together with the part-1 flag in DoCompleted.
        /// </summary>
        bool isSpeedServiceCompleted = false;
        /// <summary>
        /// Set when the speeding panel raises its part-1 event.
        /// </summary>
        bool isSpeedingViewPart1Completed = false;
        public SpeedView()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // Detached here and attached again on unload, so each load runs the reset and
            // registration once.
            this.Loaded -= OnLoaded;

            // Runs before registration and shows the starting panel, stops any speeding animation
            // and clears both flags, so a reloaded view never keeps a finished state.
            OnSpeedServiceReset(string.Empty);

            (speedCompleted.RenderTransform as TranslateTransform).Y = this.ActualHeight;

            // Each handler is tied to a token, so only messages sent with that token reach it.
            Messenger.Default.Register<String>(this, MessengerToken.SpeedStart, OnSpeedServiceStart);
            Messenger.Default.Register<String>(this, MessengerToken.SpeedReset, OnSpeedServiceReset);
            Messenger.Default.Register<TrafficLimit>(this, MessengerToken.TrafficLimit, OnSpeedServiceTrafficLimit);
            Messenger.Default.Register<String>(this, MessengerToken.SpeedCompleted, OnSpeedServiceCompleted);
        }

        private void OnUnloaded(Object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<String>(this, MessengerToken.SpeedStart, OnSpeedServiceStart);
            Messenger.Default.Unregister<String>(this, MessengerToken.SpeedReset, OnSpeedServiceReset);
            Messenger.Default.Unregister<TrafficLimit>(this, MessengerToken.TrafficLimit, OnSpeedServiceTrafficLimit);
            Messenger.Default.Unregister<String>(this, MessengerToken.SpeedCompleted, OnSpeedServiceCompleted);
            this.Loaded += OnLoaded;
        }

        private void OnSpeedServiceStart(String obj)
        {
            isSpeedServiceCompleted = false;
            isSpeedingViewPart1Completed = false;

            // Random.Next excludes its upper bound, so the value passed here is between 50 and 69.
            speeding.Start(0, new Random().Next(50, 70), 2500, 100, 1600);
            speeding.Visibility = Visibility.Visible;
            speedStarting.Visibility = Visibility.Collapsed;
        }

        private void OnSpeedServiceReset(String obj)
        {
            speedStarting.Visibility = Visibility.Visible;
            speeding.Visibility = Visibility.Collapsed;
            speedCompleted.Visibility = Visibility.Collapsed;

            // Runs on every reset, including the first one from OnLoaded before any start.
            speeding.StopAnimation();

            isSpeedServiceCompleted = false;
            isSpeedingViewPart1Completed = false;
        }

        private void OnSpeedServiceTrafficLimit(TrafficLimit trafficLimit)
        {
        }

        private void OnSpeedServiceCompleted(String obj)
        {
            isSpeedServiceCompleted = true;
            DoCompleted();
        }

        private void JumpToProfile(String obj)
        {
        }

        private void DoCompleted()
        {
            // If the completed message comes first, only its flag is set and nothing happens; when
            // part 1 later ends, its flag is set too and part 2 starts. Start and reset clear both
            // flags, so a flag left from an earlier run cannot trigger part 2.
            if (isSpeedingViewPart1Completed && isSpeedServiceCompleted)
            {
                speeding.StartPart2();
            }
        }

        Storyboard speedCompletedViewLoadAnimation;
        /// <summary>
        /// Builds the storyboard that slides the completed view up from one control height below to
        /// its place. It is built once and reused. The height is this control's, which is laid out,
        /// since the completed view has only just been made visible.
        /// </summary>
        private void AddTranslateYAnimation()
        {
            DoubleAnimation translateAnimation = new DoubleAnimation();
            translateAnimation.From = this.ActualHeight;
            translateAnimation.To = 0;
            translateAnimation.Duration = TimeSpan.FromMilliseconds(1200);
            translateAnimation.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            Storyboard.SetTarget(translateAnimation, speedCompleted);
            // The path reads RenderTransform and then TranslateTransform.Y, so speedCompleted's
            // RenderTransform must be a TranslateTransform, as OnLoaded's cast also needs.
            Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("(0).(1)", new DependencyProperty[] { (UIElement.RenderTransformProperty), (TranslateTransform.YProperty) }));

            this.speedCompletedViewLoadAnimation = new Storyboard();
            this.speedCompletedViewLoadAnimation.Children.Add(translateAnimation);
            // Attached once when the storyboard is built, so it runs at the end of every later
            // Begin; the speeding panel stays visible under the sliding panel until the slide
            // ends.
            this.speedCompletedViewLoadAnimation.Completed += (a, b) =>
            {
                speeding.Visibility = Visibility.Collapsed;
            };
        }

        private void OnSpeedAgain(object sender, EventArgs e)
        {
        }

        private void SpeedingViewPart1Completed(object sender, EventArgs e)
        {
            isSpeedingViewPart1Completed = true;
            DoCompleted();
        }

        private void SpeedingViewPart2Completed(object sender, EventArgs e)
        {
            // Sets the speeding slider to 100 before the completed panel covers it.
            speeding.SetSliderValue(100);

            speedCompleted.Visibility = Visibility.Visible;

                // Built on first use.
                if (this.speedCompletedViewLoadAnimation == null)
                {
                    AddTranslateYAnimation();
                }

                // From was fixed when the storyboard was built, so later runs start from the
                // control height at first use.
                this.speedCompletedViewLoadAnimation.Begin();
        }
    }
}
