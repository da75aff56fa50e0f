using SELDELOR.Utils;
using Xunit;

public class CommandLineTests : GameTest
{
    [Fact]
    public void Switches_of_every_form_are_read_case_insensitively_and_the_first_wins()
    {
        // This covers a single dash with a separate value, a double dash with = and quotes, and a
        // plus prefix. The later "-Connect later" repeats a switch already given and loses to the
        // first. "-debug" has no value.
        Arguments args = new Arguments(new[] { "game", "-connect", "127.0.0.1:7777", "--password=\"secret\"", "+clear_cache", "-Connect", "later", "-debug" });

        Assert.Equal("127.0.0.1:7777", args["CONNECT"]);
        Assert.Equal("secret", args["password"]);
        // A switch given without a value reads as "true".
        Assert.Equal("true", args["clear_cache"]);
        Assert.Equal("true", args["debug"]);
        // A switch that was never given reads as null, not as an empty string.
        Assert.Null(args["secpass"]);
    }

    [Fact]
    public void A_rich_presence_join_string_sets_the_switches_the_boot_router_reads()
    {
        CommandLine commandLine = Create<CommandLine>();

        // The trailing +password has no value. Here it reads as an empty string, unlike Arguments,
        // where a valueless switch reads "true".
        commandLine.SetParamsFromString("+connect 127.0.0.1:7777 +secpass abc +password");

        Assert.True(commandLine.HasParam("connect"));
        Assert.Equal("127.0.0.1:7777", commandLine.GetParamValue("connect"));
        Assert.Equal("abc", commandLine.GetParamValue("secpass"));
        // ToString leaves out the secpass value.
        Assert.DoesNotContain("abc", commandLine.ToString());
        Assert.Equal(string.Empty, commandLine.GetParamValue("password"));
    }

    [Fact]
    public void An_override_set_on_the_component_replaces_the_program_arguments()
    {
        // useOverride makes the component read overrideCommandLine instead of the process
        // arguments.
        CommandLine commandLine = Create<CommandLine>("CommandLine", ("useOverride", true), ("overrideCommandLine", new[] { "-connect", "127.0.0.1:7777", "-clear_cache" }));

        Assert.Equal("127.0.0.1:7777", commandLine.GetParamValue("connect"));
        Assert.True(commandLine.HasParam("clear_cache"));
    }
}
