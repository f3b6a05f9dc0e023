using System.Collections.Generic;
using LorneRex.Model.Entity;

namespace LorneRex
{
    public class AppDataWrapper
    {
        public List<Preset> Presets { get; set; } = new List<Preset>();
        public int DefaultPresetID { get; set; }
        public bool IsFirstTimeOfAddin { get; set; } = true;
        public string DestinationFolder { get; set; } = "";
    }
}
