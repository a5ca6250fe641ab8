// Stand-in for the TracerX logging library, which no package registry serves. It keeps only the
// members FileSureCommon calls and writes each line to System.Diagnostics.Trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TracerX
{
    public class Logger
    {
        private static readonly Dictionary<string, Logger> s_loggers = new Dictionary<string, Logger>();

        public string Name { get; private set; }

        private Logger(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns the one Logger of that name, creating it on first use.
        /// </summary>
        public static Logger GetLogger(string name)
        {
            lock (s_loggers)
            {
                Logger logger;
                if (!s_loggers.TryGetValue(name, out logger))
                {
                    logger = new Logger(name);
                    s_loggers.Add(name, logger);
                }
                return logger;
            }
        }

        public void Info(params object[] items)
        {
            Write("INFO", items);
        }

        public void Error(params object[] items)
        {
            Write("ERROR", items);
        }

        /// <summary>
        /// Logs entry to the calling method; disposing the result logs its exit.
        /// </summary>
        public CallEnder InfoCall()
        {
            string method = new StackFrame(1).GetMethod().Name;
            Write("INFO", new object[] { "Entering " + method });
            return new CallEnder(this, method);
        }

        private void Write(string level, object[] items)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}: {3}", DateTime.Now.ToString("s"), level, Name, string.Concat(items)));
        }

        public class CallEnder : IDisposable
        {
            private readonly Logger m_logger;
            private readonly string m_method;

            internal CallEnder(Logger logger, string method)
            {
                m_logger = logger;
                m_method = method;
            }

            public void Dispose()
            {
                m_logger.Info("Leaving ", m_method);
            }
        }
    }
}
