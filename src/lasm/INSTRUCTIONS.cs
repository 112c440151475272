/*
 * Checks the operands of one assembly source line and, where the operands fix the result, packs
 * them into a 16-bit instruction word. The constructor builds a table of operand-count limits per
 * mnemonic and a table of base words. verifyStringArgs sends a mnemonic to its checker, which
 * splits the operand text through tool.checkNumberOfArgument and tool.checkComma, checks ranges,
 * and returns a PARSEDLINE of name, operand strings and value, or null after logging an error with
 * the one-based line number. Checkers whose operands include a label store -1 as the value, and
 * exactly those mnemonics have base words in instDictionary_Addr. findInst picks out the mnemonic
 * in a raw line.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace lasm
{
    /// <summary>
    /// Holds the mnemonic tables and one checker per mnemonic. Every checker splits operands, reads
    /// variable numbers from tool.variableDictionary and writes its errors through tool.putlogs, so
    /// an instance cannot work without its TOOLS object.
    /// </summary>
    class INSTRUCTIONS
    {
        /// <summary>
        /// Maps each mnemonic to its operand-count limits. The field is static but each constructor
        /// call builds it again, so creating a second INSTRUCTIONS replaces the table that every
        /// instance reads. Checkers index it directly, so a name missing here makes the checker
        /// throw KeyNotFoundException instead of returning null.
        /// </summary>
        static Dictionary<string, INSTRUCTION> instDictionary;
        /// <summary>
        /// Base words for the mnemonics whose checkers store -1 as the value, which are the ones
        /// whose operands include a label. Paired aliases share one word, for example mux_ld_start
        /// and load_start both give 0x9e00.
        /// </summary>
        public Dictionary<string, int> instDictionary_Addr;
        TOOLS tool = null;
        /// <summary>
        /// At 0 nothing extra is printed. Above 0, verifyStringArgs echoes each line and any
        /// unknown mnemonic to the console. Above 1, the mnemonic list is also logged at
        /// construction and each converted constant is logged.
        /// </summary>
        int debugMode = 0;
        /// <summary>
        /// Fills both tables. The two numbers after each name are the fewest and the most operands
        /// that tool.checkNumberOfArgument will accept. For example ramp takes 2 or 3, trigger 1 to
        /// 4 and end 0 to 2. Every checker applies these limits before it looks at individual
        /// operands.
        /// </summary>
        public INSTRUCTIONS(int _debugMode, TOOLS _tool)
        {
            debugMode = _debugMode;
            tool = _tool;
            instDictionary = new Dictionary<string, INSTRUCTION>();

            instDictionary.Add("mux_ld_start", new INSTRUCTION("mux_ld_start", 1, 1));
            instDictionary.Add("mux_map_start", new INSTRUCTION("mux_map_start", 1, 1));
            instDictionary.Add("mux_ld_end", new INSTRUCTION("mux_ld_end", 1, 1));
            instDictionary.Add("mux_sel", new INSTRUCTION("mux_sel", 1, 1));
            instDictionary.Add("mux_clr", new INSTRUCTION("mux_clr", 0, 0));
            instDictionary.Add("mux_map_next", new INSTRUCTION("mux_map_next", 0, 0));
            instDictionary.Add("mux_map_prev", new INSTRUCTION("mux_map_prev", 0, 0));
            instDictionary.Add("mux_ld_next", new INSTRUCTION("mux_ld_next", 0, 0));
            instDictionary.Add("mux_ld_prev", new INSTRUCTION("mux_ld_prev", 0, 0));
            instDictionary.Add("mux_ld_addr", new INSTRUCTION("mux_ld_addr", 1, 1));
            instDictionary.Add("mux_map_addr", new INSTRUCTION("mux_map_addr", 1, 1));
            // The leading dot is part of the key. A source token must carry the dot for findInst
            // or verifyStringArgs to recognise it.
            instDictionary.Add(".segment", new INSTRUCTION(".segment", 1, 1));
            instDictionary.Add("dw", new INSTRUCTION("dw", 1, 1));
            instDictionary.Add("ds", new INSTRUCTION("ds", 1, 1));
            instDictionary.Add("ramp", new INSTRUCTION("ramp", 2, 3));
            instDictionary.Add("set_pwm", new INSTRUCTION("set_pwm", 1, 1));
            instDictionary.Add("wait", new INSTRUCTION("wait", 1, 1));
            instDictionary.Add("load_start", new INSTRUCTION("load_start", 1, 1));
            instDictionary.Add("map_start", new INSTRUCTION("map_start", 1, 1));
            instDictionary.Add("load_end", new INSTRUCTION("load_end", 1, 1));
            instDictionary.Add("map_sel", new INSTRUCTION("map_sel", 1, 1));
            instDictionary.Add("map_clr", new INSTRUCTION("map_clr", 0, 0));
            instDictionary.Add("map_next", new INSTRUCTION("map_next", 0, 0));
            instDictionary.Add("map_prev", new INSTRUCTION("map_prev", 0, 0));
            instDictionary.Add("load_next", new INSTRUCTION("load_next", 0, 0));
            instDictionary.Add("load_prev", new INSTRUCTION("load_prev", 0, 0));
            instDictionary.Add("load_addr", new INSTRUCTION("load_addr", 1, 1));
            instDictionary.Add("map_addr", new INSTRUCTION("map_addr", 1, 1));
            instDictionary.Add("ld", new INSTRUCTION("ld", 2, 2));
            instDictionary.Add("add", new INSTRUCTION("add", 2, 3));
            instDictionary.Add("sub", new INSTRUCTION("sub", 2, 3));
            instDictionary.Add("rst", new INSTRUCTION("rst", 0, 0));
            instDictionary.Add("branch", new INSTRUCTION("branch", 2, 2));
            instDictionary.Add("int", new INSTRUCTION("int", 0, 0));
            instDictionary.Add("end", new INSTRUCTION("end", 0, 2));
            // trigger takes 1 to 4 operands. verify_trigger applies this count to the operand text
            // after removing all whitespace, not to the raw text.
            instDictionary.Add("trigger", new INSTRUCTION("trigger", 1, 4));
            instDictionary.Add("trig_clear", new INSTRUCTION("trig_clear", 0, 0));
            instDictionary.Add("jne", new INSTRUCTION("jne", 3, 3));
            instDictionary.Add("jl", new INSTRUCTION("jl", 3, 3));
            instDictionary.Add("jge", new INSTRUCTION("jge", 3, 3));
            instDictionary.Add("je", new INSTRUCTION("je", 3, 3));


            // Only at debug level 2 and above. The names go through the same log as the errors.
            if (debugMode > 1)
            {
                tool.putlogs("---Available Instructions---");
                foreach (KeyValuePair<string, INSTRUCTION> kp in instDictionary)
                {
                    tool.putlogs(kp.Value.name);
                }
            }

            // Each alias pair maps to one word. branch carries 0xffff, and the four compare jumps
            // step by 0x200 from 0x8800 (jne) to 0x8e00 (je).
            instDictionary_Addr = new Dictionary<string, int>();
            instDictionary_Addr.Add("mux_ld_start", 0x9e00);
            instDictionary_Addr.Add("load_start", 0x9e00);
            instDictionary_Addr.Add("mux_map_start", 0x9c00);
            instDictionary_Addr.Add("map_start", 0x9c00);
            instDictionary_Addr.Add("mux_ld_end", 0x9c80);
            instDictionary_Addr.Add("load_end", 0x9c80);
            instDictionary_Addr.Add("mux_ld_addr", 0x9f00);
            instDictionary_Addr.Add("load_addr", 0x9f00);
            instDictionary_Addr.Add("mux_map_addr", 0x9f80);
            instDictionary_Addr.Add("map_addr", 0x9f80);
            instDictionary_Addr.Add("branch", 0xffff);
            instDictionary_Addr.Add("jne", 0x8800);
            instDictionary_Addr.Add("jl", 0x8a00);
            instDictionary_Addr.Add("jge", 0x8c00);
            instDictionary_Addr.Add("je", 0x8e00);
        }

        /// <summary>
        /// Shared first step for checkers with a fixed operand shape. It splits _args within the
        /// table limits for _inst, then checks comma use against the maximum count. Only the split
        /// is returned and the comma check's result is dropped, so a caller gets null only when the
        /// count check gives null. A name that is not in instDictionary throws
        /// KeyNotFoundException.
        /// </summary>
        public string[] fixedArgumentCheck(string _inst, string _args, int _srcLine)
        {
            string[] parsedArgument = null;
            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);

            tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine);
            return parsedArgument;
        }

        /// <summary>
        /// Accepts one operand of any form, passes it on unchanged and encodes the value 0.
        /// </summary>
        public PARSEDLINE verify_segment(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument\n            [Code] {_inst} {_args}");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0);

            return parsedLine;
        }
        /// <summary>
        /// Checks one data constant and stores it twice: as the PARSEDLINE value, and rewritten in
        /// decimal as the operand string, so later stages never see a b or h suffix. Unlike the
        /// callers of fixedArgumentCheck, this method stops when checkComma returns a negative
        /// result.
        /// </summary>
        public PARSEDLINE verify_dw(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = null;
            int datavalue = -1;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument\n            [Code] {_inst} {_args}");
                return null;
            }

            if (tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine) < 0)
                return null;

            // Convert throws FormatException on bad digits and OverflowException on values too
            // large for an int. The catch turns either exception into the generic invalid-argument
            // error.
            try
            {
                // A base suffix counts only as the last character: 'b' is binary, 'h' is hex.
                if (parsedArgument[0].EndsWith('b'))
                    datavalue = Convert.ToInt32(parsedArgument[0].Split('b')[0].Trim(), 2);
                else if (parsedArgument[0].EndsWith('h'))
                    datavalue = Convert.ToInt32(parsedArgument[0].Split('h')[0].Trim(), 16);
                else
                    datavalue = Convert.ToInt32(parsedArgument[0].Trim());
                // Nine bits are allowed, 0 to 511. For example "1ffh" gives 511 and is kept, while
                // "200h" gives 512 and is rejected. A decimal with a leading minus, such as "-1",
                // fails the lower bound.
                if (datavalue > 511 || datavalue < 0)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument\n            [Code] {_inst} {_args}");
                    tool.putlogs("\t\t maxmum map data value is 1ffh(111111111b)");
                    return null;
                }
                // Replacing the text means that an operand written "0fh" leaves this method as
                // "15".
                parsedArgument[0] = datavalue.ToString();

                if (debugMode > 1)
                    tool.putlogs("Converted value " + parsedArgument[0]);
            }
            catch
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument\n            [Code] {_inst} {_args}");
                return null;
            }

            if (parsedArgument == null)
                return null;
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, datavalue);
            return parsedLine;
        }
        /// <summary>
        /// Parses the operand the same way as verify_dw, but the reserved count must not exceed
        /// 254. The PARSEDLINE value carries the count, and the operand string is rewritten in
        /// decimal.
        /// </summary>
        public PARSEDLINE verify_ds(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = null;
            int datavalue = -1;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);

            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}");
                return null;
            }
            if (tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine) < 0)
                return null;

            try
            {
                // Suffix rule as in verify_dw: only a final b or h selects base 2 or base 16, and
                // anything else is parsed as decimal. For example "11111110b" gives 254.
                if (parsedArgument[0].EndsWith('b'))
                    datavalue = Convert.ToInt32(parsedArgument[0].Split('b')[0].Trim(), 2);
                else if (parsedArgument[0].EndsWith('h'))
                    datavalue = Convert.ToInt32(parsedArgument[0].Split('h')[0].Trim(), 16);
                else
                    datavalue = Convert.ToInt32(parsedArgument[0].Trim());

                // 254 is the largest count accepted, so "feh" passes and "ffh" (255) fails with
                // the SRAM message.
                if (datavalue > 254)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}");
                    tool.putlogs("\t\t SRAM can't be reserved more than 254");
                    return null;
                }
                parsedArgument[0] = datavalue.ToString();

                if (debugMode > 1)
                    tool.putlogs("Converted value " + parsedArgument[0]);
            }
            catch
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}");
                return null;
            }

            parsedLine = new PARSEDLINE(_inst, parsedArgument, datavalue);
            return parsedLine;
        }
        /// <summary>
        /// Requires exactly one operand. The operand is kept as label text and the value is -1, so
        /// no word is encoded here; 0x9e00 is this mnemonic's entry in instDictionary_Addr. The
        /// Length test repeats the table's limit of 1 as a second guard.
        /// </summary>
        public PARSEDLINE verify_mux_ld_start(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tload_start adress\n\t\taddress is a label");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            return parsedLine;
        }
        /// <summary>
        /// Alias. It forwards its own name, so the table entry for load_start supplies the limits
        /// and the PARSEDLINE keeps the name load_start.
        /// </summary>
        public PARSEDLINE verify_load_start(string _inst, string _args, int _srcLine)
        {
            return verify_mux_ld_start(_inst, _args, _srcLine);
        }

        /// <summary>
        /// Same rule as verify_mux_ld_start: one operand kept as a label and the value -1. The base
        /// word listed for this name is 0x9c00.
        /// </summary>
        public PARSEDLINE verify_mux_map_start(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmap_start adress\n\t\taddress is a label");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            return parsedLine;
        }
        /// <summary>
        /// Alias of verify_mux_map_start. The returned line keeps the name map_start.
        /// </summary>
        public PARSEDLINE verify_map_start(string _inst, string _args, int _srcLine)
        {
            return verify_mux_map_start(_inst, _args, _srcLine);
        }
        /// <summary>
        /// One label operand and the value -1. The base word 0x9c80 is shared with load_end.
        /// </summary>
        public PARSEDLINE verify_mux_ld_end(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tload_end adress\n\t\taddress is a label");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            return parsedLine;
        }
        /// <summary>
        /// Alias of verify_mux_ld_end, with the limits and the name taken from load_end.
        /// </summary>
        public PARSEDLINE verify_load_end(string _inst, string _args, int _srcLine)
        {
            return verify_mux_ld_end(_inst, _args, _srcLine);
        }
        /// <summary>
        /// Encodes a mux output selection directly. The output must be 0 to 9 or exactly 16,
        /// written in decimal, in binary with a b suffix or in hex with an h suffix, and it is ORed
        /// into 0x9d00. For example "16", "10h" and "10000b" all give 0x9d10, and "9" gives 0x9d09.
        /// Values 10 to 15 and 17 upward are refused.
        /// </summary>
        public PARSEDLINE verify_mux_sel(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = null;
            int muxOutput = -1;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmux_seloutput\n\t\toutput is constant (0 to 9 or 16)");
                return null;
            }

            // The comma check runs here, but its result does not stop the line. Only a parse
            // failure or a range failure does.
            tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine);
            try
            {
                // Testing Contains together with the last character is the same as EndsWith: b or
                // h counts as a base suffix only as the final character.
                if (parsedArgument[0].Contains('b') && parsedArgument[0][parsedArgument[0].Length - 1] == 'b')
                    muxOutput = Convert.ToInt32(parsedArgument[0].Split('b')[0].Trim(), 2);
                else if (parsedArgument[0].Contains('h') && parsedArgument[0][parsedArgument[0].Length - 1] == 'h')
                    muxOutput = Convert.ToInt32(parsedArgument[0].Split('h')[0].Trim(), 16);
                else
                    muxOutput = Convert.ToInt32(parsedArgument[0].Trim());

                // && binds tighter than ||, so the condition reads (0 to 9) or 16.
                if (muxOutput >= 0 && muxOutput < 10 || muxOutput == 16)
                {
                    parsedArgument[0] = muxOutput.ToString();
                }
                else
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}");
                    tool.putlogs("\t\t Output is a constant(0 to 9 or 16 ");
                    // Nulling the array instead of returning skips the debug log below and sends
                    // both failure paths into the single null check at the end.
                    parsedArgument = null;
                }
                if (debugMode > 1 && parsedArgument != null)
                    tool.putlogs("Converted value " + parsedArgument[0]);
            }
            catch
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmux_seloutput\n\t\toutput is constant (0 to 9 or 16)");
                parsedArgument = null;
            }

            // The & 0x7f keeps the output within the low seven bits. Output 0 gives 0x9d00, the
            // same word as mux_clr.
            if (parsedArgument == null)
                return null;
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0x9d00 | ((muxOutput & 0x7f)));
            return parsedLine;
        }
        /// <summary>
        /// Alias of verify_mux_sel. The limits come from the map_sel entry, and the PARSEDLINE
        /// keeps the name map_sel.
        /// </summary>
        public PARSEDLINE verify_map_sel(string _inst, string _args, int _srcLine)
        {
            return verify_mux_sel(_inst, _args, _srcLine);
        }
        /// <summary>
        /// Takes no operands and emits 0x9d00, which equals mux_sel 0.
        /// </summary>
        public PARSEDLINE verify_mux_clr(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmux_clr");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0x9d00);

            return parsedLine;
        }
        /// <summary>
        /// Alias of verify_mux_clr with the same word, 0x9d00.
        /// </summary>
        public PARSEDLINE verify_map_clr(string _inst, string _args, int _srcLine)
        {
            return verify_mux_clr(_inst, _args, _srcLine);
        }
        /// <summary>
        /// Takes no operands and emits 0x9d80. The next/prev and map/load variants differ in two
        /// bits: 0x40 is set for prev (0x9dc0), and bit 0 is set for the load side (0x9d81,
        /// 0x9dc1).
        /// </summary>
        public PARSEDLINE verify_mux_map_next(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmap_next");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0x9d80);

            return parsedLine;
        }

        public PARSEDLINE verify_map_next(string _inst, string _args, int _srcLine)
        {
            return verify_mux_map_next(_inst, _args, _srcLine);
        }

        /// <summary>
        /// Emits 0x9dc0, which is the map_next word plus the prev bit 0x40.
        /// </summary>
        public PARSEDLINE verify_mux_map_prev(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmap_prev");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0x9dc0);

            return parsedLine;
        }

        public PARSEDLINE verify_map_prev(string _inst, string _args, int _srcLine)
        {
            return verify_mux_map_prev(_inst, _args, _srcLine);
        }
        /// <summary>
        /// Emits 0x9d81, which is the map_next word with bit 0 set for the load side.
        /// </summary>
        public PARSEDLINE verify_mux_ld_next(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tload_next");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0x9d81);

            return parsedLine;
        }

        public PARSEDLINE verify_load_next(string _inst, string _args, int _srcLine)
        {
            return verify_mux_ld_next(_inst, _args, _srcLine);
        }

        /// <summary>
        /// Emits 0x9dc1, which carries both the prev bit 0x40 and the load bit 0x01.
        /// </summary>
        public PARSEDLINE verify_mux_ld_prev(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tload_prev");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0x9dc1);

            return parsedLine;
        }

        public PARSEDLINE verify_load_prev(string _inst, string _args, int _srcLine)
        {
            return verify_mux_ld_prev(_inst, _args, _srcLine);
        }

        /// <summary>
        /// One label operand and the value -1. The base word 0x9f00 is shared with load_addr.
        /// </summary>
        public PARSEDLINE verify_mux_ld_addr(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tload_addr adress\n\t\taddress is a label");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            return parsedLine;
        }
        /// <summary>
        /// Alias of verify_mux_ld_addr, keeping the name load_addr.
        /// </summary>
        public PARSEDLINE verify_load_addr(string _inst, string _args, int _srcLine)
        {
            return verify_mux_ld_addr(_inst, _args, _srcLine);
        }

        /// <summary>
        /// One label operand and the value -1. The base word 0x9f80 is shared with map_addr.
        /// </summary>
        public PARSEDLINE verify_mux_map_addr(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tmap_addr adress\n\t\taddress is a label");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            return parsedLine;
        }

        public PARSEDLINE verify_map_addr(string _inst, string _args, int _srcLine)
        {
            return verify_mux_map_addr(_inst, _args, _srcLine);
        }
        /// <summary>
        /// Logs both accepted ramp forms and always returns -1, so a caller can assign the result
        /// to its error flag in one step.
        /// </summary>
        public int putlog_Usage_Ramp(string _cmd, int _srcLine, string _inst, string _args)
        {
            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n" +
                $"\tSyntax :\n\t\t{_cmd} time, PWM\n" +
                $"\t\t\t time is a positive constant (0.000484*PWM to 0.484*PWM)\n" +
                $"\t\t\t PWM is a positive or negative constant (-255 to 255)\n" +
                $"\t\t{_cmd} var1, prescale, var2\n" +
                $"\t\t\t var1 is a variable (ra, rb, rc, rd)\n" +
                $"\t\t\t prescale is a boolean constant (pre=0 or pre=1)\n" +
                $"\t\t\t var2 is a variable (ra, rb, rc, rd)");
            return -1;
        }
        /// <summary>
        /// The operand count chooses between two shapes. With two constants (total time and signed
        /// step count) the full word is built here. With three operands (variable, pre=0 or pre=1,
        /// variable) a register form based on 0x8400 is built. Each check sets putlog instead of
        /// returning at once, so problems in several operands are all logged before the method
        /// gives up.
        /// </summary>
        public PARSEDLINE verify_ramp(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine = null;
            string[] parsedArgument = null;
            double timevalue;
            int pwmvalue;
            int inst, pre_f, isminus, var, var2;
            ushort inst2, time_pwm;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                putlog = putlog_Usage_Ramp("ramp", _srcLine, _inst, _args);
                return null;
            }

            // Constant form: the word is prescale bit 0x4000 | 5-bit step time shifted left 9 |
            // sign bit 0x100 | magnitude 0 to 255.
            if (parsedArgument.Length == 2)
            {
                try
                {
                    pwmvalue = 0;
                    inst = 0;

                    // A time that is not a number throws here and reaches the outer catch, which
                    // prints the usage text.
                    timevalue = Convert.ToDouble(parsedArgument[0]);
                    // A negative time is logged but checking continues, so a bad PWM operand is
                    // reported on the same pass.
                    if (timevalue < 0)
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Argument is Out of range [Code] {_inst} {_args}\n\t\tthe 1st argument should  be a constant value");
                        putlog = -1;
                    }

                    // A hex PWM value takes a final h, and only the part before the first h is
                    // parsed.
                    if (parsedArgument[1].Contains('h') && parsedArgument[1][parsedArgument[1].Length - 1] == 'h')
                    {
                        try
                        {
                            pwmvalue = Convert.ToInt32(parsedArgument[1].Split('h')[0], 16);
                        }
                        catch
                        {
                            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}\n\t\tthe 2nd argument should  be -255 ~ 255");
                            putlog = -1;
                        }
                    }
                    else
                    {
                        try
                        {
                            pwmvalue = Convert.ToInt32(parsedArgument[1]);
                        }
                        catch
                        {
                            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}\n\t\tthe 2nd argument should  be -255 ~ 255");
                            putlog = -1;
                        }
                    }

                    // This bound also covers hex input, so "100h" (256) is refused here.
                    if (pwmvalue < -255 || pwmvalue > 255)
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Argument is Out of range [Code] {_inst} {_args}\n\t\tthe 2nd argument should  be -255 ~ 255");
                        putlog = -1;
                    }
                    if (putlog < 0)
                        return null;
                    isminus = 0;
                    // The sign goes into bit 8 (256) and only the magnitude goes into the low
                    // byte. For example -100 gives 0x100 | 0x64.
                    if (pwmvalue < 0)
                        isminus = 256;
                    pwmvalue = Math.Abs(pwmvalue);
                    pwmvalue = (pwmvalue & 0xff);

                    pre_f = 16384;
                    time_pwm = 0;

                    // This gives the time per step, which is the total divided by the step count.
                    // A step count of 0 yields infinity or NaN instead of an exception. Both fail
                    // the two range tests below, so the out-of-range error is reported.
                    timevalue = timevalue / Math.Abs(pwmvalue);

                    // Steps shorter than 1/64 s use the fine scale of 1/2048 s per tick with
                    // prescale off. For example ramp 0.5, 100 gives 0.005 s per step, and
                    // round(10.24) = 10 ticks.
                    if (timevalue >= 0 && timevalue < 0.015625)
                    {
                        pre_f = 0;
                        time_pwm = (ushort)Math.Round((timevalue * 2048), 0);
                    }
                    else if (timevalue >= 0 && timevalue < 0.5)
                    {
                        // Steps from 1/64 s up to but not including 0.5 s use ticks of 1/64 s,
                        // with prescale 0x4000 set on the next lines. For example ramp 10, 50
                        // gives 0.2 s per step, and round(12.8) = 13 ticks. A result of 32 or more
                        // is clipped to 31.
                        time_pwm = (ushort)Math.Round((timevalue * 64), 0);
                        if (time_pwm >= 32)
                            time_pwm = 31;
                        pre_f = 16384;
                    }
                    else
                    {
                        // Steps of 0.5 s or longer are rejected. Steps between about 0.484 s and
                        // 0.5 s were already clipped to 31 ticks above.
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Argument is Out of range [Code] {_inst} {_args}\n\t\tthe 1st argument should be 0.000484*PWM to 0.484*PWM");
                        return null;
                    }
                    // Needed for the fine branch: a step just under 1/64 s times 2048 can round to
                    // 32, one more than five bits hold.
                    if (time_pwm > 31)
                        time_pwm = 31;
                    // Moves the tick count into bits 9 to 13. For example 10 ticks become 0x1400
                    // and 13 ticks become 0x1a00.
                    time_pwm = (ushort)((time_pwm & 0x1f) << 9); // 5bits

                    // inst is 0 on this path. Worked through: ramp 0.5, 100 gives 0x1400 | 0x64 =
                    // 0x1464; ramp 0.5, -100 gives 0x1564; ramp 10, 50 gives 0x4000 | 0x1a00 |
                    // 0x32 = 0x5a32.
                    inst2 = (ushort)(inst | pre_f | time_pwm | isminus | pwmvalue);

                    parsedLine = new PARSEDLINE(_inst, parsedArgument, inst2);
                }
                catch
                {
                    putlog = putlog_Usage_Ramp("ramp", _srcLine, _inst, _args);
                    return null;
                }
            }
            else if (parsedArgument.Length == 3)
            {
                // Register form: the word is 0x8400 | prescale 0x20 | sign 0x10 | first variable's
                // number shifted left 2 | third operand's variable number.
                try
                {
                    pre_f = 32;
                    var = -1;
                    var2 = -1;
                    // The first operand must be a dictionary variable with no sign character. A
                    // signed key is refused here even when it exists in the dictionary.
                    if (tool.variableDictionary.ContainsKey(parsedArgument[0]))
                    {
                        if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+'))
                        {
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 4);
                        }
                        var = tool.variableDictionary[parsedArgument[0]] << 2;
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 4);
                    }
                    // pre=1 keeps the default 0x20 and pre=0 clears it. Any other text is an
                    // error.
                    if (parsedArgument[1] == "pre=0")
                        pre_f = 0;
                    else if (parsedArgument[1] == "pre=1")
                    {
                    }
                    else
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 2nd argument should  be pre=0 or pre=1");
                        putlog = -1;
                    }
                    // The third operand may carry a sign only as its first character, as in -name.
                    // It is looked up with the sign included, so the signed spelling must itself
                    // be a dictionary key.
                    if (tool.variableDictionary.ContainsKey(parsedArgument[2]))
                    {
                        var2 = tool.variableDictionary[parsedArgument[2]];
                        if ((parsedArgument[2].Contains('+') && parsedArgument[2][0] != '+')
                            || (parsedArgument[2].Contains('-') && parsedArgument[2][0] != '-'))
                        {
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "3rd", _srcLine, _inst, _args, 4);
                        }
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "3rd", _srcLine, _inst, _args, 4);
                    }
                    if (putlog < 0)
                        return null;

                    isminus = 0;
                    // A minus anywhere in the third operand sets 0x10.
                    if (parsedArgument[2].Contains('-'))
                        isminus = 16;

                    // For instance, if the first variable maps to 1 and the third operand to 2,
                    // pre=1 with a minus gives 0x8400 | 0x20 | 0x10 | 0x4 | 0x2 = 0x8436.
                    parsedLine = new PARSEDLINE(_inst, parsedArgument, (0x8400 | pre_f | isminus | var | var2));
                }
                catch
                {
                    putlog = putlog_Usage_Ramp("ramp", _srcLine, _inst, _args);
                    return null;
                }
            }
            else
            {
                // Any operand count other than 2 or 3 prints the usage text.
                putlog = putlog_Usage_Ramp("ramp", _srcLine, _inst, _args);
                return null;
            }

            if (putlog < 0)
                return null;
            return parsedLine;
        }

        /// <summary>
        /// Takes one operand, either a variable or a constant from 0 to 255. A variable gives
        /// 0x8460 with the low two bits of its number, so a variable numbered 2 gives 0x8462. A
        /// constant gives 0x4000 | value, so set_pwm 80h and set_pwm 128 both give 0x4080.
        /// </summary>
        public PARSEDLINE verify_set_pwm(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            int pwmvalue;
            string str;

            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tset_pwm PWM\n\t\t\t PWM is a constant (0-255 or 0h-FFh)\n\t\tset_pwm var1\n\t\t\t var1 is a variable (ra, rb, rc, rd)");
                return null;
            }

            pwmvalue = -1;
            // The variable lookup comes first, ahead of both number forms. A dictionary key is
            // therefore always treated as a variable.
            if (tool.variableDictionary.ContainsKey(parsedArgument[0]))
            {
                pwmvalue = tool.variableDictionary[parsedArgument[0]];
                pwmvalue = 0x8460 | (pwmvalue & 0x03);
            }
            else if (parsedArgument[0].Contains('h') && parsedArgument[0][parsedArgument[0].Length - 1] == 'h')
            {
                try
                {
                    // Every run of h is removed before parsing, so "ffh" becomes "ff", which is
                    // 255.
                    str = Regex.Replace(parsedArgument[0].Trim(), "h+", "");
                    pwmvalue = Convert.ToInt32(str, 16);
                    if (pwmvalue > 255)
                    {
                        putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "1st", _srcLine, _inst, _args, 0, 255);
                        return null;
                    }
                    // The 0x4000 bit marks the constant form. The value sits in the low byte.
                    pwmvalue = 0x4000 | (pwmvalue & 0x0ff);
                }
                catch
                {
                    putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 0, 255);
                    return null;
                }
            }
            else
            {
                try
                {
                    pwmvalue = Convert.ToInt32(parsedArgument[0]);
                    if (pwmvalue > 255 || pwmvalue < 0)
                    {
                        putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "1st", _srcLine, _inst, _args, 0, 255);
                        return null;
                    }
                    pwmvalue = 0x4000 | (pwmvalue & 0x0ff);
                }
                catch
                {
                    putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 0, 255);
                    return null;
                }
            }


            if (parsedArgument == null)
                return null;
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, pwmvalue);
            return parsedLine;
        }

        /// <summary>
        /// Takes one constant from 0 to 0.484 seconds, encoded like a ramp step time. Below 1/64 s
        /// the word holds ticks of 1/2048 s in bits 9 to 13. Otherwise it holds ticks of 1/64 s in
        /// the same bits, with 0x4000 added.
        /// </summary>
        public PARSEDLINE verify_wait(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            int inst;
            double time;
            int timedata;
            if (parsedArgument == null || parsedArgument.Length != 1)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\twait time\n\t\t\t time is a positive constant (0 to 0.484)");
                return null;
            }

            inst = 0;
            try
            {
                time = Convert.ToDouble(parsedArgument[0]);
                // 0.484 is the largest value accepted: 0.484 × 64 = 30.976, which rounds to 31,
                // the largest five-bit count.
                if (time < 0 || time > 0.484)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Argument is Out of range. 0 to 0.484 [Code] {_inst} {_args}");
                    return null;
                }

                // Example: wait 0.01 gives round(20.48) = 20, so the word is 20 << 9 = 0x2800.
                // wait 0 gives the word 0.
                if (time >= 0 && time < 0.015625)
                {
                    timedata = (int)Math.Round((time * 2048), 0);
                    // round(t × 2048) reaches 32 for times just below 1/64 s, so the result is
                    // clipped to 31.
                    if (timedata >= 32)
                        timedata = 31;
                    inst |= timedata << 9;
                }
                else if (time >= 0 && time < 0.5)
                {
                    // Example: wait 0.2 gives round(12.8) = 13, so the word is 0x4000 + 0x1a00 =
                    // 0x5a00. wait 0.484 gives 0x7e00.
                    timedata = (int)Math.Round((time * 64), 0);
                    if (timedata >= 32)
                        timedata = 31;
                    inst |= 0x4000 + (timedata << 9);
                }
            }
            catch
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\twait time\n\t\t\t time is a positive constant (0 to 0.484)");
                return null;
            }


            parsedLine = new PARSEDLINE(_inst, parsedArgument, inst);
            return parsedLine;
        }
        /// <summary>
        /// Loads a constant into a variable. The word is 0x9000 | variable number shifted left 10
        /// (kept to two bits by 0x0c00) | value. For a variable numbered 2 and the value 10h, this
        /// gives 0x9000 | 0x800 | 0x10 = 0x9810.
        /// </summary>
        public PARSEDLINE verify_ld(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            int reg0, value;

            if (parsedArgument == null || parsedArgument.Length != 2)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\tld var, value\n\t\t\t var is a variable (ra, rb, rc)\n\t\t\t value is a constant (0 to 255 or 0 to FFh)");
                return null;
            }

            reg0 = -1;
            value = -1;
            if (tool.variableDictionary.ContainsKey(parsedArgument[0]))
            {
                reg0 = tool.variableDictionary[parsedArgument[0]];
                // Names containing -, + or d are refused even when they are dictionary keys. Only
                // unsigned names without a d can be loaded.
                if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+') || parsedArgument[0].Contains('d'))
                    putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
            }
            else
            {
                putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
            }
            // An h anywhere in the operand selects hex, and every h is removed before parsing.
            if (parsedArgument[1].Contains('h'))
            {
                try
                {
                    value = Convert.ToInt32(Regex.Replace(parsedArgument[1], "h", ""), 16);
                    if (value > 255 || value < 0)
                    {
                        putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "2nd", _srcLine, _inst, _args, 0, 255);
                    }
                }
                catch
                {
                    putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                }
            }
            else
            {
                try
                {
                    value = Convert.ToInt32(parsedArgument[1]);
                    if (value > 255 || value < 0)
                    {
                        putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "2nd", _srcLine, _inst, _args, 0, 255);
                    }
                }
                catch
                {
                    putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                }
            }
            // putlog is overwritten rather than accumulated. Every logging helper returns -1, so
            // any logged error leaves putlog negative.
            if (putlog < 0)
                return null;

            // Precedence is (reg0 << 10) & 0x0c00, so only the low two bits of the variable number
            // reach the word.
            parsedLine = new PARSEDLINE(_inst, parsedArgument, (0x9000 | (reg0 << 10 & 0x0c00) | (value & 0xff)));
            return parsedLine;
        }
        /// <summary>
        /// Prints both add/sub forms and returns -1 for the caller's error flag.
        /// </summary>
        public int putlog_Usage_Add_Sub(string _cmd, int _srcLine, string _inst, string _args)
        {
            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\t{_cmd} var, value\n\t\t\t var is a variable (ra, rb, rc)\n\t\t\t value is a constant (0 to 255 or 0 to FFh)\n\t\t{_cmd} var1, var2, var3\n\t\t\t var1 is a variable (ra, rb, rc)\n\t\t\t var2 is a variable (ra, rb, rc, rd)\n\t\t\t var3 is a variable (ra, rb, rc, rd)");
            return -1;
        }
        /// <summary>
        /// _nvar selects the allowed list in the message: 3 for the list without rd, 4 for the list
        /// with it. Any other value prints nothing, but the method still returns -1.
        /// </summary>
        public int putlog_Usage_var_argument(string msg, string _nthVar, int _srcLine, string _inst, string _args, int _nvar)
        {
            if (_nvar == 3)
                tool.putlogs($"At Line {_srcLine + 1} {msg} [Code] {_inst} {_args}\n\t\tthe {_nthVar} argument should be ra, rb or rc.");
            else if (_nvar == 4)
                tool.putlogs($"At Line {_srcLine + 1} {msg} [Code] {_inst} {_args}\n\t\tthe {_nthVar} argument should be ra, rb, rc or rd.");

            return -1;
        }
        /// <summary>
        /// Shows the limits twice, in decimal and as two-digit hex with an h suffix. For example 0
        /// and 255 appear as 00h and FFh.
        /// </summary>
        public int putlog_Range_var_argument(string msg, string _nthVar, int _srcLine, string _inst, string _args, int _min, int _max)
        {
            tool.putlogs($"At Line {_srcLine + 1} {msg} [Code] {_inst} {_args}" +
                $"\n\t\tthe {_nthVar} argument should  be a constant value {_min}" +
                $"to {_max} or {_min:X2}h to {_max:X2}h.");
            return -1;
        }

        /// <summary>
        /// The operand count chooses the form. Variable plus constant gives 0x9000 | variable
        /// shifted left 10 | 0x100 | constant. Three variables give 0x9000 | first shifted left 10
        /// | 0x300 | second shifted left 2 | third. The line is returned only if putlog is still 0
        /// at the end.
        /// </summary>
        public PARSEDLINE verify_add(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine = null;
            string[] parsedArgument = null;
            int reg0 = -1;
            int value = -1;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                putlog = putlog_Usage_Add_Sub("add", _srcLine, _inst, _args);
                return null;
            }
            // The comma check's result is not used. Only the operand contents decide success.
            tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine);
            if (parsedArgument.Length == 2)
            {
                try
                {
                    // Example of the constant form: a first variable numbered 1 and the constant 5
                    // give 0x9000 | 0x400 | 0x100 | 5 = 0x9505.
                    if (tool.variableDictionary.ContainsKey(parsedArgument[0]))
                    {
                        reg0 = tool.variableDictionary[parsedArgument[0]];
                        if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+') || parsedArgument[0].Contains('d'))
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                    }
                    if (parsedArgument[1].Contains('h'))
                    {
                        try
                        {
                            value = Convert.ToInt32(Regex.Replace(parsedArgument[1], "h", ""), 16);

                            if (value > 255 || value < 0)
                            {
                                putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "2nd", _srcLine, _inst, _args, 0, 255);
                            }
                        }
                        catch
                        {
                            putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 0, 255);
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToInt32(parsedArgument[1]);
                            if (value > 255 || value < 0)
                            {
                                putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "2nd", _srcLine, _inst, _args, 0, 255);
                            }
                        }
                        catch
                        {
                            // Reached when the second operand is not a number. If it is a variable
                            // numbered above 0, a hint that a third operand is required is logged.
                            // A variable numbered 0 gets the range message, and so does an unknown
                            // name, whose lookup throws into the inner catch. putlog ends at -1 in
                            // every case.
                            try
                            {
                                if (tool.variableDictionary[parsedArgument[1]] > 0)
                                {
                                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 3rd argument is required");
                                }
                                else
                                {
                                    putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 0, 255);
                                }
                            }
                            catch
                            {
                                putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 0, 255);
                            }
                            putlog = -1;
                        }
                    }
                    // The word is built only when no check failed, so reg0 = -1 or value = -1
                    // never reach it.
                    if (putlog == 0)
                        parsedLine = new PARSEDLINE(_inst, parsedArgument, (0x9000 | (reg0 << 10 & 0x0c00) | 0x100 | (value & 0xff)));
                }
                catch
                {
                    putlog = putlog_Usage_Add_Sub("add", _srcLine, _inst, _args);
                }
            }
            else if (parsedArgument.Length == 3)
            {
                try
                {
                    int reg2, reg3;

                    reg2 = -1;
                    reg3 = -1;
                    // The first operand is read with the indexer, so an unknown name throws into
                    // the outer catch, which prints the usage text. The other two operands are
                    // checked with ContainsKey and may name rd.
                    reg0 = tool.variableDictionary[parsedArgument[0]];
                    if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+') || parsedArgument[0].Contains('d'))
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                    if (tool.variableDictionary.ContainsKey(parsedArgument[1]))
                    {
                        reg2 = tool.variableDictionary[parsedArgument[1]];
                        // A negative dictionary number is refused for the second operand, and
                        // likewise for the third below.
                        if (parsedArgument[1].Contains('-') || parsedArgument[1].Contains('+') || reg2 < 0)
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 4);
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 4);
                    }
                    if (tool.variableDictionary.ContainsKey(parsedArgument[2]))
                    {
                        reg3 = tool.variableDictionary[parsedArgument[2]];
                        if (parsedArgument[2].Contains('-') || parsedArgument[2].Contains('+') || reg3 < 0)
                        {
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "3rd", _srcLine, _inst, _args, 4);
                        }
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "3rd", _srcLine, _inst, _args, 4);
                    }

                    // Example: variables numbered 0, 1 and 2 give 0x9000 | 0x300 | 0x4 | 0x2 =
                    // 0x9306.
                    if (putlog == 0)
                        parsedLine = new PARSEDLINE(_inst, parsedArgument, (0x9000 | (reg0 << 10 & 0x0c00) | 0x300 | ((reg2 << 2) & 0x0c) | (reg3 & 0x03)));
                }
                catch
                {
                    putlog = putlog_Usage_Add_Sub("add", _srcLine, _inst, _args);
                }
            }
            else
            {
                putlog = putlog_Usage_Add_Sub("add", _srcLine, _inst, _args);
            }
            if (putlog == 0)
                return parsedLine;
            else
                return null;
        }

        /// <summary>
        /// Runs the same checks as verify_add and differs only in the encoded word. The constant
        /// form uses 0x200 in place of 0x100, and the three-variable form adds 0x10 to 0x300. For
        /// example variable 1 minus 5 gives 0x9605, and variables 0, 1 and 2 give 0x9316.
        /// </summary>
        public PARSEDLINE verify_sub(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine = null;
            string[] parsedArgument = null;
            int reg0 = -1;
            int value = -1;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                putlog = putlog_Usage_Add_Sub("sub", _srcLine, _inst, _args);
                return null;
            }
            // As in verify_add, the comma check does not affect the outcome.
            tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine);

            if (parsedArgument.Length == 2)
            {
                try
                {
                    if (tool.variableDictionary.ContainsKey(parsedArgument[0]))
                    {
                        reg0 = tool.variableDictionary[parsedArgument[0]];
                        if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+') || parsedArgument[0].Contains('d'))
                        {
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                        }
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                    }
                    if (parsedArgument[1].Contains('h'))
                    {
                        try
                        {
                            value = Convert.ToInt32(Regex.Replace(parsedArgument[1], "h", ""), 16);
                            if (value > 255 || value < 0)
                            {
                                putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "2nd", _srcLine, _inst, _args, 0, 255);
                            }
                        }
                        catch
                        {
                            putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 0, 255);
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToInt32(parsedArgument[1]);
                            if (value > 255 || value < 0)
                            {
                                putlog = putlog_Range_var_argument("[ERROR]  Argument is Out of range", "2nd", _srcLine, _inst, _args, 0, 255);
                            }
                        }
                        catch
                        {
                            // As in verify_add, a non-numeric second operand always fails. A
                            // variable numbered above 0 adds the missing-third-operand hint.
                            try
                            {
                                if (tool.variableDictionary[parsedArgument[1]] > 0)
                                {
                                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 3rd argument is required");
                                }
                                else
                                {
                                    putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 0, 255);
                                }
                            }
                            catch
                            {
                                putlog = putlog_Range_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 0, 255);
                            }
                            putlog = -1;
                        }
                    }
                    if (putlog == 0)
                        parsedLine = new PARSEDLINE(_inst, parsedArgument, (0x9000 | (reg0 << 10 & 0x0c00) | 0x200 | (value & 0xff)));
                }
                catch
                {
                    putlog = putlog_Usage_Add_Sub("sub", _srcLine, _inst, _args);
                }
            }
            else if (parsedArgument.Length == 3)
            {
                try
                {
                    int reg2, reg3;

                    reg2 = -1;
                    reg3 = -1;
                    reg0 = tool.variableDictionary[parsedArgument[0]];
                    if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+') || parsedArgument[0].Contains('d'))
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 3);
                    if (tool.variableDictionary.ContainsKey(parsedArgument[1]))
                    {
                        reg2 = tool.variableDictionary[parsedArgument[1]];
                        if (parsedArgument[1].Contains('-') || parsedArgument[1].Contains('+') || reg2 < 0)
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 4);
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "2nd", _srcLine, _inst, _args, 4);
                    }
                    if (tool.variableDictionary.ContainsKey(parsedArgument[2]))
                    {
                        reg3 = tool.variableDictionary[parsedArgument[2]];
                        if (parsedArgument[2].Contains('-') || parsedArgument[2].Contains('+') || reg3 < 0)
                        {
                            putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "3rd", _srcLine, _inst, _args, 4);
                        }
                    }
                    else
                    {
                        putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "3rd", _srcLine, _inst, _args, 4);
                    }

                    // The 0x10 bit is all that separates this word from the add register form.
                    if (putlog == 0)
                        parsedLine = new PARSEDLINE(_inst, parsedArgument, (0x9000 | (reg0 << 10 & 0x0c00) | 0x300 | 0x10 | ((reg2 << 2) & 0x0c) | (reg3 & 0x03)));
                }
                catch
                {
                    putlog = putlog_Usage_Add_Sub("sub", _srcLine, _inst, _args);
                }
            }
            else
            {
                putlog = putlog_Usage_Add_Sub("sub", _srcLine, _inst, _args);
            }
            if (putlog == 0)
                return parsedLine;
            else
                return null;
        }
        /// <summary>
        /// Takes no operands and emits the word 0.
        /// </summary>
        public PARSEDLINE verify_rst(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}\n\t\t no argument is required.");
                return null;
            }

            // The comma check is given a limit of 1 here, and its result is ignored.
            tool.checkComma(_inst, _args, 1, _srcLine);
            parsedLine = new PARSEDLINE(_inst, parsedArgument, 0);
            return parsedLine;
        }

        /// <summary>
        /// Prints both branch forms and returns -1.
        /// </summary>
        public int putlog_Usage_Branch(string _cmd, int _srcLine, string _inst, string _args)
        {
            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n" +
                $"\tSyntax :\n\t\t{_cmd} loopcount, address\n" +
                $"\t\t\t loopcount is a constant (0 to 63)\n" +
                $"\t\t\t address is a label which speicifies to offset.\n" +
                $"\t\t{_cmd} var1, address\n" +
                $"\t\t\t address is a label which speicifies to offset.");
            return -1;
        }
        /// <summary>
        /// Takes two operands: a loop count from 0 to 63 or a variable, then a label. The label is
        /// kept as text and the value is -1. instDictionary_Addr gives branch the base 0xffff.
        /// </summary>
        public PARSEDLINE verify_branch(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine = null;
            string[] parsedArgument = null;
            int checkNum;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                putlog_Usage_Branch("branch", _srcLine, _inst, _args);
                return null;
            }

            checkNum = -1;
            try
            {
                // The indexer throws for a name that is not a variable. That exception is how
                // control reaches the constant check in the catch.
                checkNum = tool.variableDictionary[parsedArgument[0]];
                if (parsedArgument[0].Contains('-') || parsedArgument[0].Contains('+') || checkNum < 0)
                    putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", "1st", _srcLine, _inst, _args, 4);
            }
            catch
            {
                int loopval = -1;
                try
                {
                    // The loop count is decimal only. 63 passes, while 64 and "3fh" are refused.
                    loopval = Convert.ToInt32(parsedArgument[0]);
                    if (loopval < 0 || loopval > 63)
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Out of range [Code] {_inst} {_args}\n\t\tthe loop count should be 0-63.");
                        putlog = -1;
                    }
                }
                catch
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}\n\t\tthe loopcount should be decimal value, ra, rb, rc, or rd");
                    putlog = -1;
                }
            }
            // The address must be a label. If the second operand parses as a decimal integer, the
            // line is rejected; the empty catch is the success path.
            try
            {
                Convert.ToInt32(parsedArgument[1]);
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\t\tthe address should be the name of label.");
                putlog = -1;
            }
            catch
            {
            }
            // The comma check runs after the operand checks, and its result is ignored.
            tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine);

            if (putlog < 0)
                return null;
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);

            return parsedLine;
        }
        /// <summary>
        /// Takes no operands and emits 0xc400.
        /// </summary>
        public PARSEDLINE verify_int(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine = null;
            string[] parsedArgument = null;

            INSTRUCTION instruction = instDictionary[_inst];
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}\n\t\t no argument is required.");
                return null;
            }
            tool.checkComma(_inst, _args, 1, _srcLine);
            parsedLine = new PARSEDLINE(_inst, parsedArgument, 0xc400);
            return parsedLine;
        }
        /// <summary>
        /// Prints the end syntax with its two optional flags and returns -1.
        /// </summary>
        public int putlog_Usage_End(string _cmd, int _srcLine, string _inst, string _args)
        {
            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\t{_cmd} i, r\n\t\t\t Interrpt(i) is an optional flag\n\t\t\t Rest(r) is an optional flag");
            return -1;
        }
        /// <summary>
        /// Accepts up to two flags: i sets 0x1000 and r sets 0x0800, on the base 0xc000. end gives
        /// 0xc000, end i gives 0xd000, end r gives 0xc800, and both end i, r and end r, i give
        /// 0xd800.
        /// </summary>
        public PARSEDLINE verify_end(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine = null;
            string[] parsedArgument = null;

            INSTRUCTION instruction = instDictionary[_inst];
            int flagvalue = -1;
            parsedArgument = tool.checkNumberOfArgument(_inst, _args, instruction.minArgNum, instruction.maxArgNum, _srcLine);
            if (parsedArgument == null)
            {
                putlog = putlog_Usage_End("end", _srcLine, _inst, _args);
                return null;
            }
            tool.checkComma(_inst, _args, instruction.maxArgNum, _srcLine);
            // With no operands, only the base 0xc000 remains.
            if (parsedArgument.Length == 0)
            {
                flagvalue = 0x0000;
            }
            else if (parsedArgument.Length == 1)
            {
                try
                {
                    if (parsedArgument[0] == "i")
                        flagvalue = 0x1000;
                    else if (parsedArgument[0] == "r")
                        flagvalue = 0x0800;
                    else
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 1st argument should be i or r");
                        putlog = -1;
                    }
                }
                catch
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 1st argument should be i or r");
                    putlog = -1;
                }
            }
            else if (parsedArgument.Length == 2)
            {
                try
                {
                    // A repeated flag, as in end i, i, is an error. The checks below still run, so
                    // every problem on the line is logged.
                    if (parsedArgument[0] == parsedArgument[1])
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR 04] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 1st and 2nd argument are same.");
                        putlog = -1;
                    }

                    if (parsedArgument[0] != "i" && parsedArgument[0] != "r")
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 1st argument should be i or r");
                        putlog = -1;
                    }
                    if (parsedArgument[1] != "i" && parsedArgument[1] != "r")
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\tthe 2nd argument should be i or r");
                        putlog = -1;
                    }

                    // flagvalue starts at -1, so the i case must assign rather than OR. With one i
                    // and one r the two lines give 0x1000 and then 0x1800. On error paths a
                    // leftover -1 does no harm, because putlog is already -1.
                    if (parsedArgument[0] == "i" || parsedArgument[1] == "i")
                        flagvalue = 0x1000;
                    if (parsedArgument[0] == "r" || parsedArgument[1] == "r")
                        flagvalue |= 0x0800;
                }
                catch
                {
                    putlog = putlog_Usage_End("end", _srcLine, _inst, _args);
                }
            }
            else
            {
                putlog = putlog_Usage_End("end", _srcLine, _inst, _args);
            }
            // The & 0x1800 keeps only the two flag bits.
            if (putlog < 0)
                return null;
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, (0xc000 | (flagvalue & 0x1800)));

            return parsedLine;
        }

        /// <summary>
        /// Prints the trigger syntax with s and w groups and returns -1.
        /// </summary>
        public int putlog_Usage_Trigger(string _cmd, int _srcLine, string _inst, string _args)
        {
            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n" +
                $"\tSyntax :\n\t\t{_cmd} trigger w{{source1|source2|....}}\n" +
                $"\t\t\t source is the source of the trigger (1,2,3,e)\n" +
                $"\t\t{_cmd} trigger s{{target1|target2|....}}\n" +
                $"\t\t\t target is the target of the trigger (1,2,3,e)");

            return -1;
        }
        /// <summary>
        /// Operands are brace groups: s{...} lists targets and w{...} lists sources, each drawn
        /// from 1, 2, 3 and e and separated by |. The shape is checked, duplicates are rejected,
        /// and the groups become bits of a word based on 0xe000. Target 1, 2, 3 and e give 0x02,
        /// 0x04, 0x08 and 0x40; source 1, 2, 3 and e give 0x80, 0x100, 0x200 and 0x1000.
        /// </summary>
        public PARSEDLINE verify_trigger(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            // Removing all whitespace first lets every position test below work on characters
            // alone.
            string argumentsClearedSpace = Regex.Replace(_args, @"\s+", "");
            // At least one group letter must appear somewhere in the text.
            if (!argumentsClearedSpace.Contains("s") && !argumentsClearedSpace.Contains("w"))
            {
                putlog = putlog_Usage_Trigger("trigger", _srcLine, _inst, _args);
                return null;
            }

            // This test fails only when both braces are missing. A text with just one brace is
            // caught by the position test below.
            if (!argumentsClearedSpace.Contains("{") && !argumentsClearedSpace.Contains("}"))
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments {{ .. }} position  [Code] {_inst} {_args}\n\t\t sources and triggers should be placed in {{   }}.");
                return null;
            }
            else if (argumentsClearedSpace.Length < 4)
            {
                // Fewer than four characters cannot hold a letter, two braces and one item, as in
                // s{1}.
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\t sources and triggers are required in {{   }}.");
                return null;
            }
            else if (argumentsClearedSpace[1] != '{' || argumentsClearedSpace[argumentsClearedSpace.Length - 1] != '}' || (argumentsClearedSpace[argumentsClearedSpace.Length - 2] == '|' && argumentsClearedSpace.Length > 4))
            {
                // The text must start with a letter followed by {, end with }, and not end in |}.
                // So "s{1|}" is refused, while "w{1}s{2}" passes.
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments {{ .. }} position  [Code] {_inst} {_args}\n\t\t sources and triggers should be placed in {{   }}.");
                return null;
            }

            // checking target and source is duplicated or not
            string[] wt = { Regex.Match(argumentsClearedSpace, @"s{.*?}").Value, Regex.Match(argumentsClearedSpace, @"w{.*?}").Value };
            // wt[0] holds the first s group and wt[1] the first w group. A missing group is an
            // empty string and is skipped. The lazy .*? stops at the first closing brace.
            foreach (string wtString in wt)
            {
                if (wtString == "" || wtString == null)
                {
                    continue;
                }
                int open_val_num = 0;
                foreach (Match m in Regex.Matches(wtString, @"{"))
                    open_val_num++;

                int close_val_num = 0;
                foreach (Match m in Regex.Matches(wtString, @"}"))
                    close_val_num++;

                // More than two of either brace, or unequal counts of the two, is a syntax error.
                if (open_val_num > 2 || open_val_num != close_val_num || close_val_num > 2)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax {{ }} number  [Code] {_inst} {_args}");
                    return null;
                }

                int is1 = 0;
                foreach (Match m in Regex.Matches(wtString, @"1"))
                    is1++;

                int is2 = 0;
                foreach (Match m in Regex.Matches(wtString, @"2"))
                    is2++;

                int is3 = 0;
                foreach (Match m in Regex.Matches(wtString, @"3"))
                    is3++;

                int isend = 0;
                foreach (Match m in Regex.Matches(wtString, @"e"))
                    isend++;

                // Each item may appear once per group, so s{1|1} is refused. The same item in both
                // an s group and a w group is allowed.
                if (is1 > 1 || is2 > 1 || is3 > 1 || isend > 1)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] duplicated triggers [Code] {_inst} {_args}");
                    return null;
                }
            }

            // The count check runs on the whitespace-free text. A null result is reported as too
            // many items.
            string[] parsedArgument = fixedArgumentCheck(_inst, argumentsClearedSpace, _srcLine);
            int val;
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax {{|}} number  [Code] {_inst} {_args}\n\t\t Too many sources or targets.");
                return null;
            }

            val = 0;
            for (int i = 0; i < wt.Length; i++)
            {
                string itr = wt[i];
                int inc;
                if (itr == "" || itr == null)
                    continue;

                inc = 0;
                try
                {
                    // Splitting on the letters, braces and | leaves empty strings at the edges.
                    // "s{1|2|3|e}" gives seven pieces ("", "", 1, 2, 3, e, ""), which is why seven
                    // is the most allowed.
                    parsedArgument = itr.Split(new[] { 'w', 's', '{', '}', '|' });
                    if (parsedArgument == null || parsedArgument.Length > 7)
                    {
                        tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax {{|}} number  [Code] {_inst} {_args}\n\t\t Too many sources or targets.");
                        return null;
                    }
                    foreach (string itr2 in parsedArgument)
                    {
                        if (itr2 == "")
                            continue;
                        // Items set bits 0, 1, 2 and 5 of inc. Any other piece, such as 4, is an
                        // unknown item.
                        switch (itr2)
                        {
                            case "1":
                                inc |= 1 << 0;
                                break;
                            case "2":
                                inc |= 1 << 1;
                                break;
                            case "3":
                                inc |= 1 << 2;
                                break;
                            case "e":
                                inc |= 1 << 5;
                                break;
                            default:
                                {
                                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid arguments [Code] {_inst} {_args}\n\t\t Unknown sources or targets.");
                                    return null;
                                }

                        }

                    }


                }
                catch
                {
                    putlog = putlog_Usage_Trigger("trigger", _srcLine, _inst, _args);
                    return null;
                }


                // For the s group, inc is shifted left 1 and masked with 0x4e: s{1|e} gives inc
                // 0x21, then 0x42, word 0xe042. For the w group, inc is shifted left 7 and masked
                // with 0x1380: w{2|3} gives inc 0x06, then 0x300, word 0xe300.
                if (i == 0)
                    val |= (inc << 1) & 0x4e;
                else if (i == 1)
                    val |= (inc << 7) & 0x1380;
            }


            // The operand array stored here holds the pieces of the last group split in the loop,
            // not the original operand list.
            if (putlog < 0)
                return null;
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0xe000 | val);
            return parsedLine;
        }
        /// <summary>
        /// Takes no operands and emits 0xe000, the trigger base with no bits set.
        /// </summary>
        public PARSEDLINE verify_trig_clear(string _inst, string _args, int _srcLine)
        {
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);
            if (parsedArgument == null)
            {
                tool.putlogs($"At Line {_srcLine + 1} [ERROR] Invalid argument [Code] {_inst} {_args}\n\t\t no argument is required.");
                return null;
            }
            else
                parsedLine = new PARSEDLINE(_inst, parsedArgument, 0xe000);
            return parsedLine;
        }
        /// <summary>
        /// Prints the compare-jump syntax and returns -1.
        /// </summary>
        public int putlog_Usage_Jump(string _cmd, int _srcLine, string _inst, string _args)
        {
            tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}\n\tSyntax :\n\t\t{_cmd} var1, var2, address\n\t\t\t var1 is ad variable (ra, rb, rc, rd)\n\t\t\t var2 is ad variable (ra, rb, rc, rd)\n\t\t\t address is a label which specifies the offset");
            return -1;
        }
        /// <summary>
        /// Returns 0 for a dictionary variable without + or -. Otherwise it logs the message
        /// listing ra to rd for _nth and returns -1. Unlike the third ramp operand, no sign is
        /// allowed even at the start.
        /// </summary>
        public int check_jump_var(string _var, string _nth, int _srcLine, string _inst, string _args)
        {
            int putlog = 0;
            if (tool.variableDictionary.ContainsKey(_var))
            {
                if (_var.Contains('-') || _var.Contains('+'))
                {
                    putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", _nth, _srcLine, _inst, _args, 4);
                }
            }
            else
            {
                putlog = putlog_Usage_var_argument("[ERROR] Invalid arguments", _nth, _srcLine, _inst, _args, 4);
            }
            return putlog;

        }
        /// <summary>
        /// Takes three operands: two variables and a label. The value is -1 and the operands are
        /// kept as text; jne's base word in instDictionary_Addr is 0x8800. Failures are ORed into
        /// putlog, and since each failure is -1, one failure keeps putlog at -1.
        /// </summary>
        public PARSEDLINE verify_jne(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null)
            {
                putlog |= putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                return null;
            }
            else
            {
                if (parsedArgument.Length == 0)
                {
                    putlog |= putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                }
                else if (parsedArgument.Length > 3)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}");
                    putlog = -1;
                }
                // An empty operand string skips the variable check.
                if (parsedArgument[0] != null && parsedArgument[0].Length > 0)
                    putlog |= check_jump_var(parsedArgument[0], "1st", _srcLine, _inst, _args);
                if (parsedArgument[1] != null && parsedArgument[1].Length > 0)
                    putlog |= check_jump_var(parsedArgument[1], "2nd", _srcLine, _inst, _args);

                if (putlog < 0)
                    return null;
                else
                    parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            }
            return parsedLine;
        }

        /// <summary>
        /// Same checks as verify_jne. The base word for jl is 0x8a00.
        /// </summary>
        public PARSEDLINE verify_jl(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null)
            {
                putlog = putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                return null;
            }
            else
            {
                if (parsedArgument.Length == 0)
                {
                    putlog |= putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                }
                else if (parsedArgument.Length > 3)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}");
                    putlog = -1;
                }
                if (parsedArgument[0] != null && parsedArgument[0].Length > 0)
                    putlog |= check_jump_var(parsedArgument[0], "1st", _srcLine, _inst, _args);
                if (parsedArgument[1] != null && parsedArgument[1].Length > 0)
                    putlog |= check_jump_var(parsedArgument[1], "2nd", _srcLine, _inst, _args);

                if (putlog < 0)
                    return null;
                else
                    parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            }

            return parsedLine;
        }
        /// <summary>
        /// Same checks as verify_jne. The base word for jge is 0x8c00.
        /// </summary>
        public PARSEDLINE verify_jge(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null)
            {
                putlog = putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                return null;
            }
            else
            {
                if (parsedArgument.Length == 0)
                {
                    putlog |= putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                }
                else if (parsedArgument.Length > 3)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}");
                    putlog = -1;
                }

                if (parsedArgument[0] != null && parsedArgument[0].Length > 0)
                    putlog |= check_jump_var(parsedArgument[0], "1st", _srcLine, _inst, _args);
                if (parsedArgument[1] != null && parsedArgument[1].Length > 0)
                    putlog |= check_jump_var(parsedArgument[1], "2nd", _srcLine, _inst, _args);

                if (putlog < 0)
                    return null;
                else
                    parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            }
            return parsedLine;
        }
        /// <summary>
        /// Same checks as verify_jne. The base word for je is 0x8e00.
        /// </summary>
        public PARSEDLINE verify_je(string _inst, string _args, int _srcLine)
        {
            int putlog = 0;
            PARSEDLINE parsedLine;
            string[] parsedArgument = fixedArgumentCheck(_inst, _args, _srcLine);

            if (parsedArgument == null)
            {
                putlog = putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                return null;
            }
            else
            {
                if (parsedArgument.Length == 0)
                {
                    putlog |= putlog_Usage_Jump("jne", _srcLine, _inst, _args);
                }
                else if (parsedArgument.Length > 3)
                {
                    tool.putlogs($"At Line {_srcLine + 1} [ERROR] Wrong syntax [Code] {_inst} {_args}");
                    putlog = -1;
                }

                if (parsedArgument[0] != null && parsedArgument[0].Length > 0)
                    putlog |= check_jump_var(parsedArgument[0], "1st", _srcLine, _inst, _args);
                if (parsedArgument[1] != null && parsedArgument[1].Length > 0)
                    putlog |= check_jump_var(parsedArgument[1], "2nd", _srcLine, _inst, _args);

                if (putlog < 0)
                    return null;
                else
                    parsedLine = new PARSEDLINE(_inst, parsedArgument, -1);
            }

            return parsedLine;
        }

        /// <summary>
        /// Entry point: sends a mnemonic to its checker and returns that checker's PARSEDLINE or
        /// null. The 41 cases here match the 41 table entries in the constructor. A new mnemonic
        /// needs both a case and an entry, because every checker reads its limits from
        /// instDictionary.
        /// </summary>
        public PARSEDLINE verifyStringArgs(string _inst, string _args, int _srcLine)
        {
            if (debugMode > 0)
                Console.WriteLine("inst : " + _inst + "  args " + _args + " scrLine " + _srcLine);

            switch (_inst)
            {
                case "mux_ld_start":
                    return verify_mux_ld_start(_inst, _args, _srcLine);
                case "mux_map_start":
                    return verify_mux_map_start(_inst, _args, _srcLine);
                case "mux_ld_end":
                    return verify_mux_ld_end(_inst, _args, _srcLine);
                case "mux_sel":
                    return verify_mux_sel(_inst, _args, _srcLine);
                case "mux_clr":
                    return verify_mux_clr(_inst, _args, _srcLine);
                case "mux_map_next":
                    return verify_mux_map_next(_inst, _args, _srcLine);
                case "mux_map_prev":
                    return verify_mux_map_prev(_inst, _args, _srcLine);
                case "mux_ld_next":
                    return verify_mux_ld_next(_inst, _args, _srcLine);
                case "mux_ld_prev":
                    return verify_mux_ld_prev(_inst, _args, _srcLine);
                case "mux_ld_addr":
                    return verify_mux_ld_addr(_inst, _args, _srcLine);
                case "mux_map_addr":
                    return verify_mux_map_addr(_inst, _args, _srcLine);

                case ".segment":
                    return verify_segment(_inst, _args, _srcLine);
                case "dw":
                    return verify_dw(_inst, _args, _srcLine);
                case "ds":
                    return verify_ds(_inst, _args, _srcLine);
                case "ramp":
                    return verify_ramp(_inst, _args, _srcLine);
                case "set_pwm":
                    return verify_set_pwm(_inst, _args, _srcLine);
                case "wait":
                    return verify_wait(_inst, _args, _srcLine);
                case "load_start":
                    return verify_load_start(_inst, _args, _srcLine);
                case "map_start":
                    return verify_map_start(_inst, _args, _srcLine);
                case "load_end":
                    return verify_load_end(_inst, _args, _srcLine);
                case "map_sel":
                    return verify_map_sel(_inst, _args, _srcLine);
                case "map_clr":
                    return verify_map_clr(_inst, _args, _srcLine);
                case "map_next":
                    return verify_map_next(_inst, _args, _srcLine);
                case "map_prev":
                    return verify_map_prev(_inst, _args, _srcLine);
                case "load_next":
                    return verify_load_next(_inst, _args, _srcLine);
                case "load_prev":
                    return verify_load_prev(_inst, _args, _srcLine);
                case "load_addr":
                    return verify_load_addr(_inst, _args, _srcLine);
                case "map_addr":
                    return verify_map_addr(_inst, _args, _srcLine);
                case "ld":
                    return verify_ld(_inst, _args, _srcLine);
                case "add":
                    return verify_add(_inst, _args, _srcLine);
                case "sub":
                    return verify_sub(_inst, _args, _srcLine);
                case "rst":
                    return verify_rst(_inst, _args, _srcLine);
                case "branch":
                    return verify_branch(_inst, _args, _srcLine);
                case "int":
                    return verify_int(_inst, _args, _srcLine);
                case "end":
                    return verify_end(_inst, _args, _srcLine);
                case "trigger":
                    return verify_trigger(_inst, _args, _srcLine);
                case "trig_clear":
                    return verify_trig_clear(_inst, _args, _srcLine);
                case "jne":
                    return verify_jne(_inst, _args, _srcLine);
                case "jl":
                    return verify_jl(_inst, _args, _srcLine);
                case "jge":
                    return verify_jge(_inst, _args, _srcLine);
                case "je":
                    return verify_je(_inst, _args, _srcLine);
                // An unknown name returns null without any tool.putlogs message. The only trace is
                // a console line when debugMode is above 0.
                default:
                    if (debugMode > 0)
                        Console.WriteLine("unknown command");
                    return null;
            }
        }
        /// <summary>
        /// Returns the first table key that equals some piece of the line, or null if none does.
        /// Keys are tried in the dictionary's enumeration order, not in the line's order, and
        /// matching is exact and case-sensitive. So "loop: wait 0.1" yields wait, and a label
        /// spelled like a mnemonic, such as end:, would also match.
        /// </summary>
        public string findInst(string _codeLine)
        {
            // Splitting on colon as well separates a label from the mnemonic after it. The empty
            // pieces this produces never equal a key.
            string[] parsedArgument = _codeLine.Split(new[] { ' ', ',', ':', '\t' });

            foreach (KeyValuePair<string, INSTRUCTION> kp in instDictionary)
            {
                string key = kp.Key;

                foreach (string element in parsedArgument)
                {
                    if (element == key)
                    {
                        return key;
                    }
                }
            }
            return null;
        }    }
}
