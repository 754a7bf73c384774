/*
 * Appends debug lines to a text file named Verbose_debug_timing.txt in the working directory,
 * creating the file if it is missing.
 */
using System;

using System.IO;


namespace Agilent.SS.Framework.Visa
{
    public class Verbose_Debug_Timing
    {
        StreamWriter m_file = null;
        string m_name;

        public Verbose_Debug_Timing()
        {
            m_name = "Verbose_debug_timing.txt";

            if (!File.Exists(m_name))
            {
                File.Create(m_name).Close();
            }
            // Purge does nothing here because no writer is open yet. initialize then opens the
            // file for appending, shared with other readers and writers.
            Purge();
            initialize();
        }

        private void initialize()
        {
            FileStream txtfile = new FileStream(m_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            m_file = new StreamWriter(txtfile);

            if (m_file == null)
            {
                throw new System.ApplicationException("DEBUG: Failed to open a verbose log file.");
            }
        }

        public void debug_print(string s)
        {
            if (m_file != null)
            {
                m_file.WriteLine(s);
                // Flushes after each line so the text reaches the file at once.
                m_file.Flush();
            }
        }

        public void Purge()
        {
            if (m_file != null)
            {
                m_file.Close();
            }
            m_file = null;
        }
    }
}
