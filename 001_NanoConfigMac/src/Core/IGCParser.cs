/*
 * Moves the Nano's declaration between an ASCII stream and SeeYouStructure objects. Parse builds a
 * fresh Flight and TaskLX, passes each line starting with H to the flight decoder and each line
 * starting with C to the task decoder, and skips all other lines. Write encodes the flight first,
 * then the task.
 */
using System;
using System.IO;
using System.Text;
using SeeYouStructure;
using SeeYouStructure.FlightImplementation;

namespace NanoConfig.Core
{
    /// <summary>
    /// Reads and writes the Nano's declaration: the IGC H records of the flight and the C records of the task.
    /// </summary>
    public static class IGCParser
    {
        public static void Parse(Stream stream, out Flight flight, out ITaskLX task)
        {
            flight = new Flight();
            task = new TaskLX();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("H"))
                    SeeYouStructure.IGCParser.DecodeHRecord(flight, line);
                else if (line.StartsWith("C"))
                    SeeYouStructure.IGCParser.DecodeCRecord(task, line);
            }
        }

        public static void Write(Stream stream, Flight flight, ITaskLX task)
        {
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII);
            SeeYouStructure.IGCParser.EncodeHRecord(writer, flight);
            if (task.Takeoff != null && task.Landing != null)
                SeeYouStructure.IGCParser.EncodeCRecord(writer, task);
            // The writer is never disposed, because disposing it would close the caller's stream,
            // so without this flush buffered text may never reach the stream.
            writer.Flush();
        }
    }
}
