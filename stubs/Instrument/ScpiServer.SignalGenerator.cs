// Stand-in instrument, signal generator part: the few commands of a vector signal generator that the
// settings store does not cover: the selected ARB file answered as a quoted string, and appending a block
// to a stored file. No rebuild of any firmware.
namespace InstrumentStandIn
{
    using System;

    public partial class ScpiServer
    {
        private void HandleSignalGenerator(ScpiCommandLine cmd, ref byte[] reply, ref bool handled)
        {
            // :SOURce:RADio:ARB:WAVeform? answers the selected file as a string: "WFM1:NAME".
            if (cmd.Key == ":RAD:ARB:WAV" && cmd.IsQuery)
            {
                handled = true;
                string v = this.GetValue(cmd.Key);
                reply = v == null ? this.Undefined(cmd) : Ascii("\"" + Unquote(v) + "\"");
                return;
            }

            // :MEMory:DATA:APPend 'WFM1:NAME',#<block> adds the block to the end of the file (or creates it).
            if ((cmd.Key == ":MEM:DATA:APP" || cmd.Key == ":MMEM:DATA:APP") && !cmd.IsQuery)
            {
                handled = true;
                int comma = cmd.Arguments.IndexOf(',');
                if (cmd.Block == null || comma < 0)
                {
                    this.PushError(-109, "Missing parameter");
                    return;
                }

                string name = Unquote(cmd.Arguments.Substring(0, comma));
                lock (this.sync)
                {
                    byte[] old = this.GetFile(name) ?? new byte[0];
                    var all = new byte[old.Length + cmd.Block.Length];
                    Buffer.BlockCopy(old, 0, all, 0, old.Length);
                    Buffer.BlockCopy(cmd.Block, 0, all, old.Length, cmd.Block.Length);
                    this.PutFile(name, all);
                }
            }
        }
    }
}
