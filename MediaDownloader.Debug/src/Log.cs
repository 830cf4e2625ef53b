using System;
using System.IO;
using System.Text;
using System.IO.IsolatedStorage;

namespace MediaDownloader.Debug
{
    /// <summary>
    /// Saves debugging information in the 'Exceptions.txt' file in isolated storage.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Saves a formatted string of the exception to the error log.
        /// </summary>
        /// <param name="ex">Exception to be logged.</param>
        public static void Error(Exception ex)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // OpenFile does not create folders, so the folder must exist before the file is
                // opened.
                if (!userStore.DirectoryExists("Debug"))
                {
                    userStore.CreateDirectory("Debug");
                }

                // Append creates the file when it is absent and keeps earlier entries, so the log
                // only ever grows.
                using (IsolatedStorageFileStream stream = userStore.OpenFile("Debug\\Exceptions.txt", FileMode.Append))
                {
                    // Disposing the writer flushes the entry and closes the stream before the
                    // store is released.
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(Log.FormatException(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Save the Error's info to the error log.
        /// </summary>
        /// <param name="error">Anything that has a ToString method which returns a message worth saving.</param>
        public static void Error(object error)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Same layout and append rules as the exception overload, so both write to one
                // shared log.
                if (!userStore.DirectoryExists("Debug"))
                {
                    userStore.CreateDirectory("Debug");
                }

                using (IsolatedStorageFileStream stream = userStore.OpenFile("Debug\\Exceptions.txt", FileMode.Append))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // A null error throws here, after the folder has already been created.
                        writer.WriteLine(error.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Reads the entirety of the error log.
        /// </summary>
        /// <returns>All text within the error log.</returns>
        public static string GetErrorLog()
        {
            // Starts empty so that callers get "" rather than null when there is no log.
            string content = string.Empty;
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A missing folder means nothing was ever logged, so an empty string is returned.
                if (userStore.DirectoryExists("Debug"))
                {
                    try
                    {
                        using (IsolatedStorageFileStream stream = userStore.OpenFile("Debug\\Exceptions.txt", FileMode.Open))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                content = reader.ReadToEnd();
                            }
                        }
                    }
                    catch (FileNotFoundException){}
                }
            }

            return content;
        }

        /// <summary>
        /// Accepts a trace statement; trace statements are currently not saved.
        /// </summary>
        /// <param name="trace">Object that needs to be traced.</param>
        public static void Trace(object trace)
        {
        }

        /// <summary>
        /// Accepts a debug statement; debug statements are currently not saved.
        /// </summary>
        /// <param name="debug">Object that needs to be debugged.</param>
        public static void Debug(object debug)
        {
        }

        /// <summary>
        /// Formats an exception so that it's easier to read.
        /// </summary>
        /// <param name="exception">Exception to be formatted.</param>
        /// <returns>A formatted string containing the info stored in the <paramref name="exception"/></returns>
        public static string FormatException(Exception exception)
        {
            StringBuilder builder = new StringBuilder();
            // Each Data entry becomes one "key:   value" line; these lines fill slot {2} of the
            // report.
            foreach (System.Collections.DictionaryEntry info in exception.Data)
            {
                builder.AppendLine(string.Format("{0}:   {1}", info.Key, info.Value));        
            }

            string format = "{0}   {1}" + Environment.NewLine +
                            "{2}{3}" + Environment.NewLine +
                            "{4}" + Environment.NewLine;

            // Slot {2} ends with a line break, the Data lines' own or the placeholder's, so the type
            // name in slot {3} starts its own line.
            return string.Format(format,
                                 DateTime.Now,
                                 exception.Message,
                                 builder.Length != 0 ? builder.ToString() : "No additional exception info" + Environment.NewLine,
                                 exception.GetType(),
                                 exception.StackTrace);
        }
    }
}
