/*
 * Launches one simulator process per trial and exchanges text lines with it over a named pipe. The
 * constructor copies the compiled build folder from the current directory into a per-trial folder
 * under startPath, then prepares the process and a pipe server whose name ends in the trial
 * number. Nothing runs until StartSimulations, which starts the process, waits for the connection
 * and then for the lines SimReady, ConfigComplete and PauseThreadReady in turn. Between the first
 * two it sends the parameters from SimParametersMT. PauseQuit then sends control words on the same
 * writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;

using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;


namespace MicroTubule_FrontEnd
{
    public class SimManager
    {
        /// <summary>
        /// assignedTrial is startTrials plus trialNumber and is set in StartSimulations. For
        /// example, startTrials 10 and trialNumber 3 give 13, and the data name ends in "_Tr_13".
        /// </summary>
        public int trialNumber, processID, assignedTrial;
        public Process aProcess;
        public NamedPipeServerStream pipeServerGameManager;
        public StreamWriter sw;
        public StreamReader sr;
        public string newFolderName = "";
        public string destFolderName = "";
        public string sourceFolderName = "";
        /// <summary>
        /// Makes PauseQuit write "Quit" and close the pipe only on the first quit request.
        /// </summary>
        private bool quitAllowed = true;

        public SimManager(int rcvdTrial, string startPath)
        {
            trialNumber = rcvdTrial;
            // The trailing backslash makes Replace in CreateFileCopies swap the whole prefix.
            // Trial 2 with startPath Runs gives the destination Runs\SimInstanceFiles_2\.
            sourceFolderName = Directory.GetCurrentDirectory() + "\\UnityCompile\\";
            newFolderName = "SimInstanceFiles_" + trialNumber.ToString();
            destFolderName = startPath + "\\" + newFolderName + "\\";
            CreateFileCopies();
            InitializeSimulatorProcess();
            
        }
        /// <summary>
        /// Every subdirectory is created before the files are copied, so each File.Copy target
        /// folder already exists. Files are overwritten, so rerunning a trial number refreshes its
        /// copy.
        /// </summary>
        void CreateFileCopies()
        {
            //Create destination folder
            Directory.CreateDirectory(destFolderName);  
            // get all of the subdirectories
            foreach (string dirPath in Directory.GetDirectories(sourceFolderName, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourceFolderName, destFolderName));

            // copy all of the files from the source to destination
            foreach (var filePath in Directory.GetFiles(sourceFolderName, "*.*", SearchOption.AllDirectories))
                File.Copy(filePath, filePath.Replace(sourceFolderName, destFolderName), true);
            
        }

        void InitializeSimulatorProcess()
        {
            aProcess = new Process();
            aProcess.StartInfo.FileName = destFolderName + "\\MTBTV1.exe";
            // The trial number is the only argument and also the pipe name suffix, for example
            // "GameManagerPipe3".
            aProcess.StartInfo.Arguments = $"{trialNumber.ToString()}";
            Console.WriteLine("Opened Pipe");
            // One InOut stream carries both directions. Parameters and commands go out through sw,
            // and handshake lines come in through sr.
            pipeServerGameManager = new NamedPipeServerStream("GameManagerPipe"+ trialNumber.ToString(), PipeDirection.InOut);
            sw = new StreamWriter(pipeServerGameManager);
            sr = new StreamReader(pipeServerGameManager);
        }
        public void StartSimulations()
        {
            aProcess.Start();
            Thread.Sleep(500);
            assignedTrial = SimParametersMT.startTrials + trialNumber;
            Console.WriteLine("Waiting for connection");
            // The wait is checked every half second, so it stops if the simulator exits before it
            // connects.
            var connection = pipeServerGameManager.WaitForConnectionAsync();
            // Wait(500) returns false on timeout, so HasExited is checked every half second until
            // a client connects.
            while (!connection.Wait(500))
                if (aProcess.HasExited) throw new IOException("Simulator exited before connecting");
            // Set before RunStart so each parameter line is sent at once instead of staying in the
            // buffer.
            sw.AutoFlush = true;

            // The loop blocks until the expected line arrives and skips any other lines; a null at
            // end of stream throws an IOException, so it stops if the pipe closes.
            while ((sr.ReadLine() ?? throw new IOException("Pipe closed before SimReady")) != "SimReady") { }
            Console.WriteLine("Connection Made");
            // Parameters are sent only after SimReady and before waiting for ConfigComplete.
            RunStart(trialNumber, sw);
            while ((sr.ReadLine() ?? throw new IOException("Pipe closed before ConfigComplete")) != "ConfigComplete") { }
            while ((sr.ReadLine() ?? throw new IOException("Pipe closed before PauseThreadReady")) != "PauseThreadReady") { }
        }
        /// <summary>
        /// Writes 17 lines in a fixed order, with the probabilities ordered b2, b4, b3, b1.
        /// Changing the order or count shifts which value lands on each line the simulator
        /// receives.
        /// </summary>
        private void RunStart(int trial, StreamWriter sw)
        {
            //Writes to the simulation program the starting parameters.
            sw.WriteLine(SimParametersMT.mtLength);
            sw.WriteLine(SimParametersMT.dimerCount);
            sw.WriteLine(SimParametersMT.dimerAffinityLevel);
            sw.WriteLine(SimParametersMT.deHydMin);
            sw.WriteLine(SimParametersMT.deHydMax);
            sw.WriteLine(SimParametersMT.brownForceMax);
            sw.WriteLine(SimParametersMT.gtpCount);
            sw.WriteLine(SimParametersMT.gtpTransMin);
            sw.WriteLine(SimParametersMT.gtpTransMax);
            sw.WriteLine(SimParametersMT.b2_Prob);
            sw.WriteLine(SimParametersMT.b4_Prob);
            sw.WriteLine(SimParametersMT.b3_Prob);
            sw.WriteLine(SimParametersMT.b1_Prob);
            sw.WriteLine(SimParametersMT.iterDura);
            sw.WriteLine(SimParametersMT.maxBreakIter);
            sw.WriteLine(SimParametersMT.dataSavePathFinal);
            sw.WriteLine(SimParametersMT.dataSaveName + "_Tr_" + assignedTrial.ToString());
        }

        /// <summary>
        /// Only the exact strings "Pause", "UnPause" and "Quit" send anything; any other status
        /// does nothing.
        /// </summary>
        public void PauseQuit(string status)
        {
            if (status == "Pause")
            {
                sw.WriteLine("Pause");
            }
            else if (status == "UnPause")
            {
                sw.WriteLine("UnPause");
            }
            else if (status == "Quit")
            {
                 if (quitAllowed == true)
                { 
                    quitAllowed = false;
                    sw.WriteLine("Quit");
                    // Closing the server stream after "Quit" ends the connection, and quitAllowed
                    // stays false, so later quits are ignored.
                    pipeServerGameManager.Close();
                }
            }
            else { }
        }
    }
}
