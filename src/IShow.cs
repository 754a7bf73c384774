/*
 * Lets a component be shown or disabled through two calls.
 */
namespace Agilent.SS.Framework
{
    public interface IShow
    {
        void Show();
        void Disable();
    }
}
