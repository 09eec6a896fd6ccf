/*
 * Tagged with section name TaskGraphicAndFonts; Enabled is false until set, as the property has no
 * initializer.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config
{
    [ConfigSection("TaskGraphicAndFonts")]
    public class TaskGraphicAndFontsConfig : ITaskGraphicAndFontsConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
    }
}
