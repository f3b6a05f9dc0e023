namespace ValreRia
{
    public class ActiveServer<T1, T2, T3>
    {
        public ActiveServer(T1 appPath, T2 installedOn, T3 userName)
        {
            AppPath = appPath;
            InstalledOn = installedOn;
            UserName = userName;
        }

        public T1 AppPath { get; set; }
        public T2 InstalledOn { get; set; }
        public T3 UserName { get; set; }
    }
}
