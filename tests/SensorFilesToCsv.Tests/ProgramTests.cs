/*
 * runs the built converter as a separate process inside a fresh temp folder and checks the
 * semicolon-separated files it writes under csvFiles from the space-separated lines seeded under
 * rawFiles, plus its console output. Each test seeds files with WriteRawFile, calls RunProgram,
 * then reads results through ReadCsvFile; the constructor creates the folder and Dispose deletes
 * it with all contents
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SensorFilesToCsv.Tests
{
    public class ProgramTests : IDisposable
    {
        const string Header = "timestamp;x;y;z;|V|;dx;dy;dz;d|V|";

        //a fresh folder per test, as xunit makes a new instance for each
        readonly string workFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            Directory.CreateDirectory(workFolder);
        }

        public void Dispose()
        {
            Directory.Delete(workFolder, true);
        }

        //starts the built program in the work folder as a user would, with no console to wait on for the closing key
        string RunProgram()
        {
            // the program dll sits beside the test assembly, and the quotes keep a path with
            // spaces as one argument
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", String.Format("\"{0}\"", Path.Combine(AppContext.BaseDirectory, "SensorFilesToCsv.dll")));
            startInfo.WorkingDirectory = workFolder;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (Process program = Process.Start(startInfo))
            {
                // closing stdin gives the program end of input, so a wait for a key returns at
                // once
                program.StandardInput.Close();
                // stderr is drained in the background so a full error pipe cannot stall the
                // program while stdout is read to its end
                program.StandardError.ReadToEndAsync();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return output;
            }
        }

        void WriteRawFile(string relativePath, params string[] lines)
        {
            string path = Path.Combine(workFolder, "rawFiles", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        string[] ReadCsvFile(string relativePath)
        {
            return File.ReadAllLines(Path.Combine(workFolder, "csvFiles", relativePath));
        }

        [Fact]
        public void ConvertsRawFilesOfEveryFolderToCsvFiles()
        {
            WriteRawFile("walk/acc1.txt", "# sensor log", "x y z |V|", "", "1 2 3 4", "1.5 2.25 2 5", "-0.5 2.25 3 4.5");
            WriteRawFile("walk/readme.txt", "1 2 3 4");
            WriteRawFile("walk/deep/acc2.txt", "0.25 -1 0 1", "", "2 -1 0.5 1");

            string output = RunProgram();

            // the first row's deltas are zero; then dx = 1.5 - 1 = 0,5 and d|V| = 5 - 4 = 1, next
            // dx = -0.5 - 1.5 = -2, with comma decimals; comment, blank and text lines give no
            // rows nor advance the timestamp
            Assert.Equal(new[] { Header, "0;1;2;3;4;0;0;0;0", "1;1,5;2,25;2;5;0,5;0,25;-1;1", "2;-0,5;2,25;3;4,5;-2;0;1;-0,5" }, ReadCsvFile("walk/acc1.csv"));
            Assert.Equal(new[] { Header, "0;0,25;-1;0;1;0;0;0;0", "1;2;-1;0,5;1;1,75;0;0,5;0" }, ReadCsvFile("walk/deep/acc2.csv"));
            // readme.txt holds a valid data line yet gets no csv, so files are picked by name, not
            // content
            Assert.False(File.Exists(Path.Combine(workFolder, "csvFiles", "walk", "readme.csv")));
            Assert.Contains("transformation finished", output);
        }

        [Fact]
        public void RerunWithShorterRawFileLeavesNoOldLines()
        {
            WriteRawFile("walk/acc1.txt", "1 2 3 4", "2 3 4 5", "3 4 5 6");
            RunProgram();
            WriteRawFile("walk/acc1.txt", "1 2 3 4");

            RunProgram();

            // the second run must replace the three-row csv, not write over its start
            Assert.Equal(new[] { Header, "0;1;2;3;4;0;0;0;0" }, ReadCsvFile("walk/acc1.csv"));
        }

        [Fact]
        public void MissingRawFilesFolderPrintsTheFailureAndFinishes()
        {
            string output = RunProgram();

            Assert.Contains("Could not find a part of the path", output);
            Assert.Contains("rawFiles", output);
            Assert.Contains("transformation finished", output);
            Assert.False(Directory.Exists(Path.Combine(workFolder, "csvFiles")));
        }
    }
}
