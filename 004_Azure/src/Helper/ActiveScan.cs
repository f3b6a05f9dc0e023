/*
 * Holds a single static Windows Forms form reference shared across the process.
 */
namespace CyroRo
{
    public static class ActiveScan
    {
        public static System.Windows.Forms.Form form
        {
            get;
            set;
        }
    }
}
