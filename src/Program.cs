using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace SensorFilesToCsv
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Regex numberUnsignedOrNegative = new Regex("[0-9]");

                foreach (string folderPath in Directory.GetDirectories("rawFiles", "*", SearchOption.AllDirectories))
                {
                    // Strips the leading "rawFiles" plus one separator (9 characters), so
                    // "rawFiles/a/b" mirrors to "csvFiles/a/b". Only subfolders are visited, never
                    // files directly in rawFiles.
                    string csvFolder = folderPath.Substring(9);

                    if (!Directory.Exists(String.Format("csvFiles/{0}", csvFolder)))
                        Directory.CreateDirectory(String.Format("csvFiles/{0}", csvFolder));

                    foreach (string filePath in Directory.GetFiles(folderPath, "*.txt"))
                    {
                        if (filePath.Contains("readme.txt"))
                            continue;

                        Console.WriteLine(String.Format("transforming file: {0}", filePath));

                        int startIndex = filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1;

                        // Drops the 4-character ".txt" extension, e.g. "run1.txt" becomes "run1".
                        string fileName = filePath.Substring(startIndex, filePath.Length - 4 - startIndex);

                        FileStream csvStream;

                        if (!File.Exists(String.Format("csvFiles/{0}/{1}.csv", csvFolder, fileName)))
                            csvStream = File.Create(String.Format("csvFiles/{0}/{1}.csv", csvFolder, fileName));
                        else
                            csvStream = File.Create(String.Format("csvFiles/{0}/{1}.csv", csvFolder, fileName));

                        using StreamReader rawFile = File.OpenText(filePath);
                        using StreamWriter csvFile = new StreamWriter(csvStream);

                        csvFile.WriteLine("timestamp;x;y;z;|V|;dx;dy;dz;d|V|");

                        int csvTimestamp = 0;
                        // double.MaxValue marks that no row has been read yet, so the first data
                        // row gets zero deltas.
                        double[] prevValues = { double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue };

                        while (rawFile.Peek() > 0)
                        {
                            //if line is empty, skip following code and read next line
                            string rawLine = rawFile.ReadLine();

                            if (rawLine.Length < 1)
                                continue;

                            //if line was a comment or doesn't start with a number, skip following code and read next line
                            if (rawLine.StartsWith("#") || (!rawLine.StartsWith("-") && !numberUnsignedOrNegative.IsMatch(rawLine.Substring(0, 1))))
                                continue;

                            //replace space by ; to get csv values
                            rawLine = rawLine.Replace(" ", ";");

                            // The first four fields are read as x, y, z and |V|.
                            string[] splittedLine = rawLine.Split(';');

                            //Calculate the difference to the previous values
                            if (prevValues[0] != double.MaxValue)
                            {
                                // Each delta is the current value minus the previous row's value,
                                // e.g. 2.0 after 1.5 gives 0.5.
                                rawLine += ";" + (double.Parse(splittedLine[0], System.Globalization.CultureInfo.InvariantCulture) - prevValues[0]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                                rawLine += (double.Parse(splittedLine[1], System.Globalization.CultureInfo.InvariantCulture) - prevValues[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                                rawLine += (double.Parse(splittedLine[2], System.Globalization.CultureInfo.InvariantCulture) - prevValues[2]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                                rawLine += (double.Parse(splittedLine[3], System.Globalization.CultureInfo.InvariantCulture) - prevValues[3]).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                rawLine += ";0;0;0;0";
                            }

                            // Updated only after the deltas are built, so they compare against the
                            // preceding data row.
                            prevValues[0] = double.Parse(splittedLine[0], System.Globalization.CultureInfo.InvariantCulture);
                            prevValues[1] = double.Parse(splittedLine[1], System.Globalization.CultureInfo.InvariantCulture);
                            prevValues[2] = double.Parse(splittedLine[2], System.Globalization.CultureInfo.InvariantCulture);
                            prevValues[3] = double.Parse(splittedLine[3], System.Globalization.CultureInfo.InvariantCulture);

                            // The timestamp is the data row index from 0, so skipped lines do not
                            // advance it.
                            rawLine = csvTimestamp.ToString() + ";" + rawLine;

                            // Runs after every value is parsed and formatted with the invariant
                            // culture, so the output uses decimal commas. This is also why fields
                            // are separated by ";" and not ",".
                            rawLine = rawLine.Replace(".", ",");

                            csvFile.WriteLine(rawLine);

                            csvTimestamp++;
                        }

                        csvFile.Close();
                        csvStream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception stops all remaining files, and only its message is printed.
                Console.WriteLine(e.Message);
            }

            Console.WriteLine("transformation finished");
            Console.ReadKey();
        }
    }
}
