/*
 * Settable on switch and timer options for the graphics and fonts task.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    public interface ITaskGraphicAndFontsConfig
    {
        bool Enabled { get; set; }
        TimerOptions Timer { get; set; }
    }
}
