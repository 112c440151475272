using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;

namespace lasm
{
    internal class TOOLS
    {
        public Dictionary<string, ushort> variableDictionary;
        public List<string> logs;
        int debugMode = 0;

        public TOOLS(int _debugMode)
        {
            this.debugMode = _debugMode;
            logs = new List<string>();
            initVaribleData();
        }

        private void initVaribleData()
        {
            variableDictionary = new Dictionary<string, ushort>();
            variableDictionary.Add("ra", 0);
            variableDictionary.Add("rb", 1);
            variableDictionary.Add("rc", 2);
            variableDictionary.Add("rd", 3);

            // The "-" and "+" prefixed forms map to the same numbers as the plain names, "ra" to
            // "rd" being 0 to 3.
            variableDictionary.Add("-ra", 0);
            variableDictionary.Add("-rb", 1);
            variableDictionary.Add("-rc", 2);
            variableDictionary.Add("-rd", 3);

            variableDictionary.Add("+ra", 0);
            variableDictionary.Add("+rb", 1);
            variableDictionary.Add("+rc", 2);
            variableDictionary.Add("+rd", 3);
        }

        public void putlogs(string _logStr)
        {
            // The stored copy gets a trailing newline, the console copy does not.
            logs.Add(_logStr + "\n");
            Console.WriteLine(_logStr);
        }


        public int checkComma(string _inst, string _args, int _maxArgNum, int _srcLine)
        {
            int cnt_comma = 0;
            string tmpArgsStr;

            //calculate number of comma
            foreach (char ch in _args)
            {
                if (ch == ',')
                    cnt_comma++;
            }

            //check comma dup error.
            if ((_maxArgNum != 0) && (cnt_comma > _maxArgNum - 1))
            {
                tmpArgsStr = Regex.Replace(_args, @"\s+", "");
                //ignore last comma
                if (tmpArgsStr[tmpArgsStr.Length - 1] == ',')
                {
                    // display error message.
                    putlogs("At Line " + (_srcLine + 1) + " [Warning] unecessary comma(s) [Code] " + _inst + " " + _args + "\n\t\tignored by assembler.");

                }
                return -1;
            }
            else
                return 0;

        }



        public string[] checkNumberOfArgument(string _inst, string _args, int _minArgNum, int _maxArgNum, int _srcLine)
        {
            string[] suArgs = _args.Trim().Split(',');

            int numOfArg = suArgs.Length;
            foreach (string argStr in suArgs)
            {
                // Empty and blank pieces are dropped, as in the copy below, so "ra, ,rb" counts two.
                if (argStr.Trim() == "") // Ignore strange comma. 
                    numOfArg--;
            }

            // Check dup.
            if (numOfArg > _maxArgNum)
            {
                return null;
            }

            // Check lack.
            else if (numOfArg < _minArgNum)
            {
                return null;
            }

            // process with correct number of arguments
            else
            {
                // Size matches the count of non-blank pieces found above.
                string[] sArgs = new string[numOfArg];
                int sIdx = 0;
                foreach (string argStr in suArgs)
                {
                    if (argStr.Trim() != "")
                    {
                        sArgs[sIdx++] = argStr.Trim();
                        // A piece holding an inner space, e.g. "ra rb", makes the whole call
                        // return null.
                        string[] tmpArr = argStr.Trim().Split(' ');
                        if (tmpArr.Length > 1)
                        {
                            return null;
                        }
                    }
                }

                if (debugMode > 1)
                {
                    Console.WriteLine("At Line " + _srcLine + " [inst]" + _inst);

                    foreach (string argStr in sArgs)
                    {
                        Console.WriteLine("    [args]" + argStr.Trim());
                    }
                }
                return sArgs;
            }
        }

        /**
         * To extract arguments from codeLine
         * eg ) For " MOV [x] 76",
         * the " [x] 76" argument is extracted.
         **/
        public string getArgumentPart(string _inst, string _codeLine)
        {
            // To split between "codeMN" and "argument"
            string[] sArgsLine = new Regex(_inst).Split(_codeLine, 2);
            if (debugMode > 0)
            {
                foreach (string argStr in sArgsLine)
                    Console.WriteLine("     arg = " + argStr);
            }

            // Element 1 is all the text after the first match of _inst. _inst is used as a regex
            // pattern, so characters such as '.' or '+' in it act as regex operators.
            return sArgsLine[1];

        }



        public string getCodePart(string _codeLine)
        {
            if (_codeLine.Trim().Contains(";"))
            {
                // Keeps only the text before the first ';', trimmed; lines without ';' come back
                // untrimmed.
                return _codeLine.Split(';')[0].Trim();
            }
            else
            {
                return _codeLine;
            }
        }

        public string getLabel(string _codeLine)
        {
            // Without a ':' the whole trimmed line comes back as the label.
            return _codeLine.Split(':')[0].Trim();
        }

        public string getInstArgs(string _codeLine)
        {
            try
            {
                // Without a ':' index 1 is out of range and the catch yields null; text after a
                // second ':' is dropped.
                return _codeLine.Split(':')[1].Trim();
            }
            catch
            {
                return null;
            }
        }


    }
}
