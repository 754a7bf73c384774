/*
 * Wraps SCPI commands as objects that send themselves through an InstrumentConnection. A
 * ScpiCommand is either a text command or a command with a binary block, fixed by the constructor
 * that built it, and Send picks the matching connection method. ScpiCommands keeps an ordered list
 * of these, grows through Add or the + operators, and sends them in order until one fails.
 */
using System;

namespace Agilent.SS.Framework.Visa
{
    public class ScpiCommand
    {
        public enum Type { STD_CMD, IEEE_Block };
        private string m_cmd;
        private byte[] m_binBlock;
        private Type m_type;

        public ScpiCommand(string cmd)
        {
            m_cmd = cmd;
            m_type = Type.STD_CMD;
        }

        ~ScpiCommand()
        {
            // The finalizer only drops the references to the command text and block.
            DiposeMe();
        }
        internal void DiposeMe()
        {
            // After this call cmd and block are null, so a later Send passes null to the
            // connection.
            m_cmd = null;
            m_binBlock = null;
        }
        public ScpiCommand(string cmd, byte[] block)
        {
            m_cmd = cmd;
            m_binBlock = block;
            m_type = Type.IEEE_Block;
        }

        public string cmd
        {
            get { return m_cmd; }
        }

        public byte[] block
        {
            get { return m_binBlock; }
        }

        public Type cmdType
        {
            get { return m_type; }
        }

        public bool Send(InstrumentConnection nav)
        {
            if(nav == null)
                return false;
            bool ret = false;
            switch (cmdType)
            {
                case Type.STD_CMD:
                    // Text commands go through the single-command sender, which waits for *OPC?
                    // after each command.
                    ret = nav.SendCmdsToESG(cmd);
                    break;
                case Type.IEEE_Block:
                    ret = nav.SendIEEEblock(cmd, block);
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Not supported for ScpiCommand.Type.IEEE_Block mode.
        /// </summary>
        /// <param name="nav"></param>
        /// <returns></returns>
        public string SendQuery(InstrumentConnection nav)
        {
            if (nav == null)
                return "";
            // Sends cmd as a query whatever the type, ignoring any block. A null connection gives
            // an empty string.
            return nav.SendQueryCmdToESG(cmd);
        }
    }

    public class ScpiCommands
    {
        protected System.Collections.ArrayList m_list;
        protected System.Collections.IEnumerator m_enumerator;

        public ScpiCommands()
        {
            m_list = new System.Collections.ArrayList();
            m_list.Clear();
        }

        public void DisposeMe()
        {
            if (m_list != null)
            {
                // Clears every command's fields but leaves the commands in the list. Commands
                // shared with another collection through Add(ScpiCommands) are cleared there too.
                foreach (ScpiCommand cmd in m_list)
                {
                    cmd.DiposeMe();
                }
            }
        }

        public void Add(string cmd)
        {
            m_list.Add(new ScpiCommand(cmd));
        }

        public void Add(string cmd, byte[] block)
        {
            m_list.Add(new ScpiCommand(cmd, block));
        }

        public void Add(ScpiCommand scpiCmd)
        {
            m_list.Add(scpiCmd);
        }

        public void Add(ScpiCommands cmds)
        {
            // Copies references rather than commands, so both collections hold the same
            // ScpiCommand objects.
            m_list.AddRange(cmds.m_list);
        }

        public void Clear()
        {
            m_list.Clear();
        }

        //operator overloads
        public static ScpiCommands operator +(ScpiCommands A, string B)
        {
            // The operators change A and return it, so c = a + "X" also adds "X" to a.
            A.Add(B);
            return A;
        }

        public static ScpiCommands operator +(ScpiCommands A, ScpiCommand B)
        {
            A.Add(B);
            return A;
        }

        public static ScpiCommands operator +(ScpiCommands A, ScpiCommands B)
        {
            A.Add(B);
            return A;
        }

        //list handling
        public int prepareToSend()
        {
            // Stores an enumerator for later use; ArrayList invalidates it if the list changes
            // afterward.
            m_enumerator = m_list.GetEnumerator();
            return m_list.Count;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        public ScpiCommand this[int index]
        {
            get { return (ScpiCommand)m_list[index]; }
        }

        public int Length
        {
            get { return m_list.Count; }
        }

        public bool Send(InstrumentConnection nav)
        {
            // Stops at the first failure: with three commands where the second fails, the third is
            // never sent and the result is false. An empty list returns true.
            foreach (ScpiCommand cmd in this)
            {
                if (!cmd.Send(nav))
                    return false;
            }
            return true;
        }
    }
}
