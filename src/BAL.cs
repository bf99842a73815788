/*
 * Declares an empty public class with no members, fields or behaviour.
 */
namespace BAL
{
    public class BAL
    {
    }
}
