/*
 * Builds a plain-text error report from an exception plus an application name and version, and
 * adds live details about the operating system and the current process. The constructor stores
 * these inputs and flattens the exception chain into one message. The environment properties are
 * read again on each access, so ToString shows values from the moment it is called, not from when
 * the report was built. ToString lays the report out with format strings fetched by numeric id
 * through GetText.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Dravevio.NextGenAP.App.Diagnostics
{
    internal class ErrorReport
    {
        private string _title;

        private string _message;

        private string _stackTrace;

        private string _applicationName;

        private string _applicationVersion;

        public ErrorReport(string title, Exception exception, string applicationName, string applicationVersion)
        {
            Title = title;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
            // A null exception still gives a usable report, with Message and StackTrace left null.
            if (exception == null)
            {
                return;
            }
            Message = GetExceptionMessage(exception);
            StackTrace = exception.StackTrace;
        }

        public string OSVersion
        {
            get
            {
                return Environment.OSVersion.ToString();
            }
        }

        public long PrivateMemorySize
        {
            get
            {
                // This starts a fresh process query on every read, and the value is in bytes.
                return Process.GetCurrentProcess().PrivateMemorySize64;
            }
        }

        public bool Is64BitOperatingSystem
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        public bool Is64BitProcess
        {
            get
            {
                return Environment.Is64BitProcess;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public string StackTrace
        {
            get
            {
                return _stackTrace;
            }
            set
            {
                _stackTrace = value;
            }
        }

        /// <summary>
        /// Recurses down the InnerException chain. Each message is formatted together with the
        /// already-combined text of its inner exceptions. For example, an exception with two nested
        /// inners yields the outer message wrapping the middle one, which wraps the innermost. The
        /// recursion depth equals the length of the chain.
        /// </summary>
        private string GetExceptionMessage(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }
            string message = exception.Message;
            if (exception.InnerException != null)
            {
                message = string.Format(GetText(266), message, GetExceptionMessage(exception.InnerException));
            }
            return message;
        }

        /// <summary>
        /// The properties are read here, so the memory and OS values are current as of this call.
        /// AppendFormat renders a null Message or StackTrace as empty text rather than failing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(GetText(296), ApplicationName, ApplicationVersion);
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendFormat(GetText(330), OSVersion);
            builder.AppendLine();
            builder.AppendFormat(GetText(364), PrivateMemorySize);
            builder.AppendLine();
            builder.AppendFormat(GetText(412), Is64BitOperatingSystem);
            builder.AppendLine();
            builder.AppendFormat(GetText(450), Is64BitProcess);
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendFormat(GetText(498), Message);
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendFormat(GetText(526), StackTrace);
            return builder.ToString();
        }

        public string ApplicationName
        {
            get
            {
                return _applicationName;
            }
            set
            {
                _applicationName = value;
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return _applicationVersion;
            }
            set
            {
                _applicationVersion = value;
            }
        }

        /// <summary>
        /// All report wording comes through this lookup, using ids passed to
        /// StringTable.Texts.GetString.
        /// </summary>
        private static string GetText(int id)
        {
            return StringTable.Texts.GetString(id);
        }
    }
}
