/*
 * Result codes for a file operation: success, invalid input, or an exception.
 */
namespace SelroVia
{
    public enum eUFResult
    {
        UF_SUCCESS,
        UF_INVALID_CONTENT,
        UF_INVALID_PATHNAME,
        UF_EXCEPTION
    }
}
