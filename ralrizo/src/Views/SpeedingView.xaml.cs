/*
 * Animates a two-part readout: a slider, a number text and a background colour storyboard move
 * from From to Pause in part 1, then from Pause to To in part 2. Start stores the run's parameters
 * in an AnimationItem and begins part 1, and the caller later calls StartPart2 to continue. The
 * colour storyboard's key times span both parts, and it is frozen after part 1's duration until
 * StartPart2 resumes it. The shared item's CurrentPart tells the completion handlers which part
 * ended, so they raise Part1Completed or Part2Completed and set the slider to that part's end
 * value.
 */
namespace ralrizo.Views
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// SpeedingView.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedingView : UserControl
    {
        /// <summary>
        /// Its first two children are colour key-frame animations whose key times are rewritten on
        /// every run.
        /// </summary>
        private Storyboard backgroundColorAnimation;
        /// <summary>
        /// Its first child is a DoubleAnimation that is retargeted for each part.
        /// </summary>
        private Storyboard slideValueChangedAnimation;
        /// <summary>
        /// Created by Start and cleared by StopAnimation; the delayed pause compares it by
        /// reference to ignore a stale run.
        /// </summary>
        private AnimationItem animationItem; //绑定动画数据

        public SpeedingView()
        {
            InitializeComponent();
            this.backgroundColorAnimation = this.Resources["backgroundColorAnimation"] as Storyboard;
            this.slideValueChangedAnimation = this.Resources["slideValueChangedAnimation"] as Storyboard;
            // Subscribed only once, so this handler runs after both parts and tells them apart by
            // CurrentPart.
            this.slideValueChangedAnimation.Completed += this.OnSlideValueChangedCompleted;
        }

        public event EventHandler Part1Completed;

        public event EventHandler Part2Completed;

        /// <summary>
        /// Sets the text and the slider together with no animation; Start uses it to show the
        /// starting value.
        /// </summary>
        public void SetSliderValue(int value)
        {
            this.animationNumber.Text = value.ToString();
            this.imageSlider.Value = value;
        }

        /// <summary>
        /// Must be called before StartPart2, which reads the item created here; both durations are
        /// in milliseconds.
        /// </summary>
        public void Start(int from, int pause, int milliSecondsPart1, int to, int milliSecondsPart2)
        {
            this.animationItem = new AnimationItem();
            this.animationItem.From = from;
            this.animationItem.Pause = pause;
            this.animationItem.Part1Milliseconds = milliSecondsPart1;
            this.animationItem.To = to;
            this.animationItem.Part2Milliseconds = milliSecondsPart2;
            this.animationItem.CurrentPart = 0;

            this.SetSliderValue(from);

            this.StartPart1();
        }

        private void StartPart1()
        {
            ColorAnimationUsingKeyFrames colorAnimation1 = this.backgroundColorAnimation.Children[0] as ColorAnimationUsingKeyFrames;
            for (int i = 0; i < colorAnimation1.KeyFrames.Count; i++)
            {
                // Spreads the frames evenly over both parts: with 2000 ms and 3000 ms, frames 0, 1
                // and 2 fall at 0, 2500 and 5000 ms.
                colorAnimation1.KeyFrames[i].KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds((this.animationItem.Part1Milliseconds + this.animationItem.Part2Milliseconds) * 1.0 * i / 2.0));
            }
            ColorAnimationUsingKeyFrames colorAnimation2 = this.backgroundColorAnimation.Children[1] as ColorAnimationUsingKeyFrames;
            for (int i = 0; i < colorAnimation2.KeyFrames.Count; i++)
            {
                colorAnimation2.KeyFrames[i].KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds((this.animationItem.Part1Milliseconds + this.animationItem.Part2Milliseconds) * 1.0 * i / 2.0));
            }

            this.backgroundColorAnimation.Begin();

            DoubleAnimation doubleAnimation = this.slideValueChangedAnimation.Children[0] as DoubleAnimation;

            doubleAnimation.From = this.animationItem.From;
            doubleAnimation.To = this.animationItem.Pause;
            doubleAnimation.EasingFunction = new QuinticEase
            {
                EasingMode = EasingMode.EaseInOut
            };
            doubleAnimation.Duration = TimeSpan.FromMilliseconds(this.animationItem.Part1Milliseconds);

            this.slideValueChangedAnimation.Begin();

            // The last argument is 5 or 6, because Random.Next excludes its upper bound.
            this.animationNumber.StartInTotalMilliseconds(
                this.animationItem.From,
                this.animationItem.Pause,
                this.animationItem.Part1Milliseconds,
                new Random().Next(5, 7));

            // This is set after the storyboard begins, so its later Completed handler sees part 1
            // and sets the slider to Pause.
            this.animationItem.CurrentPart = 1;

            // After part 1's duration the background colour is frozen until StartPart2 resumes it.
            // The sleep runs off the UI thread, and Pause is marshalled back to the dispatcher; it
            // is skipped when this run was stopped, restarted or has reached part 2 meanwhile.
            AnimationItem item = this.animationItem;
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(item.Part1Milliseconds));
                this.Dispatcher.BeginInvoke((Action)delegate ()
                {
                    if (this.animationItem == item && item.CurrentPart == 1)
                    {
                        this.backgroundColorAnimation.Pause();
                    }
                });
            });
        }

        public void StartPart2()
        {
            // Continues the colour storyboard from the point where the delayed Pause froze it.
            this.backgroundColorAnimation.Resume();

            DoubleAnimation doubleAnimation = this.slideValueChangedAnimation.Children[0] as DoubleAnimation;
            doubleAnimation.From = this.animationItem.Pause;
            doubleAnimation.To = this.animationItem.To;
            doubleAnimation.EasingFunction = new QuinticEase
            {
                EasingMode = EasingMode.EaseIn
            };
            doubleAnimation.Duration = TimeSpan.FromMilliseconds(this.animationItem.Part2Milliseconds);

            this.slideValueChangedAnimation.Begin();

            // The last argument here is 3 or 4.
            this.animationNumber.StartInTotalMilliseconds(
                    this.animationItem.Pause,
                    this.animationItem.To,
                    this.animationItem.Part2Milliseconds,
                    new Random().Next(3, 5));

            // Completion handlers that run after this line treat the run as part 2 and use To.
            this.animationItem.CurrentPart = 2;
        }

        public void StopAnimation()
        {
            this.backgroundColorAnimation.Stop();
            this.slideValueChangedAnimation.Stop();
            this.animationNumber.Stop();
            // With the item cleared, OnAnimationCompleted ignores any later completions and the
            // pending pause in StartPart1 is skipped.
            this.animationItem = null;
        }

        /// <summary>
        /// Raises the event for the part recorded in CurrentPart; it returns without doing anything
        /// after StopAnimation or when CurrentPart is still 0.
        /// </summary>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            if (this.animationItem == null)
            {
                return;
            }
            if (this.animationItem.CurrentPart == 1)
            {
                this.Part1Completed(this, new EventArgs());
            }
            else if (this.animationItem.CurrentPart == 2)
            {
                this.Part2Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Writes the part's end value to the slider: Pause when CurrentPart is 1, and To in every
        /// other case.
        /// </summary>
        private void OnSlideValueChangedCompleted(object ss, EventArgs ee)
        {
            if (this.animationItem.CurrentPart == 1)
            {
                this.imageSlider.Value = this.animationItem.Pause;
            }
            else
            {
                this.imageSlider.Value = this.animationItem.To;
            }
        }

        /// <summary>
        /// Holds one run's parameters plus its progress: CurrentPart is 0 before part 1 begins, 1
        /// during part 1 and 2 during part 2.
        /// </summary>
        private class AnimationItem
        {
            public int From { get; set; }

            public int Pause { get; set; }

            public int Part1Milliseconds { get; set; }

            public int To { get; set; }

            public int Part2Milliseconds { get; set; }

            public int CurrentPart { get; set; }
        }
    }
}
