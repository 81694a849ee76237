namespace Quavilor.SecondScreen.Analytics.Events
{
    /// <summary>An analytics event: its name (the class name) and the value it carries.</summary>
    public abstract class AnalyticsEvent
    {
        protected AnalyticsEvent(object value)
        {
            Value = value;
        }

        public string Name
        {
            get { return GetType().Name; }
        }

        public object Value { get; }
    }
}
