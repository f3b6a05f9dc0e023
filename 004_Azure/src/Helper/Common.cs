namespace CyroRo
{
    public static class Test
    {
        public static System.Windows.Forms.Form form
        {
            get;
            set;
        }
    }
}
