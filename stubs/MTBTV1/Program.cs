// Stand-in for MTBTV1.exe, the simulator: a separate compiled Unity program that is not rebuilt
// here. It answers SimManager's pipe exchange and records every line it receives, so that one can
// see what each trial got.
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;

namespace MTBTV1
{
    class Program
    {
        static void Main(string[] args)
        {
            var pipe = new NamedPipeClientStream(".", "GameManagerPipe" + args[0], PipeDirection.InOut);
            pipe.Connect();
            var sr = new StreamReader(pipe);
            var sw = new StreamWriter(pipe) { AutoFlush = true };
            sw.WriteLine("SimReady");
            var lines = new List<string>();
            for (int i = 0; i < 17; i++)
                lines.Add(sr.ReadLine());
            sw.WriteLine("ConfigComplete");
            sw.WriteLine("PauseThreadReady");
            string line = "";
            while (line != "Quit" && (line = sr.ReadLine()) != null)
                lines.Add(line);
            // The last two configuration lines are dataSavePathFinal and the save name.
            File.WriteAllLines(Path.Combine(lines[15], lines[16] + ".txt"), lines);
        }
    }
}
