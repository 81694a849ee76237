namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>A packet's body: one parameter, written as a `Name: Value` line.</summary>
    public interface IRtspBody
    {
        string Name { get; }

        string Value { get; }
    }
}
