/*
 * Drives BootLoader against a simulated device. The test writes device frames built with
 * Proctrol.Frame and reads BootLoader's frames back through TakeFrame. BootLoader's port and flags
 * are static, so the constructor resets them and sets iapStartFlg before each test. Dispose
 * cancels the upgrade, closes the device end, stops socat and deletes the temporary directory.
 */
using Proctrol;
using System.Diagnostics;
using System.IO.Ports;

namespace StrandTest.Tests
{
    /// <summary>
    /// BootLoader.Port on one end of a socat pseudo-terminal pair, the test playing the device on the other.
    /// </summary>
    public class BootLoaderTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly Process socat;
        readonly SerialPort device;
        readonly BootLoader bootLoader = new BootLoader();
        readonly List<byte> fromLoader = new List<byte>();

        public BootLoaderTests()
        {
            socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/loader pty,raw,echo=0,link={dir}/device")!;
            // socat creates the links asynchronously, so this waits up to 50 × 100 ms for both to
            // appear.
            for (int i = 0; i < 50 && !(File.Exists($"{dir}/loader") && File.Exists($"{dir}/device")); i++)
                Thread.Sleep(100);
            // ReadTimeout makes ReadFrame throw after 3 s without a byte instead of hanging.
            device = new SerialPort(new FileInfo($"{dir}/device").ResolveLinkTarget(true)!.FullName, 115200) { ReadTimeout = 3000 };
            device.Open();
            BootLoader.Port.PortName = new FileInfo($"{dir}/loader").ResolveLinkTarget(true)!.FullName;
            BootLoader.Port.Open();
            BootLoader.iapStartFlg = true;
            BootLoader.iapEnableFlg = BootLoader.chipEraseFlg = BootLoader.chipEraseErrFlg = false;
            BootLoader.iapErrflg = BootLoader.iapComplted = BootLoader.devIapComplted = false;
        }

        public void Dispose()
        {
            bootLoader.CancleIAP();
            device.Close();
            socat.Kill();
            Directory.Delete(dir, true);
        }

        string BinFile(int length)
        {
            // Every fifth byte is 0xEB, so each chunk contains bytes that need stuffing on the way
            // out and unstuffing on the way in.
            byte[] data = Enumerable.Range(0, length).Select(i => i % 5 == 0 ? (byte)0xEB : (byte)i).ToArray();
            File.WriteAllBytes($"{dir}/app.bin", data);
            return $"{dir}/app.bin";
        }

        void Reply(CMD cmd, byte status) => Write(Proctrol.Proctrol.Frame(cmd, new byte[] { status }));

        void Write(byte[] frame) => device.Write(frame, 0, frame.Length);

        byte[] ReadFrame()
        {
            byte[] frame;
            // Reads one byte at a time until a whole frame is in fromLoader; any bytes after it
            // stay for the next call.
            while (!BootLoader.TakeFrame(fromLoader, out frame))
                fromLoader.Add((byte)device.ReadByte());
            return frame;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Gives up silently after about 5 s, and the asserts that follow then fail.
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void RebootFrameMatchesYmodemRestart()
        {
            // 0x29 is the XOR of 01 2B 03 5A A5 FF; no 0xEB follows the head, so nothing is
            // stuffed.
            Assert.Equal(new byte[] { 0xEB, 0x01, 0x2B, 0x03, 0x5A, 0xA5, 0xFF, 0x29 }, Proctrol.Proctrol.CmdFrame(CMD.DevReboot));
        }

        [Fact]
        public void WholeUpgradeSendsTheFile()
        {
            string path = BinFile(300);
            bootLoader.IapBinFile(path);

            Write(Proctrol.Proctrol.Frame(CMD.IapRequest, new byte[] { }));
            byte[] erase = ReadFrame();
            // The checksum is cut off, and 00 00 01 2C is the length 300.
            Assert.Equal(new byte[] { 0xEB, 0x01, (byte)CMD.ChipErase, 4, 0, 0, 1, 0x2C }, erase[..^1]);
            Reply(CMD.ChipErase, 0);
            var programmed = new List<byte>();
            // Three data frames arrive for 300 bytes, and the loop ends on the end frame.
            for (byte[] frame = ReadFrame(); frame[2] == (byte)CMD.IapData; frame = ReadFrame())
            {
                Assert.Equal(programmed.Count, frame[4] << 24 | frame[5] << 16 | frame[6] << 8 | frame[7]);
                // The data follows the four header bytes and the four offset bytes and stops
                // before the checksum.
                programmed.AddRange(frame[8..^1]);
                Reply(CMD.IapData, 0);
            }
            Reply(CMD.IapEnd, 0);
            WaitFor(() => BootLoader.devIapComplted);

            Assert.Equal(File.ReadAllBytes(path), programmed);
            Assert.Equal(BootLoader.fileLen, BootLoader.fileOffset);
            Assert.True(BootLoader.iapEnableFlg && BootLoader.chipEraseFlg && BootLoader.iapComplted && BootLoader.devIapComplted);
        }

        [Fact]
        public void FailedEraseStopsBeforeData()
        {
            bootLoader.IapBinFile(BinFile(300));

            Write(Proctrol.Proctrol.Frame(CMD.IapRequest, new byte[] { }));
            ReadFrame();
            Reply(CMD.ChipErase, 1);
            WaitFor(() => BootLoader.iapErrflg);
            // An extra wait, so that any frame sent after the failed erase would show up in
            // BytesToRead.
            Thread.Sleep(300);

            Assert.True(BootLoader.chipEraseErrFlg);
            Assert.True(BootLoader.iapErrflg);
            Assert.Equal(0, device.BytesToRead);
        }

        [Fact]
        public void FrameWithWrongXorChangesNothing()
        {
            bootLoader.IapBinFile(BinFile(300));
            byte[] request = Proctrol.Proctrol.Frame(CMD.IapRequest, new byte[] { });
            // Flipping the checksum makes the frame fail the XOR check.
            request[^1] ^= 0xFF;

            Write(request);
            Thread.Sleep(500);

            Assert.False(BootLoader.iapEnableFlg);
            Assert.Equal(0, device.BytesToRead);
        }
    }
}
