// TVTBooking: starts the room-booking engine. bookingSystem in mode 0 reads the booking elements,
// buildings and rooms from the database and starts its cycle (one worker per building reading the
// jobs folder, synchronising the rooms with their calendars and writing the booking files, plus the
// sensor and Google synchro tasks); it runs until Ctrl+C, then the workers are stopped.
using System;
using System.Threading;
using QuaviZo.booking;

namespace TVTBooking
{
    class Program
    {
        // args: [TVToolsDir [localDir]] (default: the current folder)
        static int Main(string[] args)
        {
            string TVToolsDir = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            string localDir = args.Length > 1 ? args[1] : TVToolsDir;
            bookingSystem bs = new bookingSystem(TVToolsDir, localDir, 0, "");
            if (!bs.success)
            {
                Console.Error.WriteLine("TVTBooking: cannot start: " + bs.error);
                return 1;
            }
            Console.WriteLine("TVTBooking: running, Ctrl+C stops");
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            bs.arreteTasks();
            return 0;
        }
    }
}
