/*
 * A GUI control bound to a NodeInfo and UI builder, refreshable on demand.
 */
namespace Agilent.SS.Framework
{
    public interface ICommonControl
    {
        IUIBuilder UIBuilder { get; set; }
        NodeInfo NodeInfo { get; set; }
        void UpdateGuiDisplay();
    }
}
