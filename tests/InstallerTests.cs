using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        [Fact]
        public void The_install_path_the_installer_writes_is_where_the_server_looks_for_its_certificate()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string dataFile = "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect\\AppData.dat";
            try
            {
                ValreRia.Installer.WriteAppInstallPath(folder);

                Assert.Equal(Path.Combine(folder, "priratro-services.pfx"), Priratro.Packages.CaptureCore.Helper.GetCertificatePath());
                Assert.True(File.Exists(Priratro.Packages.CaptureCore.Helper.GetCertificatePath()));
            }
            finally
            {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + dataFile);
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + dataFile);
            }
            Assert.Equal("priratro-services.pfx", Priratro.Packages.CaptureCore.Helper.GetCertificatePath());
        }
    }
}
