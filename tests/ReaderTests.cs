/*
 * Checks the reader through funsystem with xUnit against key=value lines in reader.txt. xUnit
 * builds one instance per test, so each test opens port 1 at construction, closes it in Dispose
 * and starts with a zeroed buffer. Read asserts a zero result and decodes data up to its first
 * zero byte, and Gives compares that text with a reader.txt value.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using static funsystem;

public class ReaderTests : IDisposable
{
    /// <summary>
    /// Trailer is 32 hex characters (12 + 8 + 12), so it converts to the 16 bytes of one block.
    /// </summary>
    const string Key = "FFFFFFFFFFFF", Trailer = Key + "FF078069" + Key;
    readonly IntPtr h = QS_Device_Open(1, 9600);
    readonly byte[] data = new byte[256];

    public void Dispose() => QS_Device_Close(h);

    /// <summary>
    /// Slices past the key and "=": for the line "uid=04A1" and key "uid" it returns from index 4,
    /// giving "04A1"; a missing key makes Find return null and the slice throw.
    /// </summary>
    static string Value(string key) => Array.Find(File.ReadAllLines("reader.txt"), l => l.StartsWith(key + "="))[(key.Length + 1)..];

    static string Text(byte[] b, int n) => Encoding.Default.GetString(b, 0, n);

    static void Ok(int result) => Assert.Equal(0, result);

    string Read(short result)
    {
        Ok(result);
        return Text(data, Array.IndexOf(data, (byte)0));
    }

    void Gives(string key, short result) => Assert.Equal(Value(key), Read(result));

    void Authenticate(byte sector)
    {
        uint snr = 0;
        // The codes are added, so Ok passes only on a total of 0; both calls still run, QS_MF_Card
        // first, and the serial it fills is discarded.
        Ok(QS_MF_Card(h, 0, ref snr) + QS_MF_Authentication_Pass_Hex(h, 0, sector, Key));
    }

    [Fact]
    public void OpensAndCloses()
    {
        // The handle is closed here and again by Dispose; a beep on it afterwards must fail.
        Ok(QS_Device_Close(h));
        Assert.NotEqual(0, QS_Device_Beep(h, 100));
    }

    [Fact]
    public void OpeningAnotherPortLeavesItsErrorText()
    {
        Assert.Equal(IntPtr.Zero, QS_Device_Open(2, 9600));
        Assert.Equal("no reader on that port", Read(QS_Assist_GetMyErrorInfo(data)));
    }

    [Fact]
    public void Beeps() => Ok(QS_Device_Beep(h, 100));

    [Fact]
    public void ReadsSerialNumber() => Gives("uid", QS_Device_ReadDeviceUid(h, data));

    [Fact]
    public void ReadsVersion() => Gives("ver", QS_Device_GetVer(h, data));

    [Fact]
    public void AntennaResetDropsAuthentication()
    {
        // The tests pair sector s with blocks 4s to 4s+3, so block 4 lies in the sector
        // authenticated here, and the reset must make reading it fail.
        Authenticate(1);
        Ok(QS_Device_RFReset(h, 10));
        Assert.NotEqual(0, QS_MF_Read(h, 4, data));
    }

    [Fact]
    public void ReadsSocialSecurityCard()
    {
        Gives("sb", QS_Package_ReadSBCardInfo(h, data));
        Gives("sbholder", QS_Package_ReadSBCardHolderInfo(h, data));
    }

    [Fact]
    public void ReadsIdCardSerial() => Gives("idsnr", QS_IDCard_ReadSNR(h, data));

    [Fact]
    public void ReadsIdCardAndPhoto()
    {
        Gives("id", QS_Package_ReadIDCard(h, data, "photo.bmp"));
        Assert.Equal(Value("photo"), Convert.ToHexString(File.ReadAllBytes("photo.bmp")));
    }

    /// <summary>
    /// 96 hex characters are 48 bytes, three of the 16-byte blocks that data[..16] checks
    /// elsewhere.
    /// </summary>
    [Fact]
    public void ReadsM1Sector() => Assert.Equal(new string('0', 96), Read(QS_Package_ReadM1CardA(h, 1, Key, data)));

    [Fact]
    public void WritesM1Sector()
    {
        Ok(QS_Package_WriteM1CardA(h, 2, Key, new string('5', 96)));
        Assert.Equal(new string('5', 96), Read(QS_Package_ReadM1CardA(h, 2, Key, data)));
    }

    [Fact]
    public void FindsAndSelectsMifareCard()
    {
        ushort type = 0;
        uint snr = 0;
        byte size = 0;
        // C# evaluates + left to right, so QS_MF_Request, QS_MF_Anticoll, QS_MF_Select and
        // QS_MF_Card run in that order, and the snr set by QS_MF_Anticoll feeds QS_MF_Select.
        Ok(QS_MF_Request(h, 0, ref type) + QS_MF_Anticoll(h, 0, ref snr) + QS_MF_Select(h, snr, ref size) + QS_MF_Card(h, 0, ref snr));
        // Adding 0 widens the ushort and the byte to int so the tuple matches (int, int, string);
        // X8 pads snr to eight uppercase hex digits, e.g. 0x1A2B gives "00001A2B".
        Assert.Equal((4, 8, Value("m1")), (type + 0, size + 0, snr.ToString("X8")));
    }

    [Fact]
    public void AuthenticatesWithKeyBytesOrHex()
    {
        Authenticate(4);
        Ok(QS_MF_Authentication_Pass(h, 0, 3, Convert.FromHexString(Key)));
        Assert.Equal(Trailer, Read(QS_MF_Read_Hex(h, 15, data)));
        Assert.NotEqual(0, QS_MF_Authentication_Pass(h, 0, 3, new byte[6]));
    }

    [Fact]
    public void ReadsBlockAsBytesOrHex()
    {
        Authenticate(5);
        Ok(QS_MF_Read(h, 23, data));
        Assert.Equal(Convert.FromHexString(Trailer), data[..16]);
        Assert.Equal(Trailer, Read(QS_MF_Read_Hex(h, 23, data)));
    }

    [Fact]
    public void WritesBlockAsBytesOrHex()
    {
        Authenticate(6);
        Ok(QS_MF_Write(h, 24, Convert.FromHexString(Trailer)) + QS_MF_Write_Hex(h, 25, Trailer));
        Assert.Equal(Trailer + Trailer, Read(QS_MF_Read_Hex(h, 24, data)) + Read(QS_MF_Read_Hex(h, 25, data)));
    }

    [Fact]
    public void RunsNumberedPackage() => Gives("sbholder", QS_Package_No(h, 2, 0, null, data));

    [Fact]
    public void PlaysVoice() => Ok(QS_P3_PlayVoice(h, 1));

    [Fact]
    public void ReadsMagneticStripeUntilStopped()
    {
        byte[] t2 = new byte[99], t3 = new byte[99];
        // After QS_MagCard_GetData these counts give how many bytes of each buffer belong to each
        // track.
        short n1 = 99, n2 = 99, n3 = 99;
        Ok(QS_MagCard_Start(h) + QS_MagCard_GetData(h, ref n1, data, ref n2, t2, ref n3, t3) + QS_MagCard_Stop(h));
        Assert.Equal(Value("track1") + Value("track2") + Value("track3"), Text(data, n1) + Text(t2, n2) + Text(t3, n3));
        // Once QS_MagCard_Stop has run, reading the tracks again must fail.
        Assert.NotEqual(0, QS_MagCard_GetData(h, ref n1, data, ref n2, t2, ref n3, t3));
    }

    [Fact]
    public void ScansQrCodeOnP3()
    {
        short n = 99;
        Ok(QS_P3_QRCode_Start(h) + QS_P3_QRCode_GetData(h, ref n, data) + QS_P3_QRCode_Stop(h));
        Assert.Equal(Value("qr"), Text(data, n));
    }

    [Fact]
    public void ScansQrCode()
    {
        short n = 99;
        Ok(QS_QRCode_Start(h) + QS_QRCode_GetData(h, ref n, data) + QS_QRCode_Stop(h));
        Assert.Equal(Value("qr"), Text(data, n));
    }

    [Fact]
    public void WaitsForQrCode() => Gives("qr", QS_ReadQRCode(h, data, 5));

    [Fact]
    public void ReadsSocialSecurityCardWithoutHandle() => Gives("sb", iReadCardBas(3, data));

    [Fact]
    public void ReadsIdCardWithoutHandle() => Gives("id", iReadSFZ(data));
}
