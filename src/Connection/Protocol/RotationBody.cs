/*
 * Rotation body carrying the orientation's integer value; an orientation whose value is 90 is
 * written "rotation: 90".
 */
using Quavilor.SecondScreen.Display;

namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>Both ways: a display rotation in degrees (0, 90, 180, 270).</summary>
    public class RotationBody : IRtspBody
    {
        public const string Parameter = "rotation";

        public RotationBody(DisplayOrientation degree)
        {
            Degree = degree;
        }

        public DisplayOrientation Degree { get; }

        public string Name => Parameter;

        /// <summary>
        /// The cast sends the number rather than the enum name; RtspPacket casts int.Parse back
        /// when receiving.
        /// </summary>
        public string Value => ((int)Degree).ToString();
    }
}
