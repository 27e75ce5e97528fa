/*
 * Read-only pairing of a string key with a single icon character.
 */
namespace bridavel
{
    public interface IIcon
    {
        string Key { get; }
        char Character { get; }
    }
}
