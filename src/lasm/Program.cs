/*
 * Assembles a .src source file for three program segments into a listing (.lst), a hex image
 * (.hex) and a log (.log), each named after the source. Main checks the arguments and reads the
 * source lines. It then calls parsing, pre_processing, creating_lst, creating_hex and creating_log
 * in that order. Each stage after parsing reads the static state the earlier ones filled:
 * codeLineData, whose index is a word's address, labelDictionary, segmentDictionary and the three
 * SEGMENT ranges. parsing places every word and label first, so pre_processing can then encode the
 * instructions whose operands depend on those addresses. Outside debug mode a negative stage
 * result stops the run, and the log file records the error and warning counts taken from the
 * gathered log text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace lasm
{
    class Program
    {
        /// <summary>
        /// Build stamp appended to the version number in the banner text of stringDefault.
        /// </summary>
        private static string date = "1703080";
        /// <summary>
        /// Debug level, 0 unless set from the number after -mlp. Any value above 0 adds trace
        /// output and lets Main go on past a failed stage; a value above 1 also makes parsing trace
        /// each checked argument.
        /// </summary>
        private static int debug = 0;

        /// <summary>
        /// Instruction table used to recognise mnemonics, check their arguments and supply base
        /// codes; Main creates it only after the source file has been read.
        /// </summary>
        private static INSTRUCTIONS clInst = null;
        /// <summary>
        /// Log and text helper shared by every stage; its logs collection is what the listing and
        /// the log file count errors and warnings from.
        /// </summary>
        private static TOOLS tool = null;

        /// <summary>
        /// Program words in address order: parsing appends one entry per word, so index j is
        /// address j, and pre_processing, creating_lst and creating_hex all index it that way.
        /// Label-only lines and .segment directives add no entry.
        /// </summary>
        private static List<CODELINE> codeLineData = new List<CODELINE>();

        /// <summary>
        /// Code ranges for program1 to program3 at index 0 to 2; parsing sets each start, end and
        /// label table, and pre_processing reaches the other two from index i with (i + 1) % 3 and
        /// (i + 2) % 3.
        /// </summary>
        private static SEGMENT[] segments = { new SEGMENT("program1"), new SEGMENT("program2"), new SEGMENT("program3") };

        /// <summary>
        /// Raw source lines; a CODELINE's scrLineNum is a 0-based index into this array, and an
        /// index at or past its length marks a word that has no source line.
        /// </summary>
        private static string[] codeSourceFile;
        /// <summary>
        /// Every label mapped to the address of the word it stands on, across all segments; parsing
        /// rejects a second definition of a name.
        /// </summary>
        private static Dictionary<string, int> labelDictionary;
        /// <summary>
        /// Segment name mapped to its start address; once parsing has seen at least one .segment it
        /// holds all three names, as any missing one is added.
        /// </summary>
        private static Dictionary<string, int> segmentDictionary;
        private static string stringDefault = "\n =========================================================\n LED052509 Compiler v.1.0.0." + date + "\n Copyright CalteZa Inc. 2017\n =========================================================";
        /// <summary>
        /// Output paths, set in Main by swapping the source path's extension. They stay null when
        /// the run ends before that point; creating_log then cannot create its file and returns -1,
        /// as File.Create rejects a null path.
        /// </summary>
        private static string strHexFileName = null;
        private static string strLstFileName = null;
        private static string strBinFileName = null;
        private static string strLogFileName = null;

        /// <summary>
        /// Words left over, 255 minus the word count, set by creating_lst and printed by
        /// creating_log.
        /// </summary>
        private static int free_mem = 0;

        /// <summary>
        /// Timestamps in yyyy_MMdd_HHmmss form. endTime stays null unless Main reaches the listing
        /// stage, and creating_log uses that to choose between its success and failure footers.
        /// </summary>
        private static string startTime = null;
        private static string endTime = null;

        /// <summary>
        /// Running totals; creating_lst adds to them and creating_log recounts them from the log
        /// text.
        /// </summary>
        private static int nError = 0;
        private static int nWarning = 0;

        /// <summary>
        /// Returns the level rather than a flag; callers compare it with 0 or 1.
        /// </summary>
        private static int isDebugMode()
        {
            return debug;
        }

        private static void setDebugMode(int _level)
        {
            debug = _level;
        }

        /// <summary>
        /// The argument is not used. Console.Clear is skipped when output is redirected, because it
        /// throws an IOException in that case.
        /// </summary>
        private static void printInit(string _print)
        {
            if (!Console.IsOutputRedirected) Console.Clear();
            tool.putlogs(stringDefault);
        }

        /// <summary>
        /// Runs the stages in order and stops at the first negative result unless debug mode is on.
        /// Several failure paths wait for a key press before returning, so a console window opened
        /// just for the run stays readable.
        /// </summary>
        static void Main(string[] args)
        {
            tool = new TOOLS(0);
            startTime = DateTime.Now.ToString("yyyy_MMdd_HHmmss");
            printInit("");

            if (isDebugMode() > 0)
            {
                tool.putlogs("---Input arguments---");
                for (int i = 0; i < args.Length; i++)
                {
                    tool.putlogs(i + " : " + args[i]);
                }
            }

            string strSrcFileName = null;
            try
            {

                // With no arguments, args[0] throws and the catch below reports the missing file.
                // A path containing a space arrives in two parts: when the first part lacks .src
                // and the second has it, they are joined with one space, so "my" and "prog.src"
                // give "my prog.src". A single argument without .src makes args[1] throw, which
                // lands in the same catch.
                strSrcFileName = args[0].Trim();
                    if (!strSrcFileName.Contains(".src"))
                    {
                        if (args[1] != null)
                            if (args[1].Contains(".src"))
                            {
                                strSrcFileName = args[0] + " " + args[1].TrimEnd();
                            }
                    }
            }
            catch
            {
                if (isDebugMode() > 0)
                {
                    strSrcFileName = "";
                }
                else
                {
                    tool.putlogs("\n[Error] : can't find .src file.");
                    Console.WriteLine("Press any key.");
                    Console.ReadKey();
                    // The output names are still null at this point, so creating_log returns -1
                    // without writing a file.
                    creating_log();
                    return;
                }
            }
            // A second argument is either the -mlp switch or part of a path; anything other than
            // -mlp goes into the rebuilt path.
            if (args.Length > 1)
            {
                try
                {
                    if (args[1].Trim() == "-mlp")
                    {

                        // The level after "-mlp" sets the debug mode. A missing or non-numeric
                        // level falls back to 1.
                        if (args.Length > 2)
                        {
                            try
                            {
                                // Example: "prog.src -mlp 2" sets level 2, which also turns on the
                                // per-argument trace in parsing.
                                setDebugMode(Convert.ToInt32(args[2]));
                            }
                            catch
                            {
                                setDebugMode(1);
                            }
                        }
                        else setDebugMode(1);
                    }
                    else
                    {
                        // Every argument is joined with spaces, so a path split across several
                        // arguments is rebuilt, without the trailing space.
                        strSrcFileName = "";
                        foreach (string p1 in args)
                        {
                            strSrcFileName = strSrcFileName + p1 + " ";
                        }
                        strSrcFileName = strSrcFileName.TrimEnd();
                        // Only containment is tested, so arguments "a", "b.src" and "x" give "a
                        // b.src x", which passes this check.
                        if (!strSrcFileName.Contains(".src"))
                        {
                            tool.putlogs("\n[Error] : can't find .src file..");
                            Console.WriteLine(strSrcFileName);
                            Console.WriteLine("Press any key.");
                            Console.ReadKey();
                            return;
                        }
                    }
                }
                catch
                {
                    // Reached only when handling args[1] or args[2] throws; this path returns
                    // without waiting for a key or writing a log.
                    tool.putlogs("\n[Error] : can't find .src file...");
                    return;
                }
            }
            tool.putlogs("Source File : " + strSrcFileName);

            // This is a substring test, so a path such as "x.src.bak" passes, and
            // Path.ChangeExtension then gives outputs such as "x.src.hex", because only the last
            // extension is replaced.
            if (!strSrcFileName.Contains(".src"))
            {
                tool.putlogs("\n[Error] : source file shoul be .src file");
                Console.WriteLine("Press any key.");
                Console.ReadKey();
            }
            else
            {
                //output file name

                strHexFileName = Path.ChangeExtension(strSrcFileName, ".hex");
                // The outputs sit next to the source: "dir/prog.src" gives "dir/prog.lst",
                // "dir/prog.hex" and so on.
                strLstFileName = Path.ChangeExtension(strSrcFileName, ".lst");
                strBinFileName = Path.ChangeExtension(strSrcFileName, ".bin");
                strLogFileName = Path.ChangeExtension(strSrcFileName, ".log");

                if (isDebugMode() > 0)
                {
                    tool.putlogs("");
                    tool.putlogs("---output files---");
                    tool.putlogs("hex file : " + strHexFileName);
                    tool.putlogs("lst file : " + strLstFileName);
                    tool.putlogs("bin file : " + strBinFileName);
                    tool.putlogs("log file : " + strLogFileName);
                }
                //file read

                try
                {
                    // A missing or unreadable file ends the run here without a log file.
                    codeSourceFile = File.ReadAllLines(strSrcFileName);
                }
                catch
                {
                    tool.putlogs("\n[Error] : can't find " + strSrcFileName + ".");
                    Console.WriteLine("Press any key.");
                    Console.ReadKey();
                    return;
                }


                // Built after the argument checks so the instruction table gets the debug level
                // they set.
                clInst = new INSTRUCTIONS(isDebugMode(), tool);

                int resultCompile = 0;

                // parsing returns 0 or -1. It fills codeLineData, labelDictionary,
                // segmentDictionary and segments even when it reports errors, which is what lets
                // debug mode carry on.
                resultCompile = parsing(codeSourceFile);

                if (resultCompile < 0)
                {
                    if (isDebugMode() > 0) Console.ReadKey();
                    try { strSrcFileName = args[0].Trim().ToLower(); }
                    catch {   Console.ReadKey(); }
                    
                    // Outside debug mode a failed parse ends with the log written and no listing
                    // or hex file; endTime is still null, so the log records a failed run.
                    if(isDebugMode() <= 0)
                    {
                        creating_log();
                        return;
                    }
                }

                // In debug mode each later stage runs even after a failure, so its trace output
                // still appears.
                if (resultCompile >= 0 || isDebugMode() > 0)
                {
                    resultCompile = pre_processing();
                }


                // Entering this block sets endTime, and creating_log treats a non-null endTime as
                // a finished run.
                if (resultCompile >= 0 || isDebugMode() > 0)
                {
                    //time stamp
                    endTime = DateTime.Now.ToString("yyyy_MMdd_HHmmss");

                    resultCompile = creating_lst();

                    // creating_lst returns 0 on every path shown, so outside debug mode the hex
                    // file always follows the listing.
                    if (resultCompile >= 0 || isDebugMode() > 0) resultCompile = creating_hex();
                }

                // Runs whether the stages succeeded or failed, once the output names are known.
                creating_log();

            }
        }

        /// <summary>
        /// Writes the listing. Source lines are printed in order, and every line that produced a
        /// word also shows its address and its 16-bit value. The label table, the segment table,
        /// the free word count and the error count follow. Source lines after the last word's line
        /// are not printed. The rst words added for missing segments have a source index past the
        /// file, so they are counted but not printed.
        /// </summary>
        static private int creating_lst()
        {
            string createStringData = null;

            if (!File.Exists(strLstFileName))
            {
                // File.Create returns an open stream; disposing it at once releases the file so
                // WriteAllText below can open it.
                File.Create(strLstFileName).Dispose();
            }

            // i is the first source line not yet printed; dataCnt is the current word's address,
            // as codeLineData is in address order.
            int i = 0, dataCnt = 0;

            foreach (CODELINE p1 in codeLineData)
            {
                // Lines between the previous word and this one, such as comments, blanks,
                // label-only lines and .segment directives, are printed with only their number.
                // When several words share one source line, as ds produces, i is already past that
                // line and this loop prints nothing.
                for (int j = i; j < p1.scrLineNum; j++)
                {
                    if (j < codeSourceFile.Length)
                        createStringData += String.Format(" {0:D3}", j + 1) + "            " + codeSourceFile[j] + "\n";
                }
                // The index check leaves out the added rst words, whose scrLineNum lies past the
                // file, while dataCnt still counts them. Each ds word prints its source line again
                // with its own address.
                if (p1.scrLineNum < codeSourceFile.Length)
                {
                    string gap = (p1.label != null) ? "    " : "        ";
                    // Example: the word at address 0x0C with value 0x9D80 from scrLineNum 19
                    // prints " 020 0C 9D80", then the gap and the trimmed source. A labelled line
                    // gets a four-space gap instead of eight.
                    createStringData += String.Format(" {0:D3}", p1.scrLineNum + 1) + String.Format(" {0:X2}", dataCnt) + String.Format(" {0:X4}", p1.hexData) + gap + codeSourceFile[p1.scrLineNum].TrimStart() + "\n";
                }
                dataCnt++;
                i = p1.scrLineNum + 1;
            }

            createStringData += "\n================================\n";
            createStringData += "Labels:\n";
            foreach (KeyValuePair<string, int> kvp in labelDictionary)
            {
                createStringData += kvp.Key + " = " + String.Format("{0:X02}",kvp.Value)+"\n";
            }

            createStringData += "\n================================\n";
            createStringData += "Segments:\n";
            foreach (KeyValuePair<string, int> kvp in segmentDictionary)
            {
                createStringData += kvp.Key + " = " + String.Format("{0:X02}",kvp.Value) + "\n";
            }

            createStringData += "\n================================\n";
            // Example: 40 words give 255 - 40 = 215; added rst words count as used.
            createStringData = createStringData + "Free memory: " + (255-dataCnt).ToString()+"\n";

            // Errors and warnings are counted here from the log text. A log entry counts when its
            // part before the first ';' contains "[ERROR] " or "[Warning] ". Messages spelled
            // "[Error]" are not counted. creating_log counts them again, as a failed run may not
            // reach this method.
            foreach (string p1 in tool.logs)
            {
                string[] splitStr = p1.Split(';');
                if (splitStr[0].Contains("[ERROR] ")) nError++;
                if (splitStr[0].Contains("[Warning] ")) nWarning++;
            }

            createStringData = createStringData + "Errors: " + nError.ToString() + "\n";
            // WriteAllText replaces the whole file, so nothing from an earlier listing remains.
            File.WriteAllText(strLstFileName, createStringData);

            tool.putlogs(strLstFileName+" file is generated.");
            free_mem = 255 - dataCnt;

            return 0;
        }

        /// <summary>
        /// Writes a 256-word memory image as byte pairs, eight words to a line, with unused
        /// addresses shown as 00 00. One "@ address name" line per segment follows, giving that
        /// segment's start.
        /// </summary>
        static private int creating_hex()
        {
            string createHEXData = null;

            if (!File.Exists(strHexFileName))
            {
                File.Create(strHexFileName).Dispose();
            }

            // Address j takes codeLineData[j]. The image has 256 slots, while parsing logs an
            // error once more than 255 words are placed.
            int[] memoryImage = Enumerable.Repeat(0, 256).ToArray();

            for (int i = 0; i < codeLineData.Count; i++)
                {
                    memoryImage[i] = codeLineData[i].hexData;
                }

            for (int i = 0; i < memoryImage.Length; i++) {
                // Each word is split into its high and low byte, so 0x9D80 becomes "9D 80"; bits
                // above the low 16 are masked off.
                createHEXData = createHEXData + String.Format("{0:X2}",(memoryImage[i] & 0xFF00) >> 8) + String.Format(" {0:X2}",(memoryImage[i] & 0xFF));

                // A newline follows every eighth word (addresses 7, 15, up to 255) and a space
                // follows the others, so the image fills 32 lines before the segment lines.
                if ((i + 1) % 8 == 0 && i!=0) createHEXData += "\n"; else createHEXData += " ";
            }

            // The three keys are present whenever parsing saw at least one .segment, since it adds
            // any that are missing.
            createHEXData = createHEXData + "@ " + String.Format("{0:X2}", segmentDictionary["program1"]) + " program1\n";
            createHEXData = createHEXData + "@ " + String.Format("{0:X2}", segmentDictionary["program2"]) + " program2\n";
            createHEXData = createHEXData + "@ " + String.Format("{0:X2}", segmentDictionary["program3"]) + " program3\n";
            File.WriteAllText(strHexFileName, createHEXData);
            tool.putlogs(strHexFileName + " file is generated.");
            return 0;
        }

        /// <summary>
        /// Joins the gathered log entries into the .log file and counts errors and warnings. It
        /// then appends the counts, the start time, and either an end time with free memory or a
        /// failure line, and prints several of these lines to the console. Entries are joined with
        /// no separator, so any line breaks come from the entries themselves.
        /// </summary>
        static private int creating_log()
        {
            if (!File.Exists(strLogFileName))
            {
                try {
                    File.Create(strLogFileName).Dispose();
                }
                catch
                {
                    // Returns -1 without writing when the file cannot be created, as when Main
                    // stops before strLogFileName is set.
                    return -1;
                }
            }

            string createLogData = null;

            foreach (string p1 in tool.logs)
            {
                createLogData += p1;
            }

            nError = tool.logs.Count(p1 => p1.Split(';')[0].Contains("[ERROR] "));
            nWarning = tool.logs.Count(p1 => p1.Split(';')[0].Contains("[Warning] "));
            if (nWarning != 0) createLogData = createLogData + nWarning.ToString() + " Warning\n";

            if (nError == 0)
            {
                // This message is logged after createLogData was gathered, so it does not appear
                // in the file itself.
                tool.putlogs(strLogFileName + " file is generated.");
            }
            else
            {
                createLogData = createLogData + nError.ToString() + " Errors\n";
                Console.WriteLine(nError.ToString() + " Errors");
            }

            createLogData = createLogData + "\nStart Time :" + startTime+"\n";
            Console.WriteLine("\nStart Time :" + startTime);
            // endTime is set only when Main got past parsing and pre-processing, or ran them in
            // debug mode; otherwise the failure line is written.
            if (endTime != null)
            {
                createLogData = createLogData + "End   Time :" + endTime+"\n";
                createLogData = createLogData + "Done without error\n";
                createLogData = createLogData + "Free Memory " + free_mem.ToString()+"\n";

                Console.WriteLine("End   Time :" + endTime);
                Console.WriteLine("Done without error");
                Console.WriteLine("Free Memory " + free_mem.ToString() + "\n");
            }
            else
            {
                createLogData = createLogData + "End   Time : Failed \n";
                Console.WriteLine("End   Time : Failed ");
            }
            File.WriteAllText(strLogFileName, createLogData);

            return 0;
        }

        /// <summary>
        /// Second pass over each segment's address range that encodes the words whose operands
        /// depend on placed addresses. These are table addresses for the load and map instructions,
        /// branch targets combined with a loop count or a variable, and forward conditional jumps.
        /// Only words whose instruction has an entry in clInst.instDictionary_Addr and whose
        /// hexData is negative are handled. Each failed check sets the result to -1 and skips that
        /// word, leaving its hexData unchanged.
        /// </summary>
        static private int pre_processing()
        {
            int preProcessingResult = 0;

            if (isDebugMode() > 0) tool.putlogs("\n=== Pre Processing ===\n");

            for(int i=0;i<segments.Length;i++)
            {
                SEGMENT p1 = segments[i];
                if(isDebugMode() > 0) tool.putlogs(p1.name + " >>>");
                // end is inclusive; a range that runs past codeLineData stops at the first missing
                // index, through the catch below.
                for(int j=p1.start;j< p1.end+1 ;j++)
                {
                    CODELINE p2;
                    try
                    {
                        p2 = codeLineData[j];
                    }
                    catch
                    {
                        break;
                    }

                    // A word whose hexData is already zero or positive keeps that value.
                    if (clInst.instDictionary_Addr.ContainsKey(p2.inst.Trim()) && (p2.hexData < 0))
                    {
                        if (isDebugMode() > 0)
                        {
                            String outString = "[" + String.Format("{0:X02}", j) + "]\t" + p2.inst + "\t";
                            if (p2.args != null)
                            {
                                foreach (string p1_1 in p2.args)
                                {
                                    if (p1_1 == null) break;
                                    outString = outString + p1_1 + " ";
                                }
                                outString = outString + "\t\t" + String.Format("0x{0:X4}", p2.hexData);
                            }
                            tool.putlogs(outString);
                        }

                        // tmpHex starts as the table's base code for the instruction, and the
                        // operand fields are OR'd into it.
                        int tmpHex = clInst.instDictionary_Addr[p2.inst.Trim()];

                        switch (p2.inst.Trim())
                        {
                            case "load_start":
                            case "map_start":
                            case "load_end":
                            case "load_addr":
                            case "map_addr":
                            case "mux_ld_start":
                            case "mux_map_start":
                            case "mux_ld_end":
                            case "mux_ld_addr":
                            case "mux_map_addr":
                                
                                // The operand is a label that may lie in any segment, but its
                                // address must be at most 127, as only 7 bits are stored. Example:
                                // a label at 0x25 gives tmpHex | 0x25, while one at 0x90 is
                                // rejected.
                                if (!labelDictionary.ContainsKey(p2.args[0].Trim()))
                                {
                                    if (p2.scrLineNum < codeSourceFile.Length)
                                        tool.putlogs("At Line " + (p2.scrLineNum+1).ToString() + " [ERROR] Can't find label " + p2.args[0] + " [Code] " + codeSourceFile[p2.scrLineNum]);
                                    preProcessingResult = -1;
                                    continue;
                                }
                                else
                                {
                                    int labelAddress = labelDictionary[p2.args[0].Trim()];
                                    if (labelAddress > 127)
                                    {
                                        if (p2.scrLineNum < codeSourceFile.Length)
                                            tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Mapping table can't be located over 127 [Code] " + codeSourceFile[p2.scrLineNum]);
                                        preProcessingResult = -1;
                                        continue;
                                    }
                                    else
                                    {
                                        p2.hexData = tmpHex | (labelAddress & 0x7F);
                                        continue;
                                    }
                                }
                            case "branch":

                                // The target label must lie in this segment. One found in either
                                // of the other two segments gets its own message; a label in no
                                // segment, such as one defined before the first .segment, gets the
                                // not-found message.
                                if ((segments[(i + 1) % 3].labels.Count > 0 && segments[(i + 1) % 3].labels.ContainsKey(p2.args[1].Trim())) ||
                                    (segments[(i + 2) % 3].labels.Count > 0 && segments[(i + 2) % 3].labels.ContainsKey(p2.args[1].Trim())))
                                {
                                    if (p2.scrLineNum < codeSourceFile.Length)
                                        tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Can't branch to another segment. [Code] " + codeSourceFile[p2.scrLineNum]);
                                    preProcessingResult = -1;
                                    continue;

                                }
                                else if (!segments[i].labels.ContainsKey(p2.args[1].Trim()))
                                {
                                    if (p2.scrLineNum < codeSourceFile.Length)
                                        tool.putlogs("At Line " + (p2.scrLineNum +1).ToString() + " [ERROR] Can't find the label in segment. [Code] " + codeSourceFile[p2.scrLineNum]);
                                    preProcessingResult = -1;
                                    continue;
                                }

                                // The target is stored relative to the segment start: start 0x40
                                // and a label at 0x47 give 7.
                                int tmpAddr = segments[i].labels[p2.args[1].Trim()] - p1.start;

                                if (tmpAddr > 127)
                                {
                                    if (p2.scrLineNum < codeSourceFile.Length)
                                        tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Can't branch more than 127 address. [Code] " + codeSourceFile[p2.scrLineNum]);
                                    preProcessingResult = -1;
                                    continue;
                                }
                                else
                                {
                                    int tmpValue1;
                                    try
                                    {
                                        // A numeric first argument is a loop count of at most 63.
                                        // It goes into bits 7-12 over base 0xA000, with the target
                                        // in bits 0-6. Example: count 3 and relative target 5 give
                                        // 0xA000 | 0x180 | 5 = 0xA185.
                                        tmpHex = 0xA000;
                                        tmpValue1 = Convert.ToInt32(p2.args[0].Trim());
                                        if (tmpValue1 > 63) {
                                            if (p2.scrLineNum < codeSourceFile.Length)
                                                tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Can't max loop count is 63. [Code] " + codeSourceFile[p2.scrLineNum]);
                                            preProcessingResult = -1;
                                            continue; }
                                        tmpValue1 = (tmpValue1 & 0x3F) << 7;
                                        tmpAddr = tmpAddr & 0x7F;
                                    }
                                    catch
                                    {
                                        // A non-numeric first argument makes Convert.ToInt32 throw
                                        // a FormatException, and the argument is then looked up as
                                        // a name in tool.variableDictionary.
                                        try
                                        {
                                            if (!tool.variableDictionary.ContainsKey(p2.args[0].Trim()))
                                            {
                                                if(p2.scrLineNum < codeSourceFile.Length)
                                                    tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Invalid Argument. [Code] " + codeSourceFile[p2.scrLineNum]);
                                                preProcessingResult = -1;
                                                continue;
                                            }
                                            else
                                            {
                                                // In the variable form the base is 0x8600, the
                                                // variable's low 2 bits fill bits 0-1 and the target
                                                // fills bits 2-8. Example: variable value 2 and
                                                // relative target 5 give 0x8600 | 2 | 0x14 = 0x8616.
                                                tmpHex = 0x8600;
                                                tmpValue1 = tool.variableDictionary[p2.args[0].Trim()] & 0x03;

                                                tmpAddr = (tmpAddr & 0x7F) << 2;
                                            }
                                        }
                                        catch
                                        {
                                            if(p2.scrLineNum < codeSourceFile.Length)
                                                tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Invalid Argument. [Code] " + codeSourceFile[p2.scrLineNum]);
                                            preProcessingResult = -1;
                                            continue;
                                        }
                                    }

                                    p2.hexData = tmpHex | tmpValue1 | tmpAddr ;
                                    continue;
                                }
                            case "jne":
                            case "jl":
                            case "jge":
                            case "je":
                                // The two compared variables are in args[0] and args[1], and the
                                // target label, which must lie in this segment, is in args[2].
                                string tmpJumpTarget = "";
                                if (!tool.variableDictionary.ContainsKey(p2.args[0].Trim()) || !tool.variableDictionary.ContainsKey(p2.args[1].Trim()))
                                {
                                    if(p2.scrLineNum < codeSourceFile.Length)
                                        tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Invalid Argument. [Code] " + codeSourceFile[p2.scrLineNum]);
                                    preProcessingResult = -1;
                                    continue;
                                }
                                else
                                {
                                    int tmpVariable1 = tool.variableDictionary[p2.args[0].Trim()];
                                    int tmpVariable2 = tool.variableDictionary[p2.args[1].Trim()];

                                    if (segments[(i + 1) % 3].labels.ContainsKey(p2.args[2].Trim()) || segments[(i + 2) % 3].labels.ContainsKey(p2.args[2].Trim()))
                                    {
                                        if(p2.scrLineNum < codeSourceFile.Length)
                                            tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Can't jump to another segment. [Code] " + codeSourceFile[p2.scrLineNum]);
                                        preProcessingResult = -1;
                                        continue;

                                    }
                                    if (!segments[i].labels.ContainsKey(p2.args[2].Trim()))
                                    {
                                        if(p2.scrLineNum < codeSourceFile.Length)
                                            tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Can't find the label in segment. [Code] " + codeSourceFile[p2.scrLineNum]);
                                        preProcessingResult = -1;
                                        continue;
                                    }

                                    try
                                    {
                                        tmpJumpTarget = p2.args[2].Trim();
                                    }
                                    catch
                                    {
                                        tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] No jump target [Code] " + codeSourceFile[p2.scrLineNum]);
                                        preProcessingResult = -1;
                                        continue;
                                    }

                                    // Counts the words skipped after this one. A jump at address
                                    // 0x10 to a label at 0x14 gives 0x14 - 0x10 - 1 = 3, and a
                                    // label on the very next word gives 0.
                                    int tmpJumpAddr = segments[i].labels[p2.args[2].Trim()] - j-1 ;

                                    if (tmpJumpAddr < 0) {
                                        tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Only forward jump allowed [Code] " + codeSourceFile[p2.scrLineNum]);
                                        preProcessingResult = -1;
                                        continue;
                                    }

                                    if (tmpJumpAddr > 31)
                                    {
                                        if (p2.scrLineNum < codeSourceFile.Length)
                                            tool.putlogs("At Line " + (p2.scrLineNum + 1).ToString() + " [ERROR] Can't skip more than 31 instructions [Code] " + codeSourceFile[p2.scrLineNum]);
                                        preProcessingResult = -1;
                                        continue;
                                    }
                                    else
                                    {
                                        // The skip count fills bits 4-8, the first variable bits
                                        // 2-3 and the second bits 0-1. Example: skip 3 with
                                        // variables 1 and 2 gives tmpHex | 0x30 | 0x04 | 0x02 =
                                        // tmpHex | 0x36.
                                        p2.hexData = tmpHex | ((tmpJumpAddr & 0x1F) << 4) | ((tmpVariable1 & 0x03) << 2) | (tmpVariable2 & 0x03);
                                    }

                                }
                                break;
                            // Any other instruction in the table is left as it is.
                            default:
                                continue;
                        }
                    }
                }
            }

            // Debug trace of every word after encoding, with its 0-based source index, followed by
            // the label, segment start and segment range tables.
            if (isDebugMode() > 0)
            {
                tool.putlogs("");
                tool.putlogs("---PreProcessing Result---");
                int tmpAddr = 0;
                foreach (CODELINE p1 in codeLineData)
                {
                    String outString = "[" + String.Format("{0:X02}", tmpAddr) + "]\t" + p1.inst + "\t";
                    if (p1.args != null)
                    {
                        foreach (string p1_1 in p1.args)
                        {
                            if (p1_1 == null) break;
                            outString = outString + p1_1 + " ";
                        }
                        outString = outString + "\t\t" + String.Format("0x{0:X4}", p1.hexData);
                    }
                    outString = outString + "\t srcLine : " + String.Format("{0:D4}", p1.scrLineNum);
                    tool.putlogs(outString);
                    tmpAddr++;
                }

                tool.putlogs("\n=== Label Info ===\n");

                foreach (KeyValuePair<string, int> kvp in labelDictionary)
                {
                    tool.putlogs(kvp.Key +" "+ String.Format("{0:X02}",kvp.Value));
                }

                tool.putlogs("\n=== Segment Address ===\n");
                foreach (KeyValuePair<string, int> kvp in segmentDictionary)
                {
                    tool.putlogs(kvp.Key + " " + String.Format("{0:X02}", kvp.Value));
                }

                tool.putlogs("\n=== Segment Info ===\n");
                foreach (SEGMENT p1 in segments)
                {
                    tool.putlogs(">  "+ p1.name);
                    tool.putlogs("   start " +String.Format("{0:X02}", p1.start));
                    tool.putlogs("   end   " + String.Format("{0:X02}", p1.end));
                    foreach(KeyValuePair<string,int> kvp in p1.labels)
                    {
                        tool.putlogs("   label : " + kvp.Key +" "+String.Format("{0:X02}",kvp.Value));
                    }
                }
            }

            return preProcessingResult;
        }

        /// <summary>
        /// First pass. It turns each source line into word entries, then walks those entries to
        /// give them addresses, record labels globally and per segment, and set the three segment
        /// ranges. Any failed check is logged and makes the result -1. The shared tables are filled
        /// either way, so the later stages can still run in debug mode.
        /// </summary>
        static private int parsing(string[] _src)
        {
            int parseResult = 0;

            // lineNum is the 0-based source index, raised once per source line on each path below,
            // so it stays in step with the foreach.
            int lineNum = 0;
            List<CODELINE> tmpCodeLine_List = new List<CODELINE>();
            if(isDebugMode() > 0) {
                tool.putlogs("");
                tool.putlogs("---Code in Source File---");
            }


            foreach (string line in _src)
            {
                if (isDebugMode() > 0) tool.putlogs("Line[" + lineNum + "]" + line);

                try
                {
                    // An empty or all-space line makes Trim()[0] throw, and the catch skips it as
                    // a blank line; a line starting with ';' is a comment.
                    if (line.Trim()[0] == ';')
                    {
                        lineNum++;
                        continue;
                    }
                }
                catch { lineNum++; continue; } //공란


                string tmpCodePart = tool.getCodePart(line); // 코드만 필터
                string tmpLabel = null;
                string tmpInst = null;

                // A ':' marks a label. If nothing follows it, the line becomes a label-only entry,
                // which takes no address; its label goes to the next word placed.
                if (tmpCodePart.Contains(":"))
                {
                    tmpLabel = tool.getLabel(tmpCodePart);
                    tmpInst = tool.getInstArgs(tmpCodePart).Trim();
                    if ((tmpInst == null) || (tmpInst == ""))
                    {
                        tmpCodeLine_List.Add(new CODELINE(tmpLabel, null, null, lineNum, 0));
                        lineNum++;
                        continue;
                    }
                }
                else
                {
                    tmpInst = tmpCodePart.Trim();
                }

                // findInst gives the matched instruction name, or null when none matches.
                // verifyStringArgs then returns the arguments and a hexData that becomes the
                // word's value, or for ds its word count.
                string instruction = clInst.findInst(tmpInst);

                if (instruction == null)
                {
                    // An unknown instruction adds no entry, so it takes no address.
                    tool.putlogs("At Line " + (lineNum + 1).ToString() + " [ERROR] Unknown Instruction [Code] " + line);
                    if (isDebugMode() > 0) Console.WriteLine("At Line " + (lineNum+1).ToString() + " [ERROR] Unknown Instruction [Code] " + line);
                    parseResult = -1;
                    lineNum++;
                }
                else
                {
                    //진짜 인스트럭션
                    string[] tmpArgs = null;

                    PARSEDLINE tmpParsedLine = null;
                    try
                    {
                        tmpParsedLine = clInst.verifyStringArgs(instruction, tool.getArgumentPart(instruction, tmpInst), lineNum);
                        if (tmpParsedLine != null) tmpArgs = tmpParsedLine.args; else { if (isDebugMode() > 0) Console.WriteLine("parse line is null"); parseResult = -1; lineNum++; continue; }
                        if (isDebugMode() > 1)
                        {
                            Console.Write("\n[>> parsing OK] " + tmpInst + " >> " + instruction + " \n");
                            for (int j = 0; j < tmpArgs.Length; j++)
                            {
                                if (tmpArgs[j] != null)
                                {
                                    tool.putlogs("\t>>Arguments " + j + ": " + tmpArgs[j]);
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                    catch
                    {
                        if (isDebugMode() > 0) tool.putlogs("\t>>Arguments : NULL");
                    }

                    // A dw's address is the count of the entries before it that take a word.
                    if (instruction.Trim().ToLower() == "dw" && tmpCodeLine_List.Count(entry => entry.inst != null && entry.inst.Trim() != ".segment") > 127)
                    {
                        
                        // Example: with 128 words before it, a dw would land at address 128 and is
                        // rejected; with 127 words it lands at 127 and is kept.
                        tool.putlogs("At Line " + (lineNum+1).ToString() + " [ERROR] dw have to be located lower than 128 [Code] " + line);
                        parseResult = -1;
                        lineNum++;
                        continue;
                    }

                    // "ds" reserves hexData words, one zero entry each, all on its source line. Only
                    // the first word carries the label.
                    if (instruction.Trim().ToLower() == "ds")
                    {
                        for (int cnt = 0; cnt < tmpParsedLine.hexData; cnt++)
                        {
                            // Example: a count of 3 adds three entries, which take three
                            // consecutive addresses.
                            tmpCodeLine_List.Add(new CODELINE((cnt == 0) ? tmpLabel : null, instruction, tmpArgs, lineNum, 0));
                        }
                        lineNum++;
                    }
                    else
                    {
                        tmpCodeLine_List.Add(new CODELINE(tmpLabel, instruction, tmpArgs, lineNum, tmpParsedLine.hexData));
                        lineNum++;
                    }
                    if (isDebugMode() > 1) tool.putlogs("");
                }

            }

            // Second walk: address counts the entries that take a word, and segment_tmpSelect is
            // the segment being filled, or -1 before the first .segment.
            labelDictionary = new Dictionary<string, int>();
            segmentDictionary = new Dictionary<string, int>();

            int segment_tmpSelect = -1;
            int address = 0;

            foreach (CODELINE p1 in tmpCodeLine_List)
            {
                // A label gets the address of the next word placed. It joins the current segment's
                // table before a .segment on the same line switches segments, so a label on a
                // .segment line belongs to the previous segment, or to none.
                if (p1.label!=null)
                {
                    try
                    {
                        labelDictionary.Add(p1.label, address);
                        if(segment_tmpSelect >= 0)  segments[segment_tmpSelect].labels.Add(p1.label, address);
                        if (p1.inst == null) continue;


                    }
                    catch
                    {
                        // Dictionary.Add throws on a repeated name, so the second definition is
                        // reported and the first address is kept.
                        if (p1.scrLineNum < codeSourceFile.Length)
                            tool.putlogs("At Line " + (p1.scrLineNum + 1) + " [ERROR] duplicated label is not allowed [Code] " + codeSourceFile[p1.scrLineNum]);
                        if (isDebugMode() > 0) Console.WriteLine("At Line " + (p1.scrLineNum + 1) + " [ERROR] duplicated label is not allowed [Code] " + codeSourceFile[p1.scrLineNum]);
                        parseResult = -1;
                        if (p1.inst == null) continue;
                    }
                }

                try
                {
                    // A .segment line takes no address. It records its name and start, closes the
                    // previous segment at address - 1 unless a ds already closed it, and switches
                    // the current segment. Only program1, program2 and program3 are accepted. A
                    // repeated name throws at Add before any range changes, so the current segment
                    // stays as it was.
                    if (p1.inst.Trim() == ".segment")
                    {
                        
                        if (p1.args[0].Trim() == "program1" || p1.args[0].Trim() == "program2" || p1.args[0].Trim() == "program3")
                        {
                            try
                            {
                                segmentDictionary.Add(p1.args[0], address);
                                if (segment_tmpSelect >= 0 && segments[segment_tmpSelect].end < 0)  segments[segment_tmpSelect].end = address-1;
                                if (p1.args[0].Trim() == "program1") segment_tmpSelect = 0;
                                else if (p1.args[0].Trim() == "program2") segment_tmpSelect = 1;
                                else if (p1.args[0].Trim() == "program3") segment_tmpSelect = 2;
                                segments[segment_tmpSelect].start = address;

                            }
                            catch
                            {
                                if(p1.scrLineNum < codeSourceFile.Length)
                                    tool.putlogs("At Line " + (p1.scrLineNum + 1) + " [ERROR] Duplicated Segment  is not allowed [Code] " + codeSourceFile[p1.scrLineNum]);
                                if (isDebugMode() > 0) Console.WriteLine("At Line " + (p1.scrLineNum + 1) + " [ERROR] Duplicated Segment  is not allowed [Code] " + codeSourceFile[p1.scrLineNum]);
                                parseResult = -1;
                            }
                        }
                        else
                        {
                            if(p1.scrLineNum < codeSourceFile.Length)
                                tool.putlogs("At Line " + (p1.scrLineNum + 1) + " [ERROR] Unknown Segment [Code] " + codeSourceFile[p1.scrLineNum]);
                            tool.putlogs("           Please use program1 for engine1,  program2 for engine2 and  program3 for engine3");
                            if (isDebugMode() > 0) Console.WriteLine("           Please use program1 for engine1,  program2 for engine2 and  program3 for engine3");
                            parseResult = -1;
                        }
                        continue;
                    }

                    // The first ds word in a segment ends that segment at its own address.
                    if(p1.inst.Trim() == "ds")
                    {
                        if(segment_tmpSelect >= 0 && segments[segment_tmpSelect].end < 0) segments[segment_tmpSelect].end = address;
                    }
                }
                catch
                {
                }


                // Count is checked before the add, so the 256th word (Count 255, address 255) and
                // each word after it is reported, yet still added.
                if (codeLineData.Count > 254)
                {
                    tool.putlogs("[ERROR] Not allow to assign instruction at the address 255 or more.");
                    if (isDebugMode() > 0) Console.WriteLine("[ERROR] Not allow to assign instruction at the address 255 or more.");

                    parseResult = -1;
                }


                codeLineData.Add(p1);
                address++;

            }

            // The last segment runs to the final word unless a ds already ended it.
            if (segment_tmpSelect >= 0 && segments[segment_tmpSelect].end < 0) segments[segment_tmpSelect].end = address-1;


            // Without any .segment there are no ranges to fill in, so the steps that complete the
            // three names are skipped.
            if (segmentDictionary.Count == 0)
            {
                tool.putlogs("[Error] : Can't find Engine assignment. Use .segment directive");
                if (isDebugMode() > 0) Console.WriteLine("[Error] : Can't find Engine assignment. Use .segment directive");
                parseResult = -1;
            }
            else
            {

                // An index past the last source line, so the words added below get no line in the
                // listing.
                int emptyLineNum = _src.Length+1;
               
                string[] tmpSegmentName = {"program1","program2","program3"};

                foreach (string p1 in tmpSegmentName)
                {
                    try
                    {
                        int tmpSegmentAddress = segmentDictionary[p1];
                    }
                    catch
                    {
                        // A missing segment gets one rst word at the next address, with its start
                        // and end both on that word, so all three names have an address for the
                        // hex file. Example: with 40 words and no program3, program3 starts at 40
                        // (0x28), and word 40 is that rst.
                        tool.putlogs("[Warning] : no .segment " + p1);
                        if(p1 == "program1") { segments[0].start = address; segments[0].end = address; }
                        else if(p1=="program2") { segments[1].start = address; segments[1].end = address; }
                        else if(p1 =="program3") { segments[2].start = address; segments[2].end = address; }
                        segmentDictionary.Add(p1, address++);
                        codeLineData.Add(new CODELINE(null, "rst", null, emptyLineNum++,0));
                    }
                } // 세그먼트 체크

                // A segment whose end is still negative ends just before the next segment's start.
                for (int i = 0; i < segments.Length; i++) {
                    if (segments[i].end < 0)
                    {
                        try
                        {
                            segments[i].end = segments[i + 1].start - 1;
                        }
                        catch
                        {
                            segments[i].start = (segments[i].start < 127) ? segments[i].start + 127 : 254;
                        }
                    }
                }
            }

            if (isDebugMode() > 0)
            {
                tool.putlogs("");
                tool.putlogs("---Parsing Result---");
                int tmpAddr = 0;
                foreach (CODELINE p1 in codeLineData)
                {
                    String outString = "[" + String.Format("{0:X02}",tmpAddr) + "]\t"+p1.inst+"\t";
                    if (p1.args != null)
                    {
                        foreach (string p1_1 in p1.args)
                        {
                            if (p1_1 == null) break;
                            outString = outString + p1_1 + " ";
                        }
                        outString = outString + "\t\t" + String.Format("0x{0:X4}",p1.hexData);
                    }
                    tool.putlogs(outString);
                    tmpAddr++;
                }

                tool.putlogs("\n=== Label Info ===\n");

                foreach (KeyValuePair<string, int> kvp in labelDictionary)
                {
                    tool.putlogs(kvp.Key + " " + String.Format("{0:X02}", kvp.Value));
                }

                tool.putlogs("\n=== Segment Address ===\n");
                foreach (KeyValuePair<string, int> kvp in segmentDictionary)
                {
                    tool.putlogs(kvp.Key + " " + String.Format("{0:X02}", kvp.Value));
                }

                tool.putlogs("\n=== Segment Info ===\n");
                foreach (SEGMENT p1 in segments)
                {
                    tool.putlogs(">  " + p1.name);
                    tool.putlogs("   start " + String.Format("{0:X02}", p1.start));
                    tool.putlogs("   end   " + String.Format("{0:X02}", p1.end));
                    foreach (KeyValuePair<string, int> kvp in p1.labels)
                    {
                        tool.putlogs("   label : " + kvp.Key + " " + String.Format("{0:X02}", kvp.Value));
                    }
                }
            }

            foreach (SEGMENT p1 in segments)
            {
                // end - start is the word count minus one, so a segment may hold at most 128
                // words; start 0x00 with end 0x80 is rejected.
                if (p1.end - p1.start > 127)
                {
                    tool.putlogs("[ERROR] "+ p1.name + " Segment size exceeds 127");
                    if (isDebugMode() > 0) Console.WriteLine("[ERROR] "+p1.name+" Segment size exceeds 127");
                    parseResult = -1;
                }
            }


            return parseResult;
        }
    }
}
