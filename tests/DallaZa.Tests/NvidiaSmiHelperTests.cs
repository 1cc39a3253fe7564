/*
 * Feeds ParseGpus captured nvidia-smi CSV output. Two GPU lines must give two entries, with fields
 * read in column order. A driver failure message must give no entries at all.
 */
using Wpf.Ui.Demo.Mvvm.Helpers;
using Xunit;

namespace DallaZa.Tests
{
    public class NvidiaSmiHelperTests
    {
        // nvidia-smi --query-gpu=... --format=csv,noheader 在两张显卡的机器上的输出
        private const string TwoGpus =
            "NVIDIA GeForce RTX 4090, 551.86, 24564 MiB, 1523 MiB, 22676 MiB, 41, 210 MHz, 28.45 W, Default\r\n" +
            "NVIDIA GeForce RTX 3060, 551.86, 12288 MiB, 0 MiB, 12011 MiB, 35, 210 MHz, [N/A], Default\r\n";

        [Fact]
        public void ParseGpus_ReadsEveryGpu()
        {
            // Each line ends in CR LF, and the text ends with a line break, so the parse must not
            // turn the trailing break into a third entry.
            var gpus = NvidiaSmiHelper.ParseGpus(TwoGpus);

            Assert.Equal(2, gpus.Count);
            Assert.Equal("NVIDIA GeForce RTX 4090", gpus[0].name);
            Assert.Equal("551.86", gpus[0].driver_version);
            // 24564 MiB is expected as 24.0 and 12288 MiB as 12.0, so the total is scaled to a
            // whole figure and not kept as raw MiB.
            Assert.Equal(24.0, gpus[0].memory_total_num);
            // Unlike the total, used memory keeps the raw text with its unit, and an unavailable
            // power reading stays as the literal [N/A].
            Assert.Equal("1523 MiB", gpus[0].memory_used);
            Assert.Equal(12.0, gpus[1].memory_total_num);
            Assert.Equal("[N/A]", gpus[1].power_draw);
        }

        [Fact]
        public void NoGpu_GivesEmptyResult()
        {
            // 有 nvidia-smi 但驱动不可用时的输出
            Assert.Empty(NvidiaSmiHelper.ParseGpus("NVIDIA-SMI has failed because it couldn't communicate with the NVIDIA driver. Make sure that the latest NVIDIA driver is installed and running.\n"));
        }
    }
}
