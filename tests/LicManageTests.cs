/*
 * Tests LicManage against the current user's registry, in a key under Software named by
 * getPhrase(serial, "entry"). Dispose removes that key's tree and, because of false, does not
 * throw when the key was never made.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using AlvoTec;
using Microsoft.Win32;
using Xunit;

public class LicManageTests : IDisposable
{
    // xunit makes a new instance for each test, so each test has a serial of its own.
    private readonly string serial = Guid.NewGuid().ToString();

    public void Dispose()
    {
        Registry.CurrentUser.DeleteSubKeyTree("Software\\" + LicManage.getPhrase(serial, "entry"), false);
    }

    [Fact]
    public void NewSerialIsInEvaluationAndStaysSo()
    {
        Assert.Equal(LicManage.MyConfirmResult.Evaluation, LicManage.confirmLicence(serial));
        Assert.Equal(LicManage.MyConfirmResult.Evaluation, LicManage.confirmLicence(serial));
    }

    [Theory]
    [InlineData(-15)]
    [InlineData(1)]
    public void StartDateOutsideTheFourteenDaysIsExpired(int days)
    {
        // The start date is stored as DateTime.ToBinary in a QWord value named by
        // getPhrase(serial, "date"). Fifteen days back and one day ahead both fall outside the
        // fourteen days.
        using (RegistryKey r = Registry.CurrentUser.CreateSubKey("Software\\" + LicManage.getPhrase(serial, "entry")))
        {
            r.SetValue(LicManage.getPhrase(serial, "date"), DateTime.Now.AddDays(days).ToBinary(), RegistryValueKind.QWord);
        }
        Assert.Equal(LicManage.MyConfirmResult.Expired, LicManage.confirmLicence(serial));
    }

    [Fact]
    public void OnlyTheFixedKeyRegistersALicence()
    {
        // Even on a fresh serial, a wrong key leaves the result Expired rather than Evaluation.
        LicManage.registLic(serial, "some other key");
        Assert.Equal(LicManage.MyConfirmResult.Expired, LicManage.confirmLicence(serial));

        LicManage.registLic(serial, LicManage.fixedKeyCode);
        Assert.Equal(LicManage.MyConfirmResult.Ok, LicManage.confirmLicence(serial));
    }

    [Fact]
    public void PhraseIsTheHexMd5OfSerialKeyAndAppCode()
    {
        // BitConverter.ToString gives uppercase byte pairs joined by dashes, so removing the
        // dashes leaves 32 hex digits for the 16-byte hash.
        byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("S1entry" + LicManage.fixedAppCode));
        Assert.Equal(BitConverter.ToString(hash).Replace("-", ""), LicManage.getPhrase("S1", "entry"));
    }
}
