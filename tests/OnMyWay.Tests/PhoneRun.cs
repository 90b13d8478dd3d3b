using System;
using System.IO;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OnMyWay.Tests
{
    /// <summary>
    /// The app started on the stand-in phone with a storage folder of its own; each line returns
    /// what the phone printed for it.
    /// </summary>
    public sealed class PhoneRun : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;
        Phone phone;

        public PhoneRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "onmyway-test-" + Guid.NewGuid());
            Console.SetOut(output);
            Restart();
        }

        public string Folder { get; private set; }
        public string Started { get; private set; }

        /// <summary>
        /// Starts the app again on the same storage, as after quitting it.
        /// </summary>
        public void Restart()
        {
            phone = new Phone(Folder);
            Started = Printed(phone.Start);
        }

        /// <summary>
        /// One typed line; answer is the next line of input, read by a message box.
        /// </summary>
        public string Do(string line, string answer = "")
        {
            Console.SetIn(new StringReader(answer));
            return Printed(() => phone.Do(line));
        }

        string Printed(Action action)
        {
            output.GetStringBuilder().Clear();
            action();
            return output.ToString();
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Directory.Delete(Folder, true);
        }
    }
}
