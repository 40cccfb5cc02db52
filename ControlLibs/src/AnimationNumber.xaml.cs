/*
 * Plays a counting animation from one integer to another. A Start method builds a list of key
 * numbers between the two values and starts a DispatcherTimer. Each tick adds a new styled
 * TextBlock for the current key number to ContentPanel and runs a fade, slide and scale storyboard
 * on it. Ticks move keyNumberIndex through the list until the value equal to To is shown, which
 * stops the timer. When that last storyboard completes, the static tbCurrentValue shows To and
 * AnimationCompleted is raised. The timer, list, index and current value are shared instance
 * state, so a new Start call restarts the sequence from its own from value.
 */
namespace ControlLibs {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// 数字跳动控件
    /// </summary>
    public partial class AnimationNumber : UserControl {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
            typeof(string),
            typeof(AnimationNumber),
             new PropertyMetadata(string.Empty));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        //动画完成后事件
        public event EventHandler AnimationCompleted;

        /// <summary>
        /// Duration in milliseconds of each number's storyboard. The first and middle numbers use
        /// the whole value and the final number uses half of it. It is read on every tick, so a
        /// change takes effect from the next number.
        /// </summary>
        private int animationMilliseconds = 800;
        public int AnimationMilliseconds {
            get { return animationMilliseconds; }
            set { animationMilliseconds = value; }
        }

        /// <summary>
        /// The timer is created here and reused by every Start call; Unloaded releases it and
        /// Loaded creates it again, so the control can animate after it is reloaded.
        /// </summary>
        public AnimationNumber() {
            this.InitializeComponent();
            this.keyNumbers = new List<int>();
            this.timer = new DispatcherTimer();
            this.timer.Tick += new EventHandler(this.OnTimerTick);
            this.Loaded += new RoutedEventHandler(this.AnimationNumber_Inner_Loaded);
            this.Unloaded += new RoutedEventHandler(this.AnimationNumber_Inner_Unloaded);
        }

        /// <summary>
        /// 动画开始数字
        /// </summary>
        public int From { get; set; }

        /// <summary>
        /// 动画结束数字
        /// </summary>
        public int To { get; set; }

        /// <summary>
        /// 定时器
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// 当前数字
        /// </summary>
        private int tempValue;

        /// <summary>
        /// 关键数字
        /// </summary>
        private List<int> keyNumbers;

        /// <summary>
        /// 关键数字下标
        /// </summary>
        private int keyNumberIndex;

        /// <summary>
        /// 每隔一段时间触发一次，控制数字跳动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimerTick(object sender, EventArgs e) {
            //是否是从开始数字开始动画
            var isFromNumber = tempValue == From;
            // On the first tick the static tbCurrentValue is reset to From and hidden, so only the
            // moving TextBlocks are visible while counting.
            if (isFromNumber) {
                tbCurrentValue.Text = From.ToString();
                tbCurrentValue.Visibility = Visibility.Collapsed;
            }
            //是否是到最终数字
            var isToNumber = tempValue == To;
            // The tick that reaches To stops the timer before building its own TextBlock, so To is
            // the last number added. If from equals to, this case and the From case both hold on
            // the first tick: the From animation plays, then completion shows To and raises the
            // event.
            if (isToNumber) {
                timer.Stop();
            }

            // A new TextBlock on each tick lets the previous number keep animating while the next
            // one enters. Each one is removed by its own storyboard's Completed handler, and its
            // style is looked up in the control's own Resources.
            var tb = new TextBlock();
            //设置自定义的样式，数字更好看。
            tb.Style = Resources["TextBlockStyle"] as Style;
            tb.Text = tempValue.ToString();
            ContentPanel.Children.Add(tb);

            // Moves to the key number for the following tick, so tempValue is always the next
            // value to show, not the one on screen. Once the index passes the end of the list,
            // tempValue is left unchanged.
            keyNumberIndex++;
            if (keyNumberIndex < keyNumbers.Count) {
                tempValue = keyNumbers[keyNumberIndex];
            }

            //动画要运行的具体内容
            var sb = new Storyboard();
            // The first number fades out while moving from X 0 to -100 and growing to three times
            // its size, so it leaves the centre.
            if (isFromNumber) {
                AddOpacityAnimation(sb, tb, 1, 0, AnimationMilliseconds, 0);
                AddTranslateAnimation(sb, tb, 0, -100, AnimationMilliseconds);
                AddScaleXAnimation(sb, tb, 1, 3, AnimationMilliseconds);
                AddScaleYAnimation(sb, tb, 1, 3, AnimationMilliseconds);
            } else if (isToNumber) {
                // The final number runs at half duration. It fades in and slides from X 100 to
                // rest at 0 at normal scale, where it stays until Completed swaps it for
                // tbCurrentValue.
                AddOpacityAnimation(sb, tb, 0, 1, AnimationMilliseconds / 2, 0);
                AddTranslateAnimation(sb, tb, 100, 0, AnimationMilliseconds / 2);
                AddScaleXAnimation(sb, tb, 0.5, 1, AnimationMilliseconds / 2);
                AddScaleYAnimation(sb, tb, 0.5, 1, AnimationMilliseconds / 2);
            } else {
                // A middle number crosses the whole path: it fades in during the first half and
                // out during the second, while sliding from X 100 to -100 and scaling from 0.5 to
                // 3. With the default 800 ms, the fade in lasts 400 ms and the fade out starts at
                // 400 ms.
                AddOpacityAnimation(sb, tb, 0, 1, AnimationMilliseconds / 2, 0);
                AddOpacityAnimation(sb, tb, 1, 0, AnimationMilliseconds / 2, AnimationMilliseconds / 2);
                AddTranslateAnimation(sb, tb, 100, -100, AnimationMilliseconds);
                AddScaleXAnimation(sb, tb, 0.5, 3, AnimationMilliseconds);
                AddScaleYAnimation(sb, tb, 0.5, 3, AnimationMilliseconds);
            }

            // The handler captures this tick's tb and isToNumber. Each storyboard therefore
            // removes only its own TextBlock, and only the final one restores the static text and
            // raises the event.
            sb.Completed += (ss, ee) => {
                if (ContentPanel.Children.Contains(tb)) {
                    ContentPanel.Children.Remove(tb);
                }
                if (isToNumber) {
                    tbCurrentValue.Visibility = Visibility.Visible;
                    tbCurrentValue.Text = To.ToString();
                    if (AnimationCompleted != null) {
                        AnimationCompleted(this, new EventArgs());
                    }
                }
            };
            // Begin returns at once, and the storyboard keeps running while later ticks add more
            // numbers.
            sb.Begin();
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        public void StartInTotalMilliseconds(int from, int to, int totalMilliseconds = 1800, int keyNumberCount = 10) {
            // The total time is split into keyNumberCount + 2 intervals using integer division;
            // with the defaults, 1800 / 12 gives a tick every 150 ms.
            timer.Interval = TimeSpan.FromMilliseconds(totalMilliseconds / (keyNumberCount + 2));
            // Both Start methods reset the list, index, From, To and tempValue before starting the
            // timer. OnTimerTick needs tempValue to start equal to From so that it picks the
            // first-number animation.
            keyNumbers = GetKeyNumber(from, to, keyNumberCount);
            keyNumberIndex = 0;
            From = from;
            To = to;
            tempValue = from;
            timer.Start();
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        /// <param name="timerMilliSeconds">数字跳动的间隔时间</param>
        public void StartInTimerMilliseconds(int from, int to, int timerMilliSeconds = 300, int keyNumberCount = 10) {
            // Here the interval is given directly, so the total time grows with the number of key
            // numbers: with 10 key numbers at 300 ms, the tenth tick comes at 3000 ms.
            timer.Interval = TimeSpan.FromMilliseconds(timerMilliSeconds);
            keyNumbers = GetKeyNumber(from, to, keyNumberCount);
            keyNumberIndex = 0;
            From = from;
            To = to;
            tempValue = from;
            timer.Start();
        }

        /// <summary>
        /// 透明度动画
        /// </summary>
        /// <param name="element"></param>
        private void AddOpacityAnimation(Storyboard sb, UIElement element, double from, double to, int milliSeconds, int beginTime) {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            // BeginTime delays this animation inside the storyboard, which lets the middle-number
            // case start a fade out after its fade in.
            animation.BeginTime = TimeSpan.FromMilliseconds(beginTime);
            animation.Duration = TimeSpan.FromMilliseconds(milliSeconds);
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(animation);
        }

        /// <summary>
        /// 位移动画
        /// </summary>
        /// <param name="element"></param>
        private void AddTranslateAnimation(Storyboard sb, UIElement element, double from, double to, int milliSeconds) {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = TimeSpan.FromMilliseconds(milliSeconds);
            Storyboard.SetTarget(animation, element);
            // This path indexes into a TransformGroup. It only resolves if the TextBlock's
            // RenderTransform is a TransformGroup whose first child is a TranslateTransform, which
            // the TextBlock style has to supply.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.X)"));
            sb.Children.Add(animation);
        }

        /// <summary>
        /// 缩放动画
        /// </summary>
        /// <param name="element"></param>
        private void AddScaleXAnimation(Storyboard sb, UIElement element, double from, double to, int milliSeconds) {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = TimeSpan.FromMilliseconds(milliSeconds);
            Storyboard.SetTarget(animation, element);
            // ScaleX and ScaleY both target the second child of the TransformGroup, which must be
            // a ScaleTransform.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[1].(ScaleTransform.ScaleX)"));
            sb.Children.Add(animation);
        }

        /// <summary>
        /// 缩放动画
        /// </summary>
        /// <param name="element"></param>
        private void AddScaleYAnimation(Storyboard sb, UIElement element, double from, double to, int milliSeconds) {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = TimeSpan.FromMilliseconds(milliSeconds);
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[1].(ScaleTransform.ScaleY)"));
            sb.Children.Add(animation);
        }

        /// <summary>
        /// 获得关键数字
        /// 如果from=0，to=100，keyNumberCount=10
        /// 那么关键数字为0,11,22,33,44,55,66,77,88,100
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="keyNumberCount"></param>
        /// <returns></returns>
        private List<int> GetKeyNumber(int from, int to, int keyNumberCount) {
            var list = new List<int>();
            // Small ranges show every integer, counting down when to is less than from.
            if (Math.Abs(to - from) < keyNumberCount) {
                // For example, from 3 to 0 with 10 key numbers the list is 3, 2, 1, 0: the loop
                // stops before to, and to is then added once. Equal from and to give a single
                // entry.
                var step = to < from ? -1 : 1;
                for (var i = from; i != to; i += step) {
                    list.Add(i);
                }
                list.Add(to);
                return list;
            }
            // The step is computed with integer division before it is stored as a double, so inner
            // numbers fall on whole multiples. From 0 to 100 with 10 key numbers the step is 11,
            // giving 0, 11, 22 … 88 and then 100. Counting down from 100 to 0 gives a step of -11
            // and 100, 89, 78 …
            double jump = (to - from) / (keyNumberCount - 1);
            list.Add(from);
            // Only keyNumberCount - 2 inner values are generated, so together with from and to the
            // list has keyNumberCount entries and ends with to.
            for (var i = 1; i < keyNumberCount - 1; i++) {
                list.Add((int)Math.Floor(from + jump * i));
            }
            list.Add(to);
            return list;
        }

        /// <summary>
        /// 停止动画
        /// </summary>
        public void Stop() {
            // There is nothing to do when Unloaded has cleared the timer or when it is already
            // stopped.
            if (timer == null || !timer.IsEnabled) {
                return;
            }
            // This does not halt the timer directly. To becomes the pending tempValue, so the next
            // tick treats it as the final number: it stops the timer, shows the value in
            // tbCurrentValue and raises AnimationCompleted.
            To = tempValue;
        }

        /// <summary>
        /// 重新加载时恢复定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimationNumber_Inner_Loaded(object sender, RoutedEventArgs e) {
            // The timer is recreated only when Unloaded has cleared it, so the first Loaded keeps
            // the timer built in the constructor.
            if (this.timer == null) {
                this.timer = new DispatcherTimer();
                this.timer.Tick += new EventHandler(this.OnTimerTick);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimationNumber_Inner_Unloaded(object sender, RoutedEventArgs e) {
            // The timer is set to null so its reference is released; Loaded creates it again.
            if (this.timer != null) {
                if (timer.IsEnabled) {
                    // Stopping first means the dispatcher fires no more ticks for a control that
                    // has left the visual tree.
                    timer.Stop();
                }
                timer = null;
            }
        }
    }
}
