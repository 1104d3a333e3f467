using System;
using System.IO;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Helper;
using Xunit;

namespace PDXC.Tests
{
    public class LogTests
    {
        [Fact]
        public void TheLogIsWrittenWhereTheSupportWindowReadsIt()
        {
            string serialNo = ThorlabsProduct.SerialNo;
            ThorlabsProduct.SerialNo = "LogTest" + Guid.NewGuid().ToString("N");
            // The file SupportWindowViewModel.LoadLogContent reads.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Thorlabs", "PDXC", ThorlabsProduct.ProductName + "-" + ThorlabsProduct.SerialNo + ".txt");
            try
            {
                LogHelper.Error("device lost");
                Assert.EndsWith(" ERROR device lost" + Environment.NewLine, File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
                ThorlabsProduct.SerialNo = serialNo;
            }
        }
    }
}
