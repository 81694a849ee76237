namespace Quavilor.SecondScreen.Audio
{
    /// <summary>An audio render endpoint, known by its Core Audio id.</summary>
    public class AudioDevice
    {
        public AudioDevice(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
