using System;
using System.Collections.Generic;
using System.IO;

namespace MicroTubule_FrontEnd
{
    /// <summary>
    /// Starts a batch: each name=value argument sets the SimParametersMT field of that name, each
    /// trial gets a SimManager, and every typed line (Pause, UnPause, Quit) goes to every trial.
    /// </summary>
    public class Program
    {
        public static List<SimManager> managers;

        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                string[] nameValue = arg.Split(new[] { '=' }, 2);
                var field = typeof(SimParametersMT).GetField(nameValue[0]);
                field.SetValue(null, Convert.ChangeType(nameValue[1], field.FieldType));
            }
            managers = new List<SimManager>();
            for (int trial = 1; trial <= SimParametersMT.trialsCounts; trial++)
            {
                var manager = new SimManager(trial, Directory.GetCurrentDirectory());
                manager.StartSimulations();
                managers.Add(manager);
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                foreach (var manager in managers)
                    manager.PauseQuit(line);
            }
        }
    }
}
