/*
 * Lists the hash algorithms available for selection by name.
 */
namespace JALRATO.Services
{
    internal enum HashMethod
    {
        MD5, SHA1, SHA384
    }
}
