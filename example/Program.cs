/*
 * A command-line example with two modes, chosen by the first of exactly three arguments. The
 * engine mode opens a session on a project and prints a set, a scalar and a parameter. It then
 * changes all three, calls updateData and prints them again, and finally runs a procedure with
 * that procedure's own argument objects. The jobs mode connects to a job server and uploads a
 * temporary file. It then schedules a job that calls a procedure with two parameters, prints its
 * events until it finishes or times out, lists the current jobs, and downloads the file back to
 * compare it with the upload.
 */
using System;
using Bravoza;
using com.bravoza.pro.api;

namespace Example
{
    /// <summary>
    /// What a caller of the SDK writes:
    ///   example engine LOCATION PROJECT   LOCATION: an engine folder, or tcp://HOST:PORT of a running engine
    ///   example jobs ENDPOINT USER        ENDPOINT: tcp://HOST:PORT or ws://HOST:PORT of a job server
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns 0 after either mode and 2 for any other argument list, such as a known command
        /// with two arguments. An exception thrown inside a mode is not caught here, so it ends the
        /// process rather than giving a return code.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "engine")
            {
                runEngine(args[1], args[2]);
                return 0;
            }
            if (args.Length == 3 && args[0] == "jobs")
            {
                runJobs(args[1], args[2]);
                return 0;
            }
            Console.Error.WriteLine("usage: example engine ENGINE-FOLDER|tcp://HOST:PORT PROJECT-FILE");
            Console.Error.WriteLine("       example jobs tcp://HOST:PORT|ws://HOST:PORT USER");
            return 2;
        }

        private static void runEngine(string location, string project)
        {
            IConfig config = BRAVOZA.createDefaultConfig();
            // The engine's host program is shipped beside this program.
            config.HostFolder = AppContext.BaseDirectory;
            // The session is opened before the try, so the finally block closes it even when a
            // read, write or procedure run throws.
            ISession session = BRAVOZA.openSession(location, project, config);
            try
            {
                ISetData cities = session.openSet("Cities");
                IScalarData rate = session.openScalar("Rate");
                IMultiDimData distance = session.openMultiDim("Distance");
                printSet(cities);
                Console.WriteLine("Rate = " + rate.Double);
                // printParameter prints only the first two labels of each tuple, so the output
                // suits a two-dimensional parameter such as Distance.
                printParameter(distance);

                cities.add("Maastricht");
                if (cities.contains("Groningen"))
                {
                    cities.remove("Groningen");
                }
                // The new value is computed from the scalar's current double value, so a rate of
                // 1.5 becomes 3.0.
                rate.setValue(rate.Double * 2);
                distance.setValue(new Bravoza.Tuple("Amsterdam", "Maastricht"), 213.0);
                // All the changes above come before updateData, and the second round of printing
                // comes after it, so it shows the data as read after that call.
                session.updateData();
                printSet(cities);
                Console.WriteLine("Rate = " + rate.Double);
                printParameter(distance);

                IProcedure solve = session.openProcedure("Solve");
                // The array has one slot per argument of Solve and is filled with the procedure's
                // own argument objects, so run gets whatever values those hold. With no arguments,
                // the array is empty.
                IData[] arguments = new IData[solve.getNumberOfArguments()];
                for (int i = 0; i < arguments.Length; i++)
                {
                    arguments[i] = solve.getArgument(i);
                }
                Console.WriteLine("Solve returned " + solve.run(arguments));
            }
            finally
            {
                session.close();
            }
        }

        private static void runJobs(string endpoint, string user)
        {
            // The connection is made before the try, so a failed connection leaves nothing to
            // close and no temporary file to delete.
            Server server = Server.createConnection(new ServerConfig(user, "", "example", endpoint));
            string input = System.IO.Path.GetTempFileName();
            // The download target is derived from the input path, so the finally block knows both
            // paths. File.Delete does not throw for a path that was never created.
            string output = input + ".back";
            try
            {
                System.IO.File.WriteAllText(input, "input of the example job");
                server.uploadLocalFileToStorage(input, "example/input/data.txt");
                Console.WriteLine("uploaded " + input);

                JobInteractor interactor = new JobInteractor(100);
                ProcedureCall call = new ProcedureCall("Solve", new Parameter(2.5), new StringParameter("fast"));
                Job job = server.scheduleJob(new JobConfig("Sample", "1.0", "example job", call), interactor);
                InteractiveJobEvent e;
                while ((e = interactor.waitForEvent(TimeSpan.FromSeconds(30))) != InteractiveJobEvent.Finished && e != InteractiveJobEvent.TimeOut)
                {
                    Console.WriteLine("event: " + e);
                }
                Console.WriteLine("event: " + e);
                job.refresh();
                foreach (Job listed in server.getCurrentJobs())
                {
                    Console.WriteLine(listed);
                }

                // The file is downloaded from the same storage path it was uploaded to, so the
                // comparison below prints True when the round trip kept the text unchanged.
                server.downloadStorageFileToLocalFile("example/input/data.txt", output);
                Console.WriteLine("downloaded " + output + ", equal to the upload: "
                    + (System.IO.File.ReadAllText(output) == System.IO.File.ReadAllText(input)));
            }
            finally
            {
                // The connection is closed and both local files are deleted even when scheduling,
                // waiting or the transfer throws.
                server.closeConnection();
                System.IO.File.Delete(input);
                System.IO.File.Delete(output);
            }
        }

        private static void printParameter(IMultiDimData parameter)
        {
            Console.WriteLine(parameter.Name + ":");
            IIterator it = parameter.createIterator();
            while (it.next())
            {
                ITuple tuple = it.Tuple;
                // Each tuple is printed as its two labels with the entry's double value, for
                // example "  (Amsterdam, Maastricht) = 213".
                Console.WriteLine("  (" + tuple[0].Label + ", " + tuple[1].Label + ") = " + it.Double);
            }
            it.close();
        }

        private static void printSet(ISetData set)
        {
            // The name and cardinality start the line, and each label is appended after a space.
            // The newline comes only after the iterator is closed.
            Console.Write(set.Name + " (" + set.Cardinality + "):");
            ISetIterator it = set.createIterator();
            // A single element object is created once and refilled by getElement on each step,
            // rather than a new element being made per entry.
            IElement element = it.createElement();
            while (it.next())
            {
                it.getElement(element);
                Console.Write(" " + element.Label);
            }
            it.close();
            Console.WriteLine();
        }
    }
}
