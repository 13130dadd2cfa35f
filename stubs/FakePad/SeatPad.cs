// Stand-in for the seat pad that JalreRex_Class drives over a serial port (115200 baud, lines ending in '\r'):
// a pseudo-terminal whose far end answers as the pad does. "P" is answered "E<intensity>,A<1 in audio mode, else 0>",
// "A1"/"A0" switch the audio mode, and every line received (motor levels "M<motor><0-100>" among them) is recorded
// with its time. The pad is listed as the System.Management stand-in lists serial ports: in the given directory,
// a link <portName> -> <deviceId with '#' for '\'> -> the terminal. Its state is set by the test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FakePad
{
    public sealed class SeatPad : IDisposable
    {
        public struct Command
        {
            public DateTime Time;
            public string Text;
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        private readonly int master, slave;
        private readonly string portLink, deviceLink;
        private readonly List<Command> received = new List<Command>();
        private readonly Thread reader;
        private volatile bool stopping;

        /// <summary>Intensity the pad reports (E).</summary>
        public uint Intensity { get; set; }

        /// <summary>Audio capture mode the pad reports (A1 or A0); the A1/A0 commands set it.</summary>
        public bool AudioMode { get; set; }

        /// <summary>Whether the pad answers "P".</summary>
        public bool Answering { get; set; } = true;

        public SeatPad(string directory, string portName, string deviceId)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("No pseudo-terminal: " + Marshal.GetLastWin32Error());
            string terminal = Marshal.PtrToStringAnsi(ptsname(master));
            // Held open so the terminal stays up between the library's opens; raw, so nothing is echoed.
            slave = open(terminal, O_RDWR | O_NOCTTY);
            byte[] attributes = new byte[256];
            tcgetattr(slave, attributes);
            cfmakeraw(attributes);
            tcsetattr(slave, 0, attributes);
            deviceLink = Path.Combine(directory, deviceId.Replace('\\', '#'));
            portLink = Path.Combine(directory, portName);
            if (symlink(terminal, deviceLink) != 0 || symlink(deviceLink, portLink) != 0)
                throw new IOException("Cannot list the pad as " + portLink + ": " + Marshal.GetLastWin32Error());
            reader = new Thread(Answer) { IsBackground = true };
            reader.Start();
        }

        /// <summary>Every line received so far, in order.</summary>
        public Command[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        /// <summary>Waits until the lines received satisfy the condition; false on timeout.</summary>
        public bool WaitFor(Func<Command[], bool> condition, int timeoutMs)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition(Received))
            {
                if (DateTime.UtcNow > deadline)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>The pad goes away: it stops answering and is no longer listed.</summary>
        public void Unplug()
        {
            Answering = false;
            File.Delete(portLink);
            File.Delete(deviceLink);
        }

        private void Answer()
        {
            byte[] buffer = new byte[256];
            StringBuilder line = new StringBuilder();
            PollFd poll = new PollFd { fd = master, events = 1 };
            while (!stopping)
            {
                if (Poll(ref poll, (UIntPtr)1, 50) <= 0 || (poll.revents & 1) == 0)
                    continue;
                int count = (int)read(master, buffer, (UIntPtr)buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] != '\r')
                    {
                        line.Append((char)buffer[i]);
                        continue;
                    }
                    string text = line.ToString();
                    line.Clear();
                    if (text == "P" && Answering)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes("E" + Intensity + ",A" + (AudioMode ? 1 : 0) + "\r");
                        write(master, reply, (UIntPtr)reply.Length);
                    }
                    else if (text == "A1" || text == "A0")
                    {
                        AudioMode = text == "A1";
                    }
                    lock (received)
                        received.Add(new Command { Time = DateTime.UtcNow, Text = text });
                }
            }
        }

        public void Dispose()
        {
            stopping = true;
            reader.Join();
            File.Delete(portLink);
            File.Delete(deviceLink);
            close(slave);
            close(master);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] attributes);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] attributes);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] attributes);
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);
        [DllImport("libc", EntryPoint = "poll")] private static extern int Poll(ref PollFd fds, UIntPtr count, int timeoutMs);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, UIntPtr count);
    }
}
