/*
 * Wraps a paint tool and the action run on click in a toggle-active button command, keeping the
 * tool readable afterward.
 */
using System;

namespace PaintCraft.Screens.Paint
{
    public class ToolCommand
        : VisualCommand
    {
        public ToolCommand(PaintTool tool, Action action)
            : base(action)
        {
            this.Tool = tool;
            this.IsToogleActive = true;
        }

        public PaintTool Tool { get; private set; }
    }
}
