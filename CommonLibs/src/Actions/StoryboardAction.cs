/*
 * Trigger action that starts a bound Storyboard when fired and does nothing while none is set. For
 * a storyboard set to play exactly once, it watches Completed and then detaches itself by clearing
 * its own Storyboard property.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;

namespace CommonLibs.Actions
{
    public class StoryboardAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty StoryboardProperty = DependencyProperty.Register("Storyboard", typeof(Storyboard), typeof(StoryboardAction),new PropertyMetadata(null));
        public Storyboard Storyboard
        {
            get
            {
                return (Storyboard)GetValue(StoryboardProperty);
            }
            set
            {
                SetValue(StoryboardProperty, value);
            }
        }

        protected override void Invoke(object parameter)
        {
            if (Storyboard == null)
            {
                return;
            }
            // Only a count-based RepeatBehavior is examined, so Forever or a duration skips the
            // subscription. The count is a double that Convert.ToInt32 rounds, so a count of 1.4
            // also counts as one play.
            RepeatBehavior curRepeatBehavior = Storyboard.RepeatBehavior;
            if (curRepeatBehavior.HasCount)
            {
                int repeatCnt = Convert.ToInt32(Storyboard.RepeatBehavior.Count);
                if (repeatCnt == 1)
                {
                    Storyboard.Completed += StoryboardAction_Inner_Completed;
                }
            }
            Storyboard.Begin();
        }

        /// <summary>
        /// After this runs, Storyboard is null, so later invocations return at the null check
        /// without starting anything.
        /// </summary>
        void StoryboardAction_Inner_Completed(object sender, EventArgs e)
        {
            if (Storyboard != null)
            {
                Storyboard.Completed -= StoryboardAction_Inner_Completed;
                Storyboard = null;
            }
        }
    }
}
