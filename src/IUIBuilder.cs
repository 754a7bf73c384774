/*
 * Builds a tree view of named controls and refreshes them; Project is write-only.
 */
using System.Collections.Generic;

namespace Agilent.SS.Framework
{
    public interface IUIBuilder
    {
		bool Enabled { get; set; }
        Dictionary<string, ICommonControl> ControlDict { get; }
        void BuildTreeView();
        void UpdateGui();

        Project Project { set; }
    }
}
