/*
 * A Button that exposes, as dependency properties, image sources for the normal, mouse-over and
 * pressed states, plus stretch, margin and text placement settings that a template can bind to.
 * The class has no logic of its own. Its static constructor sets a default style key that selects
 * a style written for this type.
 */
namespace ControlLibs {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ImageButton : Button {
        /// <summary>
        /// All three image source properties default to null.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
            typeof(ImageSource),
            typeof(ImageButton),
             new PropertyMetadata(null));

        public ImageSource Source {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty MouseOverSourceProperty =
            DependencyProperty.Register("MouseOverSource",
            typeof(ImageSource),
            typeof(ImageButton),
             new PropertyMetadata(null));

        public ImageSource MouseOverSource {
            get { return (ImageSource)GetValue(MouseOverSourceProperty); }
            set { SetValue(MouseOverSourceProperty, value); }
        }

        public static readonly DependencyProperty PressedSourceProperty =
            DependencyProperty.Register("PressedSource",
            typeof(ImageSource),
            typeof(ImageButton),
             new PropertyMetadata(null));

        public ImageSource PressedSource {
            get { return (ImageSource)GetValue(PressedSourceProperty); }
            set { SetValue(PressedSourceProperty, value); }
        }
        /// <summary>
        /// The default Stretch.None shows the image at its own pixel size, unlike
        /// AnimationRadioButton, which defaults to Uniform.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch",
            typeof(Stretch),
            typeof(ImageButton),
             new PropertyMetadata(Stretch.None));

        public Stretch Stretch {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        /// <summary>
        /// Both the text margin and the image margin default to 2 on every side.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty =
          DependencyProperty.Register("TextMargin",
          typeof(Thickness),
          typeof(ImageButton),
           new PropertyMetadata(new Thickness(2.0)));

        public Thickness TextMargin {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }

        public static readonly DependencyProperty ImageMarginProperty =
          DependencyProperty.Register("ImageMargin",
          typeof(Thickness),
          typeof(ImageButton),
           new PropertyMetadata(new Thickness(2.0)));

        public Thickness ImageMargin {
            get { return (Thickness)GetValue(ImageMarginProperty); }
            set { SetValue(ImageMarginProperty, value); }
        }

        /// <summary>
        /// Typed as Dock rather than a text alignment enum, so it takes Left, Top, Right or Bottom;
        /// the default is Right.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
          DependencyProperty.Register("TextAlignment",
          typeof(Dock),
          typeof(ImageButton),
           new PropertyMetadata(Dock.Right));

        public Dock TextAlignment {
            get { return (Dock)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Without this override the control would keep the Button style key and pick up the plain
        /// Button template instead.
        /// </summary>
        static ImageButton() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }
}
