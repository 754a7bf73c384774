/*
 * Implemented by objects that can build their own ScpiNode.
 */
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Framework
{
    public interface IScpiNodeCreator
    {
        ScpiNode MakeScpiNode();
    }
}
