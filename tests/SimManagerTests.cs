using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MicroTubule_FrontEnd
{
    /// <summary>
    /// Runs batches through Program.Main against the simulator stand-in built into UnityCompile/.
    /// One class, since the settings are static and the pipe names repeat.
    /// </summary>
    public class SimManagerTests
    {
        /// <summary>
        /// The order in which each trial is expected to receive the settings.
        /// </summary>
        static readonly string[] runStartOrder = { "mtLength", "dimerCount", "dimerAffinityLevel", "deHydMin", "deHydMax", "brownForceMax", "gtpCount", "gtpTransMin", "gtpTransMax", "b2_Prob", "b4_Prob", "b3_Prob", "b1_Prob", "iterDura", "maxBreakIter" };
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty temporary folder.
        /// </summary>
        readonly string savePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public SimManagerTests()
        {
            // Makes relative paths such as SimInstanceFiles_1 resolve beside the test binaries.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Runs a batch of two trials with the typed input and returns each trial's record.
        /// </summary>
        string[][] RunBatch(string input, params string[] args)
        {
            Console.SetIn(new StringReader(input));
            Program.Main(args.Concat(new[] { "trialsCounts=2", "startTrials=100", "dataSavePathFinal=" + savePath, "dataSaveName=run" }).ToArray());
            Program.managers.ForEach(m => m.aProcess.WaitForExit());
            return new[] { 101, 102 }.Select(t => File.ReadAllLines(Path.Combine(savePath, "run_Tr_" + t + ".txt"))).ToArray();
        }

        [Fact]
        public void BatchStartsEachTrialInItsOwnFolderWithTheSettingsInOrder()
        {
            // Setting i gets the value i+1, so the record must list 1 to 15 in order.
            var records = RunBatch("Quit\n", runStartOrder.Select((name, i) => name + "=" + (i + 1)).ToArray());
            Assert.True(File.Exists(Path.Combine("SimInstanceFiles_1", "MTBTV1.exe")));
            Assert.True(File.Exists(Path.Combine("SimInstanceFiles_2", "MTBTV1.exe")));
            for (int t = 0; t < 2; t++)
            {
                var expected = Enumerable.Range(1, 15).Select(i => i.ToString()).Concat(new[] { savePath, "run_Tr_" + (101 + t), "Quit" });
                Assert.Equal(expected, records[t]);
            }
        }

        [Fact]
        public void TypedCommandsReachEveryTrial()
        {
            foreach (var record in RunBatch("Pause\nUnPause\nHello\nQuit\nQuit\n"))
                Assert.Equal(new[] { "Pause", "UnPause", "Quit" }, record.Skip(17));
        }

        [Fact]
        public void StartFailsWhenTheSimulatorClosesThePipe()
        {
            var manager = new SimManager(3, Directory.GetCurrentDirectory());
            manager.aProcess.StartInfo.FileName = "true";
            // Another client takes the trial's pipe but never writes, so the start is expected to
            // fail.
            Task.Run(() => new NamedPipeClientStream(".", "GameManagerPipe3").Connect());
            var start = Task.Run(() => manager.StartSimulations());
            // Wait wraps the IOException in an AggregateException.
            var error = Assert.Throws<AggregateException>(() => start.Wait(10000));
            Assert.IsType<IOException>(error.InnerException);

            // A simulator that exits without connecting stops the start too.
            var unconnected = new SimManager(4, Directory.GetCurrentDirectory());
            unconnected.aProcess.StartInfo.FileName = "true";
            var wait = Task.Run(() => unconnected.StartSimulations());
            Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => wait.Wait(10000)).InnerException);
        }
    }
}
