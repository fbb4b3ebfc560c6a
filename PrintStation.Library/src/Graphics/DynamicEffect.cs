using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace PrintStation.Library.Graphics {

    /// <summary>
    /// Creates a drawable dynamic effect
    /// </summary>
    public abstract class DynamicEffect {

        /// <summary>
        /// The framework element reference, this element has
        /// its resources added to it, so the process does not leak
        /// memory
        /// </summary>
        private FrameworkElement target;

        /// <summary>
        /// The target to start the animation
        /// </summary>
        private Storyboard storyboard;

        /// <summary>
        /// A gui id used by the Remove method to remove the
        /// storyboard resource from the target object
        /// </summary>
        private string elementGUID;

        #region Events

        /// <summary>
        /// The event for completion of animation
        /// </summary>
        private EventHandler eventCompleted;

        /// <summary>
        /// Occurs when the animation is completed
        /// </summary>
        public event EventHandler Completed {
            add {

                // Lock-free add: retry until no other thread swapped the delegate between the read
                // and the exchange, so concurrent subscribers are never lost.
                EventHandler original;
                do {
                    original = this.eventCompleted;
                } while (System.Threading.Interlocked.CompareExchange(
                    ref this.eventCompleted,
                    (EventHandler)System.Delegate.Combine(original, value), 
                    original) != original);
            }
            remove {
                // Same compare-and-swap loop as add; removing a handler that was never added
                // leaves the delegate unchanged and the loop exits after one pass.
                EventHandler original;
                do {
                    original = this.eventCompleted;
                } while (System.Threading.Interlocked.CompareExchange(
                    ref this.eventCompleted, 
                    (EventHandler)System.Delegate.Remove(original, value),
                    original) != original);
            }
        }

        #endregion

        /// <summary>
        /// Create a new dynamic effect
        /// </summary>
        public DynamicEffect() {
        }

        /// <summary>
        /// Creates a new storyboard for the target element
        /// </summary>
        /// <param name="target">The target element</param>
        /// <returns></returns>
        protected abstract Storyboard CreateStoryboard(FrameworkElement target);

        /// <summary>
        /// Adds the storyboard to the target element's resources,
        /// for persistence, until the element is removed from the
        /// target
        /// </summary>
        /// <param name="target">The target element</param>
        public virtual void Add(FrameworkElement target) {
            // Add overwrites any previous target and storyboard without removing them, so a second
            // Start before completion leaves the first storyboard in the old target's resources.
            this.target = target;
            this.storyboard = this.CreateStoryboard(target);
            // Completion is what releases the resource, so this handler must be attached before
            // the storyboard can run.
            this.storyboard.Completed += OnCompleted;
            // A fresh key per Add keeps several effects on the same element from colliding in its
            // resource dictionary.
            this.elementGUID = Guid.NewGuid().ToString();
            target.Resources.Add(this.elementGUID, this.storyboard);
        }


        /// <summary>
        /// Removes the storyboard resource from the target
        /// </summary>
        protected virtual void Remove() {
            // Remove can run twice (Stop then Completed, or Completed after Stop); the null checks
            // make the second call a no-op.
            if (this.target == null) {
                return;
            }

            if (this.storyboard == null) {
                return;
            }
            
            // Remove temporary resource from target
            this.target.Resources.Remove(this.elementGUID);

            // Release the target and storyboard references
            this.target = null;
            this.storyboard = null;
        }

        /// <summary>
        /// Called when the event completes
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnCompleted(object sender, EventArgs e) {
            // Resources are released before subscribers run, so a handler that starts a new effect
            // on the same instance is not undone by this cleanup.
            this.Remove();
            if (this.eventCompleted != null) {
                this.eventCompleted(sender, e);
            }
        }

        /// <summary>
        /// Starts the animation on the given framework element
        /// </summary>
        /// <param name="target">The framework element to start
        /// the animation on</param>
        public virtual void Start(FrameworkElement target) {
            this.Add(target);
            // Begin is given the target so the unnamed animation resolves its Opacity property on
            // that element without a Storyboard.Target.
            this.storyboard.Begin(target, true);
        }

        /// <summary>
        /// Stops the currently running animation if it
        /// was not already stopped, otherwise it will
        /// do nothing
        /// </summary>
        public virtual void Stop() {

            // If not running on a target object, or the
            // storyboard isn't valid, don't attempt to
            // stop the storyboard

            if (this.target == null || this.storyboard == null) {
                return;
            }

            // stop the storyboard if it is currently applied
            // to the target object
            this.storyboard.Stop(this.target);
            // Stop does not raise Completed; subscribers only hear about animations that run to
            // the end.
            this.Remove();

        }

    }

    /// <summary>
    /// Represents a fade effect
    /// </summary>
    public class FadeEffect : DynamicEffect {

        /// <summary>
        /// Holds the fading-from opacity
        /// </summary>
        private double from;
        /// <summary>
        /// Holds the fading-to opacity
        /// </summary>
        private double to;
        /// <summary>
        /// Holds the fade speed
        /// </summary>
        private double speed;

        /// <summary>
        /// Creates a fade effect
        /// </summary>
        /// <param name="from">The opacity to fade from</param>
        /// <param name="to">The opacity to fade to</param>
        /// <param name="speed">The fade speed</param>
        public FadeEffect(double from, double to, double speed) {
            this.from = from;
            this.to = to;
            this.speed = speed;
        }

        /// <summary>
        /// Creates the storyboard
        /// </summary>
        /// <param name="target">The target framework element
        /// for the storyboard</param>
        /// <returns>A new storyboard</returns>
        protected override Storyboard CreateStoryboard(FrameworkElement target) {
            Storyboard storyboard = new Storyboard();
            var animation = new DoubleAnimation();

            // Fade between the given opacities
            animation.From = this.from;
            animation.To = this.to;
            // No Duration is set, so the natural duration applies and the ratio scales it; a ratio
            // of 2 halves it, and zero or negative values are rejected by WPF when set.
            animation.SpeedRatio = this.speed;

            // Apply animation to the
            // opacity of the target
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            storyboard.Children.Add(animation);

            // Return our storyboard
            return storyboard;
        }

    }

    /// <summary>
    /// Fade in effect
    /// </summary>
    public class FadeInEffect : FadeEffect {

        /// <summary>
        /// Creates a fade in effect
        /// </summary>
        /// <param name="speedRatio">The fade speed ratio</param>
        public FadeInEffect(double speedRatio) : base(0, 1, speedRatio) { }

    }

    /// <summary>
    /// Represents a fade out effect
    /// </summary>
    public class FadeOutEffect : FadeEffect {

        /// <summary>
        /// Creates a fade out effect
        /// </summary>
        /// <param name="speedRatio">The fade speed ratio</param>
        public FadeOutEffect(double speedRatio): base(1, 0, speedRatio) { }
    }
}
