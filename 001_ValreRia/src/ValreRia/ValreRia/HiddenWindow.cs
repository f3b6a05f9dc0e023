using System;
using System.Windows.Forms;
using Priratro.Packages.CaptureCore;

namespace ValreRia
{
    public class HiddenWindow : Form
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            new CaptureServer().Start();
        }
    }
}
