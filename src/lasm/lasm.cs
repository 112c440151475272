/*
 * Declares field-only records for an assembler: source lines with label, instruction, arguments,
 * source line number and encoded word; named segments with bounds and a label map; instruction
 * names with argument-count limits; and parsed lines. Each constructor only stores its arguments,
 * with no checks.
 */
using System.Collections.Generic;

namespace lasm
{
    public class CODELINE
    {
        public string label;
        public string inst;
        public string[] args;
        public int scrLineNum;
        public int hexData;
        public CODELINE(string _label, string _inst, string[] _args, int _scrLineNum, int _hexData)
        {
            label = _label;
            inst = _inst;
            // The array reference is stored, not copied, so later changes by the caller show
            // through here.
            args = _args;
            scrLineNum = _scrLineNum;
            hexData = _hexData;
        }
    }
    public class SEGMENT
    {
        public string name;
        public int start;
        public int end;
        public Dictionary<string, int> labels;
        public SEGMENT(string _name)
        {
            name = _name;
            // Created empty here, so a constructed segment's label map is never null.
            labels = new Dictionary<string, int>();
            // Both bounds begin at -1 rather than 0.
            end = -1;
            start = -1;
        }
    }
    public class INSTRUCTION
    {
        public string name;
        /// <summary>
        /// Stored as given; nothing here checks that minArgNum is at most maxArgNum.
        /// </summary>
        public int minArgNum;
        public int maxArgNum;
        public INSTRUCTION(string _name, int _minArgNum, int _maxArgNum)
        {
            name = _name;
            minArgNum = _minArgNum;
            maxArgNum = _maxArgNum;
        }
    }
    public class PARSEDLINE
    {
        public string[] args;
        public int hexData;
        /// <summary>
        /// hexData is the encoded word, or -1 while it waits for a label address.
        /// </summary>
        public PARSEDLINE(string _inst, string[] _args, int _hexData)
        {
            args = _args;
            hexData = _hexData;
        }
    }
}
