/*
 * A radio button that switches between an unchecked and a checked image by sliding a container
 * sideways. On the first layout after the template is applied, the checked image is placed one
 * control width to the right inside a clipped area. Two storyboards are then built that move the
 * container to -ActualWidth or back to 0. Hovering over an unchecked button plays the slide toward
 * the checked position, and leaving plays it back. Checking and unchecking stop those storyboards
 * and set the offset directly.
 */
namespace ControlLibs {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public class AnimationRadioButton : RadioButton {
        public static readonly DependencyProperty UncheckedSourceProperty =
          DependencyProperty.Register("UncheckedSource",
          typeof(ImageSource),
          typeof(AnimationRadioButton),
           new PropertyMetadata(null));

        public ImageSource UncheckedSource {
            get { return (ImageSource)GetValue(UncheckedSourceProperty); }
            set { SetValue(UncheckedSourceProperty, value); }
        }

        public static readonly DependencyProperty CheckedSourceProperty =
           DependencyProperty.Register("CheckedSource",
           typeof(ImageSource),
           typeof(AnimationRadioButton),
            new PropertyMetadata(null));

        public ImageSource CheckedSource {
            get { return (ImageSource)GetValue(CheckedSourceProperty); }
            set { SetValue(CheckedSourceProperty, value); }
        }

        public static readonly DependencyProperty StretchProperty =
           DependencyProperty.Register("Stretch",
           typeof(Stretch),
           typeof(AnimationRadioButton),
            new PropertyMetadata(Stretch.Uniform));

        public Stretch Stretch {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public static readonly DependencyProperty TextMarginProperty =
           DependencyProperty.Register("TextMargin",
           typeof(Thickness),
           typeof(AnimationRadioButton),
            new PropertyMetadata(new Thickness(0.0)));

        public Thickness TextMargin {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }

        public static readonly DependencyProperty ImageMarginProperty =
           DependencyProperty.Register("ImageMargin",
           typeof(Thickness),
           typeof(AnimationRadioButton),
            new PropertyMetadata(new Thickness(2.0)));

        public Thickness ImageMargin {
            get { return (Thickness)GetValue(ImageMarginProperty); }
            set { SetValue(ImageMarginProperty, value); }
        }

        public static readonly DependencyProperty CheckedForegroundProperty =
           DependencyProperty.Register("CheckedForeground",
           typeof(Brush),
           typeof(AnimationRadioButton),
            new PropertyMetadata(new SolidColorBrush(Colors.Orange)));

        public Brush CheckedForeground {
            get { return (Brush)GetValue(CheckedForegroundProperty); }
            set { SetValue(CheckedForegroundProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register("Text",
           typeof(string),
           typeof(AnimationRadioButton),
            new PropertyMetadata(null));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static AnimationRadioButton() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimationRadioButton), new FrameworkPropertyMetadata(typeof(AnimationRadioButton)));
        }

        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate. Each is null if the template has no
        /// part of that name or of that type.
        /// </summary>
        private Image imageChecked;
        private Grid imageContainer;
        /// <summary>
        /// The container's own transform, created in code so that the checked and unchecked layouts
        /// can set X without an animation.
        /// </summary>
        private TranslateTransform translateContainer;

        /// <summary>
        /// Built once from ActualWidth on the first layout pass. Both stay null until then, so
        /// hovering before that point does nothing.
        /// </summary>
        private Storyboard sbChecked;
        private Storyboard sbUnchecked;

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            imageChecked = GetTemplateChild("imageChecked") as Image;
            imageContainer = GetTemplateChild("imageContainer") as Grid;
            if (imageContainer != null) {
                // Replacing the container's RenderTransform with a plain TranslateTransform is
                // what lets the path (UIElement.RenderTransform).(TranslateTransform.X) in
                // InitAnimation resolve.
                translateContainer = new TranslateTransform();
                imageContainer.RenderTransform = translateContainer;
            }
            // Sizes are only known after layout, so the setup waits for LayoutUpdated, and the
            // handler detaches itself after its first call.
            this.LayoutUpdated += new EventHandler(this.InnerLayoutUpdated);
        }

        protected override void OnChecked(RoutedEventArgs e) {
            base.OnChecked(e);
            ChangeCheckedLayout();
        }

        protected override void OnUnchecked(RoutedEventArgs e) {
            base.OnUnchecked(e);
            ChangeUncheckedLayout();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseEnter(e);
            // Hovering previews the checked image only on an unchecked button, because a checked
            // one already shows it.
            if (!this.IsCheckedState()) {
                StartToCheckedStateAnimation();
            }
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseLeave(e);
            // Sliding back is also skipped when checked, so the pointer leaving does not undo the
            // checked layout.
            if (!this.IsCheckedState()) {
                StartToUncheckedStateAnimation();
            }
        }

        private void InnerLayoutUpdated(object sender, EventArgs e) {
            // Removing with a new delegate works because delegates for the same method and target
            // compare equal.
            this.LayoutUpdated -= new EventHandler(InnerLayoutUpdated);
            // Clipping hides the checked image while it sits one width to the right, outside the
            // bounds.
            this.ClipToBounds = true;
            if (imageChecked != null) {
                imageChecked.RenderTransform = new TranslateTransform() {
                    X = this.ActualWidth
                };
            }
            // For a button 100 pixels wide, the checked storyboard ends at X -100, bringing the
            // checked image into view, and the unchecked storyboard returns to 0.
            sbChecked = InitAnimation(-this.ActualWidth);
            sbUnchecked = InitAnimation(0);
            // Applies the current state once the offsets exist, because OnChecked may have run
            // before ActualWidth was known.
            if (IsCheckedState()) {
                ChangeCheckedLayout();
            } else {
                ChangeUncheckedLayout();
            }
        }

        private bool IsCheckedState() {
            // An indeterminate (null) IsChecked counts as unchecked.
            if (this.IsChecked.HasValue) {
                return this.IsChecked.Value;
            }
            return false;
        }

        private Storyboard InitAnimation(double to) {
            var animation = new DoubleAnimation();
            // No From is set, so each slide starts from the current X. Leaving mid-slide reverses
            // smoothly from wherever the container is.
            animation.To = to;
            animation.Duration = TimeSpan.FromMilliseconds(400);
            animation.EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut };

            Storyboard.SetTarget(animation, imageContainer);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            return new Storyboard() { Children = { animation } };
        }

        private void ChangeCheckedLayout() {
            StopStateAnimation();
            if (this.translateContainer != null) {
                this.translateContainer.X = -this.ActualWidth;
            }
        }

        private void ChangeUncheckedLayout() {
            StopStateAnimation();
            if (this.translateContainer != null) {
                this.translateContainer.X = 0;
            }
        }

        private void StartToCheckedStateAnimation() {
            if (sbChecked != null) {
                // Calling Begin with isControllable set to true registers the storyboard on this
                // control, which the Remove(this) call in StopStateAnimation requires.
                sbChecked.Begin(this, true);
            }
        }

        private void StartToUncheckedStateAnimation() {
            if (sbUnchecked != null) {
                sbUnchecked.Begin(this, true);
            }
        }

        private void StopStateAnimation() {
            // A hover slide holds its end value, which would hide the position set directly here.
            if (sbChecked != null) {
                // Removing both storyboards releases the X values they hold. sbUnchecked is
                // created together with sbChecked, so the single null check covers both.
                sbChecked.Remove(this);
                sbUnchecked.Remove(this);
            }
        }
    }
}
