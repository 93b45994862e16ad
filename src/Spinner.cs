/*
 * Draws a one-character console spinner. Each Start call writes the next of four characters, then
 * moves the cursor back one column, so repeated calls keep overwriting the same spot. The counter
 * persists between calls; Reset rewinds it, and Start can jump to a chosen step.
 */
using System;
using System.IO;
using System.Threading;

namespace Talvavan.PCATCli
{
    public class Spinner
    {
        int counter = 0;
        bool disable = false;

        public Spinner()
        {
            counter = 0;
            disable = false;
        }


        public void Reset()
        {
            counter = 0;
        }

        public void Start(int customCounter = -1)
        {
            try
            {
                // -1 means "advance one step"; any other argument sets the step directly.
                if (customCounter != -1)
                    counter = customCounter;
                else counter++;

                // Plain calls after Reset run 1,2,3,4 as '-', '\', '|', '/'; step 4 wraps counter
                // to 0, keeping it bounded.
                switch (counter % 4)
                {
                    case 0:
                        Console.Write("/");
                        counter = 0;
                        break;
                    case 3:
                        Console.Write("|");
                        break;
                    case 2:
                        Console.Write("\\");
                        break;
                    case 1:
                        Console.Write("-");
                        break;
                }

                Thread.Sleep(10);
                // At column 0 the cursor stays put rather than moving to a negative position.
                Console.SetCursorPosition((Console.CursorLeft > 0) ? Console.CursorLeft - 1 : Console.CursorLeft,
                    Console.CursorTop);
            }
            catch (Exception ex)
            {
                // IOException from console calls is dropped silently; other exceptions are logged.
                if (ex is IOException)
                    return;
                Logging.Logger.LogException(ex, "Exception in Spinner.Start()");
            }
        }
    }
}
