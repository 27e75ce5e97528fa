/*
 * Two-method contract for showing a message string as a long or short alert.
 */
namespace bridavel
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
