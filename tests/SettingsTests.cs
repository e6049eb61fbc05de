/*
 * Checks that setting a Settings property writes the registry value of the same name and reads it
 * back, and that Restore.Read returns the given int or string default for a value never written.
 */
using EtherHoundServer;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void ValueWrittenIsReadBackAndMissingValueReadsItsDefault()
    {
        Settings.AlertThreshold = 640;
        Assert.Equal(640, Settings.AlertThreshold);
        Assert.Equal(640, Evrafen.Registry.Restore.Read("AlertThreshold", 0));

        Assert.Equal(77, Evrafen.Registry.Restore.Read("NeverWritten", 77));
        Assert.Equal("none", Evrafen.Registry.Restore.Read("NeverWritten", "none"));
    }
}
