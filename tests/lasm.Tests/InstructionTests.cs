/*
 * Checks how single instructions are encoded and how argument text is split, without running the
 * assembler. Each case builds an INSTRUCTIONS over a shared TOOLS and asks verifyStringArgs for
 * the 16-bit word of one mnemonic and its argument text. Good input must give the expected word;
 * bad input must give null and leave an [ERROR entry in the TOOLS log.
 */
using Xunit;

namespace lasm.Tests
{
    public class InstructionTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test case, so the logs checked below
        /// start empty in every test.
        /// </summary>
        TOOLS tool = new TOOLS(0);

        int? Encode(string _inst, string _args)
        {
            // The null-conditional yields null when verifyStringArgs refuses the arguments, which
            // is what the refusal test relies on.
            return new INSTRUCTIONS(0, tool).verifyStringArgs(_inst, _args, 0)?.hexData;
        }

        /// <summary>
        /// Suffix h reads hex and b reads binary: dw 1bh gives 0x1B and 101b gives 5. The ramp
        /// words for 128 and -128 differ only in 0x0100. A branch naming a label expects -1 rather
        /// than an encoded word.
        /// </summary>
        [Theory]
        [InlineData("ramp", "0.5, 128", 0x1080)]
        [InlineData("ramp", "0.5, -128", 0x1180)]
        [InlineData("ramp", "0.1, 1", 0x4C01)]
        [InlineData("ramp", "ra, pre=1, -rb", 0x8431)]
        [InlineData("wait", "0.01", 0x2800)]
        [InlineData("wait", "0.2", 0x5A00)]
        [InlineData("ld", "rb, 20h", 0x9420)]
        [InlineData("add", "ra, 1", 0x9101)]
        [InlineData("sub", "rc, ra, rb", 0x9B11)]
        [InlineData("set_pwm", "FFh", 0x40FF)]
        [InlineData("set_pwm", "rc", 0x8462)]
        [InlineData("end", "i, r", 0xD800)]
        [InlineData("trigger", "s{1|2|3|e}", 0xE04E)]
        [InlineData("trigger", "w{1|2|3|e}", 0xF380)]
        [InlineData("mux_sel", "16", 0x9D10)]
        [InlineData("map_sel", "1h", 0x9D01)]
        [InlineData("dw", "1bh", 0x1B)]
        [InlineData("dw", "101b", 5)]
        [InlineData("ds", "0bh", 11)]
        [InlineData("ds", "254", 254)]
        [InlineData("branch", "rd, l1", -1)]
        public void Encodes_each_family(string _inst, string _args, int _word)
        {
            Assert.Equal(_word, Encode(_inst, _args));
        }

        [Theory]
        [InlineData("ramp", "0.5, 256")]
        [InlineData("wait", "0.5")]
        [InlineData("ld", "rd, 1")]
        [InlineData("set_pwm", "256")]
        [InlineData("end", "i, i")]
        [InlineData("trigger", "s{1|1}")]
        [InlineData("mux_sel", "10")]
        [InlineData("dw", "200h")]
        [InlineData("ds", "255")]
        [InlineData("branch", "64, l1")]
        [InlineData("branch", "-ra, l1")]
        [InlineData("branch", "3, 5")]
        public void Refuses_out_of_range_and_malformed_arguments(string _inst, string _args)
        {
            Assert.Null(Encode(_inst, _args));
            Assert.Contains("[ERROR", string.Concat(tool.logs));
        }

        [Fact]
        public void Splits_arguments_and_warns_of_extra_commas()
        {
            // With 2 and 3 as the bounds, blank pieces between commas are dropped and each piece
            // is trimmed. Four pieces, one piece, or two space-separated tokens in one piece give
            // null.
            Assert.Equal(new[] { "ra", "1" }, tool.checkNumberOfArgument("add", " ra,,1 ", 2, 3, 0));
            Assert.Equal(new[] { "ra", "1" }, tool.checkNumberOfArgument("add", "ra, ,1", 2, 3, 0));
            Assert.Null(tool.checkNumberOfArgument("add", "ra, rb, rc, rd", 2, 3, 0));
            Assert.Null(tool.checkNumberOfArgument("add", "ra", 2, 3, 0));
            Assert.Null(tool.checkNumberOfArgument("add", "ra rb, 1", 2, 3, 0));

            Assert.Equal(0, tool.checkComma("ld", "ra, 1", 2, 0));
            Assert.Equal(-1, tool.checkComma("ld", "ra,, 1", 2, 0));
            Assert.Empty(tool.logs);
            Assert.Equal(-1, tool.checkComma("ld", "ra, 1, ", 2, 4));
            Assert.StartsWith("At Line 5 [Warning] unecessary comma(s)", tool.logs[0]);
        }
    }
}
