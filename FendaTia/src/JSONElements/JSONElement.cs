/*
 * Empty base class that several DTOs derive from. It adds no members.
 */
namespace FendaTia.JSONElements
{
    public class JSONElement
    {
    }
}
