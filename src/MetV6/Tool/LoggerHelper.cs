/*
 * Forwards each message, with an optional exception, to an NLog logger at the matching level from
 * Trace to Fatal. Where the output ends up depends entirely on the NLog configuration in force
 * when the call is made.
 */
using NLog;
using System;

namespace MetV6.Tool
{
    public class LoggerHelper
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static LoggerHelper? _obj;
        /// <summary>
        /// Until an instance is assigned through the setter, each read builds a new LoggerHelper,
        /// so callers get a fresh wrapper on every access rather than one shared object.
        /// </summary>
        public static LoggerHelper _
        {
            get { return _obj ?? new LoggerHelper(); }
            set { _obj = value; }
        }

        public void Debug(string msg)
        {
            _logger.Debug(msg);
        }
        /// <summary>
        /// The overloads that take an exception pass it first, as NLog's exception overloads
        /// expect, so the exception is recorded alongside the message.
        /// </summary>
        public void Debug(string msg, Exception err)
        {
            _logger.Debug(err, msg);
        }
        public void Info(string msg)
        {
            _logger.Info(msg);
        }
        public void Info(string msg, Exception err)
        {
            _logger.Info(err, msg);
        }
        public void Warn(string msg)
        {
            _logger.Warn(msg);
        }
        public void Warn(string msg, Exception err)
        {
            _logger.Warn(err, msg);
        }
        public void Trace(string msg)
        {
            _logger.Trace(msg);
        }
        public void Trace(string msg, Exception err)
        {
            _logger.Trace(err, msg);
        }
        public void Error(string msg)
        {
            _logger.Error(msg);
        }
        public void Error(string msg, Exception err)
        {
            _logger.Error(err, msg);
        }
        public void Fatal(string msg)
        {
            _logger.Fatal(msg);
        }
        public void Fatal(string msg, Exception err)
        {
            _logger.Fatal(err, msg);
        }
    }
}
