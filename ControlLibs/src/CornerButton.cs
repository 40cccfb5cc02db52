/*
 * A Button whose only addition is a CornerRadius dependency property, defaulting to 8 on every
 * corner.
 */
namespace ControlLibs {
    using System.Windows;
    using System.Windows.Controls;

    public class CornerButton : Button {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius),
            typeof(CornerButton),
            new PropertyMetadata(new CornerRadius(8.0)));
        public CornerRadius CornerRadius {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Points the default style key at this type, so the theme's CornerButton style is applied
        /// instead of the Button style.
        /// </summary>
        static CornerButton() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CornerButton), new FrameworkPropertyMetadata(typeof(CornerButton)));
        }
    }
}
