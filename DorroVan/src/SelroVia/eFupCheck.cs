/*
 * Outcomes of checking a file: valid, or which part was invalid.
 */
namespace SelroVia
{
    public enum eFupCheck
    {
        FUP_VALID,
        FUP_INVALID_CONTENT,
        FUP_INVALID_VERSION,
        FUP_INVALID_PATHNAME,
    }
}
