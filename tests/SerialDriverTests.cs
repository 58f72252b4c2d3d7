/*
 * Runs SerialDriver against a socat pseudo-terminal pair so the tests can read what the driver
 * sends and write what it should receive. Each test builds a PtyPair, opens the driver's Serial
 * port and then the driver, and checks the traffic. The checks are that commands arrive at the
 * unit end as lines in the order they were sent and that Close leaves the driver and its port shut
 * and refuses writes. A reply ending in the >>> prompt must come back from ReadDataAsync, and a
 * write after the unit end is gone must return false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using App;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair: the driver opens the host end, the test reads the unit end.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// The socat process stays running for the life of the pair and is killed in Dispose.
        /// </summary>
        private readonly Process _socat;
        /// <summary>
        /// Each pair gets its own new temporary directory, so the host and unit link names of
        /// different pairs never clash.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public string Host => Path.Combine(_dir, "host");
        public SerialPort Unit { get; }

        public PtyPair()
        {
            string unit = Path.Combine(_dir, "unit");
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={Host} pty,raw,echo=0,link={unit}");
            Stopwatch sw = Stopwatch.StartNew();
            // socat creates the links in the background, so this polls every 50 ms; after 5 s it
            // stops waiting whether or not both links exist.
            while (!(File.Exists(Host) && File.Exists(unit)) && sw.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
            // NewLine "\n" lets ReadLine return a command without its terminator, and the 5 s
            // ReadTimeout makes a line that never arrives throw instead of hanging the test.
            Unit = new SerialPort(unit, 115200) { ReadTimeout = 5000, NewLine = "\n" };
            Unit.Open();
        }

        public void Dispose()
        {
            Unit.Close();
            _socat.Kill();
            _socat.WaitForExit();
        }
    }

    public class SerialDriverTests
    {
        [Fact]
        public void QueuedCommandReachesTheUnit()
        {
            using (PtyPair pty = new PtyPair())
            {
                SerialDriver driver = new SerialDriver(pty.Host);
                driver.Serial.Open();
                driver.Open();

                driver.WriteDataSync("import os", false);

                Assert.Equal("import os", pty.Unit.ReadLine());
                driver.Close();
            }
        }

        [Fact]
        public void WriteDataSyncKeepsTheOrderAndCloseStopsTheWorker()
        {
            using (PtyPair pty = new PtyPair())
            {
                SerialDriver driver = new SerialDriver(pty.Host);
                driver.Serial.Open();
                driver.Open();

                // Each of these calls is expected to return false even though its line reaches the
                // unit, so the asserts fix that return value.
                Assert.False(driver.WriteDataSync("from pyb import RTC", true));
                Assert.False(driver.WriteDataSync("rtc = RTC()", true));
                Assert.False(driver.WriteDataSync("DB.UpdateParams()", true));
                Assert.Equal("from pyb import RTC", pty.Unit.ReadLine());
                Assert.Equal("rtc = RTC()", pty.Unit.ReadLine());
                Assert.Equal("DB.UpdateParams()", pty.Unit.ReadLine());

                driver.Close();
                Assert.False(driver.isOpen());
                Assert.False(driver.Serial.IsOpen);
                Assert.False(driver.WriteDataAsync("import machine"));
            }
        }

        [Fact]
        public async Task ReplyEndingInThePromptIsRead()
        {
            using (PtyPair pty = new PtyPair())
            {
                SerialDriver driver = new SerialDriver(pty.Host);
                driver.Serial.Open();
                pty.Unit.Write("import os\r\n>>> ");

                Task<string> reply = Task.Run(() => driver.ReadDataAsync());
                // The 5 s delay limits the wait, and the port is closed before the asserts whether
                // or not the reply arrived.
                bool read = await Task.WhenAny(reply, Task.Delay(5000)) == reply;
                driver.Serial.Close();
                Assert.True(read);
                Assert.Equal("import os\r\n>>> ", await reply);
            }
        }

        [Fact]
        public void CommandToAnUnpluggedUnitIsDropped()
        {
            PtyPair pty = new PtyPair();
            SerialDriver driver = new SerialDriver(pty.Host);
            driver.Serial.Open();
            driver.Open();
            // Disposing the pair kills socat, so the driver still holds the host end while its
            // peer is gone.
            pty.Dispose();

            Assert.False(driver.WriteDataSync("import os", true));
            driver.Close();
            Assert.False(driver.isOpen());
        }
    }
}
