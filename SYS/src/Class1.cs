/*
 * Declares an empty public class SYS.Class1 with no members.
 */
namespace SYS
{
    public class Class1
    {
    }
}
