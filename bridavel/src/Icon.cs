/*
 * An immutable key-and-character pair implementing IIcon; neither value is checked, so null or
 * duplicate keys pass through.
 */
namespace bridavel
{
    public class Icon : IIcon
    {
        public Icon(string key, char character)
        {
            Character = character;
            Key = key;
        }
       
        public char Character { get; }
        public string Key { get; }
    }
}
