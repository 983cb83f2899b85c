namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Accessibility state of a window
    /// </summary>
    public enum AccessibilityState
    {
        /// <summary>
        /// Access is the only state that grants entry. The window's Accessible treats every other
        /// value as a restriction.
        /// </summary>
        Access = -1,
        Blocked = 0,
        BlockedByUAS = 1
    }

    /// <summary>
    /// Provides the accessibility state of a window and the reason for a restriction
    /// </summary>
    public interface ITpuAccessibility
    {
        /// <summary>
        /// Event that is fired when the accessibility state changes
        /// </summary>
        event Handler<ITpuAccessibility> AccessibilityChanged;

        AccessibilityState Accessible
        {
            get;
        }

        /// <summary>
        /// Empty means no restriction text. The window reads its Length, so null throws there.
        /// </summary>
        string RestrictionText
        {
            get;
        }
    }
}
