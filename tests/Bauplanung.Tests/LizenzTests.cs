/*
 * Tests the license helpers: the AES string round trip of Cryo and the ways it fails, and the
 * Identification checks that reject foreign or broken keys and placeholder board serial numbers.
 */
using Bauplanung.Logic;
using Melmelix.Logic;
using Xunit;

namespace Bauplanung.Tests
{
  public class LizenzTests
  {
    [Fact]
    public void CryoEntschluesseltNurMitDemselbenGeheimnis()
    {
      // The same secret must both encrypt and decrypt.
      string verschluesselt = Cryo.EncryptStringAES("01.02.2026", "geheim");

      Assert.NotEqual("01.02.2026", verschluesselt);
      Assert.Equal("01.02.2026", Cryo.DecryptStringAES(verschluesselt, "geheim"));
      // A wrong secret fails the padding check and gives "", except by chance (about 1 in 256),
      // when it gives other text.
      Assert.NotEqual("01.02.2026", Cryo.DecryptStringAES(verschluesselt, "anderes"));
      // Input that is not Base64 gives "" rather than an exception.
      Assert.Equal("", Cryo.DecryptStringAES("kein-base64!", "geheim"));
      // A cut-off ciphertext, only its first 12 characters, must also give "".
      Assert.Equal("", Cryo.DecryptStringAES(verschluesselt.Substring(0, 12), "geheim"));
    }

    [Theory]
    [InlineData("IDT=MAC,SCH=FFFFFFFFFFFF")]
    [InlineData("IDT=CPU,SCH=BFEBFBFF000906EA")]
    [InlineData("IDT=XYZ,SCH=123456")]
    [InlineData("Unsinn")]
    [InlineData("")]
    [InlineData(null)]
    public void IsValidKeyWeistFremdeUndKaputteSchluesselAb(string schluessel)
    {
      // Every listed key must be rejected, empty and null included.
      Assert.False(Identification.IsValidKey(schluessel));
    }

    [Theory]
    [InlineData("MB7X9QK", true)]
    [InlineData("To be filled by O.E.M.", false)]
    [InlineData("Base Board Serial Number", false)]
    [InlineData("None", false)]
    [InlineData("123456789", false)]
    [InlineData("0000000000", false)]
    [InlineData("12.34", false)]
    [InlineData(null, false)]
    public void IsValidMotherBoardIDSortiertPlatzhalterAus(string seriennummer, bool gueltig)
    {
      // Only the serial that mixes letters and digits passes; placeholder phrases, plain digit
      // runs, all zeros, a decimal number and null are all refused.
      Assert.Equal(gueltig, Identification.IsValidMotherBoardID(seriennummer));
    }
  }
}
