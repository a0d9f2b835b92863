/*
 * Contract for reading and writing the mail service enabled flag.
 */
namespace RstMailServiceUtils
{
    public interface IRegistryWrapper
    {
        bool? GetMailServiceRegistryValue();

        void SetMailServiceRegistryValue(bool enabled);
    }
}
