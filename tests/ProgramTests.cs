using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace ADL5205_regwr.Tests
{
    public class ProgramTests
    {
        /* Connector A's GPIO pins as the board wires them */
        private const int PWUPA = 0x80, CSB = 0x40, PWUPB = 0x20, FA = 0x10, PM = 0x08, SDIO = 0x04, CLK = 0x02, CSA = 0x01;

        /// <summary>
        /// Program keeps its state in static fields, so each run is a process of its own. Returns
        /// the exit code, the pin levels the stand-in board printed and standard error.
        /// </summary>
        private static (int exit, int[] levels, string err) Run(string args)
        {
            var info = new ProcessStartInfo("dotnet", "ADL5205_regwr.dll " + args)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using Process p = Process.Start(info);
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            int[] levels = output.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(l => Convert.ToInt32(l.Trim(), 16)).ToArray();
            return (p.ExitCode, levels, err.Result);
        }

        /// <summary>
        /// Reads the frames back from the pin levels: SDIO is sampled on each rising edge of CLK
        /// while a chip select is low, and a frame ends when that select goes high again.
        /// </summary>
        private static List<string> Frames(int[] levels)
        {
            var frames = new List<string>();
            int prev = CSA | CSB;
            int bits = 0, count = 0;
            foreach (int pins in levels)
            {
                bool selected = (pins & (CSA | CSB)) != (CSA | CSB);
                if (selected && (prev & CLK) == 0 && (pins & CLK) != 0)
                {
                    bits = (bits << 1) | ((pins & SDIO) != 0 ? 1 : 0);
                    count++;
                }
                foreach (var (chip, cs) in new[] { ("A", CSA), ("B", CSB) })
                {
                    if ((prev & cs) == 0 && (pins & cs) != 0)
                    {
                        frames.Add(count == 16 ? $"{chip}:{bits:X4}" : $"{chip}:{count} bits");
                        bits = count = 0;
                    }
                }
                prev = pins;
            }
            return frames;
        }

        [Theory]
        [InlineData("A", "5", "A:0005")]
        [InlineData("B", "5", "B:0005")]
        [InlineData("X", "1A3", "A:00A3 B:00A3")]
        public void WriteSendsOneFramePerChannelAndHoldsThePowerPins(string chan, string code, string frames)
        {
            var (exit, levels, err) = Run($"1 0 1 1 {chan} {code}");

            Assert.Equal(0, exit);
            Assert.Contains("ADL5205 connected", err);
            Assert.Equal(frames, string.Join(" ", Frames(levels)));
            const int held = PWUPA | PWUPB | PM | FA;
            Assert.All(levels, pins => Assert.Equal(PWUPA | PM | FA, pins & held));
        }

        [Theory]
        [InlineData("V", true)]
        [InlineData("v", false)]
        public void VerboseEchoesTheCommandAndEachPinWrite(string seventh, bool verbose)
        {
            var (exit, levels, err) = Run("1 0 1 1 A 5 " + seventh);

            Assert.Equal(0, exit);
            Assert.Equal(verbose, err.Contains("ADL5205_regwr -- "));
            Assert.Equal(verbose, err.Contains("Writing 5 to Channel A"));
            // The first Outword line is the select going low, before the first write.
            int[] outwords = err.Split('\n').Where(l => l.StartsWith("Outword = "))
                .Select(l => Convert.ToInt32(l.Substring(10).Trim(), 16)).ToArray();
            Assert.Equal(verbose ? levels : new int[0], outwords.Skip(1));
        }

        [Theory]
        [InlineData("", "No command line arguments")]
        [InlineData("1 0 1 1 A", "Not enough arguments")]
        [InlineData("1 0 1 1 A G1", "Error when parsing reg code G1!")]
        public void ArgumentErrorsGiveTheirMessageAndTheUsage(string args, string message)
        {
            var (exit, levels, err) = Run(args);

            Assert.Equal(255, exit);
            Assert.Contains(message, err);
            Assert.Contains("Usage: ", err);
            Assert.Empty(levels);
        }
    }
}
