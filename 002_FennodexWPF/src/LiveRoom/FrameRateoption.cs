/*
 * Pairs an integer value with a display message, and ToString returns only the message, so a list
 * showing these objects displays the text.
 */
namespace Fennodex.WPF.LiveRoom
{
    public class FrameRateOption
    {
        public int Value;
        public string Message;

        public FrameRateOption(int value, string message)
        {
            Value = value;
            Message = message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
