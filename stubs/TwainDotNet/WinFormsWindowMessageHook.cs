// Stand-in for the TwainDotNet fork's WinForms message hook: runs the device's callbacks on the window's message loop.
using System;
using System.Windows.Forms;

namespace TwainDotNet.WinFroms
{
    public class WinFormsWindowMessageHook : IWindowsMessageHook
    {
        private readonly Form window;

        public WinFormsWindowMessageHook(Form window)
        {
            this.window = window;
        }

        public void Post(Action action)
        {
            if (window.IsHandleCreated)
                window.BeginInvoke(action);
            else
            {
                EventHandler created = null;
                created = (sender, e) =>
                {
                    window.HandleCreated -= created;
                    window.BeginInvoke(action);
                };
                window.HandleCreated += created;
            }
        }
    }
}
