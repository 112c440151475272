/*
 * Runs the built assembler end to end as a separate dotnet process, each test in its own fresh
 * temporary folder, and checks its console output and the .lst, .hex and .log files it writes next
 * to the source. RunAs writes the source text and starts the process, Run fixes the name prog.src
 * and appends options, and Output reads the matching prog file back. The small sources are built
 * so that their listing lines, addresses, words and error line numbers can be traced by hand in
 * the assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// INSTRUCTIONS rebuilds one static table in each constructor, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lasm.Tests
{
    /// <summary>
    /// Program keeps its state in static fields, so these tests start the built assembler as a
    /// process in a fresh folder, as a user would.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Each test instance gets its own folder, so a prog.lst left by another test can never
        /// satisfy an existence check.
        /// </summary>
        string dir = Directory.CreateTempSubdirectory("lasm").FullName;

        string RunAs(string _source, string _fileName, params string[] _args)
        {
            File.WriteAllText(Path.Combine(dir, _fileName), _source);
            // The working directory is the temp folder, so the output files land beside the source
            // under the same base name.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardInput = true };
            start.ArgumentList.Add(typeof(TOOLS).Assembly.Location);
            // With no extra arguments the file name alone is passed; the space-in-path test hands
            // in its own whole or split argument lists instead.
            foreach (string arg in (_args.Length > 0) ? _args : new[] { _fileName })
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            // Standard output is read to the end before WaitForExit, so a full pipe buffer cannot
            // stall the child while the test waits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        string Run(string _source, params string[] _options)
        {
            return RunAs(_source, "prog.src", new[] { "prog.src" }.Concat(_options).ToArray());
        }

        string Output(string _extension)
        {
            return File.ReadAllText(Path.Combine(dir, "prog" + _extension));
        }

        static string Lines(string _line, int _count)
        {
            return string.Concat(Enumerable.Repeat(_line + "\n", _count));
        }

        const string threeSegments = """
            .segment program1
            start:  set_pwm 255
                    wait 0.2
                    branch 5, start
                    end
            .segment program2
                    ld ra, 10
            tbl:    dw 1ffh
            .segment program3
                    map_start tbl
                    rst
            """;

        [Fact]
        public void Assembles_a_source_into_listing_image_and_log()
        {
            Assert.Contains("Done without error", Run(threeSegments));

            string lst = Output(".lst");
            // Each entry is source line, address and word. program1 takes 00 to 03, program2 takes
            // 04 and 05 with tbl at 05, and program3 takes 06 and 07. map_start tbl carries that
            // 05 as 9C05.
            foreach (string word in new[] { " 002 00 40FF", " 003 01 5A00", " 004 02 A280", " 005 03 C000", " 007 04 900A", " 008 05 01FF", " 010 06 9C05", " 011 07 0000" })
                Assert.Contains(word, lst);
            Assert.Contains("Labels:\nstart = 00\ntbl = 05\n", lst);
            Assert.Contains("Segments:\nprogram1 = 00\nprogram2 = 04\nprogram3 = 06\n", lst);
            Assert.Contains("Free memory: 247\n", lst);
            Assert.Contains("Errors: 0\n", lst);

            string[] hex = Output(".hex").Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // The image is 32 lines of 16 bytes (eight words each) followed by one @ line per
            // segment. All eight words fit on the first line, and the other 31 lines stay zero.
            Assert.Equal(35, hex.Length);
            Assert.Equal("40 FF 5A 00 A2 80 C0 00 90 0A 01 FF 9C 05 00 00", hex[0]);
            Assert.All(hex.Skip(1).Take(31), line => Assert.Equal(string.Join(" ", Enumerable.Repeat("00", 16)), line));
            Assert.Equal(new[] { "@ 00 program1", "@ 04 program2", "@ 06 program3" }, hex.Skip(32));

            Assert.Contains("Done without error", Output(".log"));
        }

        [Fact]
        public void Reports_errors_by_line_and_writes_no_listing_or_image()
        {
            string output = Run(".segment program1\n        set_pwm 1\n        blink 3\n        wait 0.9\n");
            foreach (string text in new[] { output, Output(".log") })
            {
                Assert.Contains("At Line 3 [ERROR] Unknown Instruction [Code]         blink 3", text);
                Assert.Contains("At Line 4 [ERROR] Argument is Out of range", text);
                Assert.Contains("End   Time : Failed", text);
            }
            // A failed run still writes the log, but neither the listing nor the image.
            Assert.False(File.Exists(Path.Combine(dir, "prog.lst")));
            Assert.False(File.Exists(Path.Combine(dir, "prog.hex")));

            // branch 2, b names a label that lives in program2, while jne names a label that
            // exists nowhere.
            output = Run(".segment program1\na:      set_pwm 1\n        branch 2, b\n        jne ra, rb, nowhere\n.segment program2\nb:      end\n");
            foreach (string text in new[] { output, Output(".log") })
            {
                Assert.Contains("At Line 3 [ERROR] Can't branch to another segment.", text);
                Assert.Contains("At Line 4 [ERROR] Can't find the label in segment.", text);
                Assert.Contains("End   Time : Failed", text);
            }
            Assert.False(File.Exists(Path.Combine(dir, "prog.lst")));
        }

        [Fact]
        public void Debug_level_two_prints_the_tables_and_mlp_alone_runs_at_level_one()
        {
            // -mlp 2 adds the instruction table and the output file names. -mlp with no level
            // shows the parsing result but not the table, as at level one.
            string output = Run(threeSegments, "-mlp", "2");
            foreach (string text in new[] { "---output files---", "lst file : prog.lst", "---Available Instructions---", "---Parsing Result---", "---PreProcessing Result---", "Done without error" })
                Assert.Contains(text, output);

            output = Run(threeSegments, "-mlp");
            Assert.Contains("---Parsing Result---", output);
            Assert.DoesNotContain("---Available Instructions---", output);
            Assert.Contains("Done without error", output);
        }

        [Fact]
        public void Reads_a_path_with_a_space_given_quoted_or_split()
        {
            foreach (string[] args in new[] { new[] { "my file.src" }, new[] { "my", "file.src" } })
            {
                // The listing is deleted first, so the second argument form must write it anew
                // rather than find the one left by the first.
                File.Delete(Path.Combine(dir, "my file.lst"));
                Assert.Contains("Done without error", RunAs(threeSegments, "my file.src", args));
                Assert.True(File.Exists(Path.Combine(dir, "my file.lst")));
            }
        }

        [Fact]
        public void Branches_count_from_the_segment_start_and_jumps_count_skipped_words()
        {
            // near sits at address 05, but program2 starts at 02, so branch 5, near carries 3
            // where branch 5, start carried 0 (A283 against A280). jl at 02 jumping to jl_far at
            // 06 passes over the three words at 03 to 05.
            Run(".segment program1\n set_pwm 1\n set_pwm 2\n.segment program2\n jl rc, rb, jl_far\n set_pwm 3\n set_pwm 4\nnear: set_pwm 5\njl_far: branch 5, near\n branch rb, near\n");
            string lst = Output(".lst");
            Assert.Contains(" 005 02 8A39", lst);
            Assert.Contains(" 009 06 A283", lst);
            Assert.Contains(" 010 07 860D", lst);
        }

        [Fact]
        public void Refuses_backward_and_long_jumps_and_a_map_label_above_127()
        {
            // back lies behind je. Between jge and far sit map_start and 31 set_pwm lines, 32
            // words in all. program2's 100 set_pwm words alone push high past 127.
            string output = Run(".segment program1\nback: set_pwm 1\n je ra, rb, back\n jge ra, rb, far\n map_start high\n" + Lines(" set_pwm 1", 31)
                + "far: end\n.segment program2\n" + Lines(" set_pwm 1", 100) + "high: end\n");
            Assert.Contains("At Line 3 [ERROR] Only forward jump allowed", output);
            Assert.Contains("At Line 4 [ERROR] Can't skip more than 31 instructions", output);
            Assert.Contains("At Line 5 [ERROR] Mapping table can't be located over 127", output);
        }

        [Fact]
        public void Refuses_duplicate_labels_bad_segments_and_dw_from_address_128_at_their_lines()
        {
            string output = Run(".segment program1\na: set_pwm 1\na: set_pwm 2\n.segment program1\n.segment program9\n.segment program2\n" + Lines(" set_pwm 1", 126) + " dw 1\n");
            Assert.Contains("At Line 3 [ERROR] duplicated label is not allowed", output);
            Assert.Contains("At Line 4 [ERROR] Duplicated Segment  is not allowed", output);
            Assert.Contains("At Line 5 [ERROR] Unknown Segment", output);
            Assert.Contains("At Line 133 [ERROR] dw have to be located lower than 128", output);
        }

        [Fact]
        public void A_missing_segment_gets_a_warning_and_an_rst_word()
        {
            string output = Run(".segment program2\n set_pwm 1\n");
            Assert.Contains("[Warning] : no .segment program1", output);
            Assert.Contains("Done without error", output);
            // Only program2's set_pwm comes from the source. The 0000 at 01 is the word given to
            // program1, which its @ line places at 01, and program3 is placed at 02.
            Assert.StartsWith("40 01 00 00 00 00 00 00", Output(".hex"));
            Assert.EndsWith("@ 01 program1\n@ 00 program2\n@ 02 program3\n", Output(".hex"));
            Assert.Contains("2 Warning", Output(".log"));
        }

        [Fact]
        public void Ds_and_dw_keep_their_lines_labels_and_addresses()
        {
            Assert.Contains("Done without error", Run(".segment program1\n map_start buf\nbuf: ds 2\n" + Lines(";", 130) + " dw 0bh\n"));
            string lst = Output(".lst");
            Assert.Contains(" 003 01 0000    buf: ds 2\n 003 02 0000        buf: ds 2\n 004 ", lst);
            Assert.Contains(" 002 00 9C01", lst);
            Assert.Contains(" 134 03 000B        dw 0bh\n", lst);
            Assert.Contains("buf = 01\n", lst);

            // set_pwm 300 is out of range, as 256 is. The three words reserved by ds and the two
            // comment lines must not shift the reported line away from 6.
            Assert.Contains("At Line 6 [ERROR]", Run(".segment program1\n set_pwm 1\n ds 3\n;\n;\n set_pwm 300\n"));
        }
    }
}
