/*
 * Checks that License.Encrypt turns a serial into a repeatable code of three dash-separated groups
 * of four characters, drawn from letters and digits without I, O, 0 and 1, which changes when the
 * serial changes. It also checks that BitPkg accepts a 2047-byte length and refuses 2048.
 */
using System.Text.RegularExpressions;
using Xunit;

public class LicenseTests
{
    static string Code(string serial)
    {
        License license = new License();
        license.Init(0x5A5A1234, 0xB4000001, 0x80000000);
        return license.Encrypt(serial);
    }

    [Fact]
    public void EncryptGivesAReadableCodeThatDependsOnlyOnTheSerialAndInit()
    {
        string code = Code("EH1042");
        Assert.Matches(new Regex("^[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{4}$"), code);
        Assert.Equal(code, Code("EH1042"));
        Assert.NotEqual(code, Code("EH1043"));
    }

    [Fact]
    public void BitPkgRefusesAnInputOf2048BytesOrMore()
    {
        Assert.True(new BitPkg(new byte[2048], 2047, 0).ValidData);
        Assert.False(new BitPkg(new byte[2048], 2048, 0).ValidData);
    }
}
