/*
 * Single-method contract for work that is started through Run.
 */
namespace Core
{
    public interface Initialize
    {
        void Run();
    }
}
