/*
 * Declares an empty public class with no members in this namespace.
 */
namespace WeightScanner
{
    public class Placeholder
    {
    }
}
