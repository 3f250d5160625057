using System;
using System.Diagnostics;

namespace KnowSEnsor
{
    // This is a simple Logger
    class Logger
    {
        private string class_name;

        public Logger(string class_name)
        {
            this.class_name = class_name;
        }

        /// <summary>
        /// Timestamped only on Trace; the console copy has just the class name prefix.
        /// </summary>
        public void log(string text)
        {
            Trace.WriteLine(DateTime.Now.ToString() + " " + class_name + "> " + text);
            Console.WriteLine(class_name + "> " + text);
        }

        /// <summary>
        /// Writes the message and the stack trace as two separate entries to both Trace and the
        /// console.
        /// </summary>
        public void log(Exception ex)
        {
            Trace.WriteLine(DateTime.Now.ToString() + " " + class_name + "> " + ex.Message);
            Console.WriteLine(class_name + "> " + ex.Message);
            Trace.WriteLine(DateTime.Now.ToString() + " " + class_name + "> " + ex.StackTrace);
            Console.WriteLine(class_name + "> " + ex.StackTrace);
        }

        public void br()
        {
            Trace.WriteLine("---------------------------------------------------------------");
        }
    }
}
