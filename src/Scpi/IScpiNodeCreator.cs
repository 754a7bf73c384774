using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// IScpiNodeCreator interface
    /// </summary>
    public interface IScpiNodeCreator
    {
        /// <summary>
        /// Creates a SCPI node with the given name
        /// </summary>
        /// <param name="scpiName">SCPI name of the node</param>
        /// <returns>The created SCPI node</returns>
        ScpiNode MakeScpiNode(string scpiName);
    }
}
